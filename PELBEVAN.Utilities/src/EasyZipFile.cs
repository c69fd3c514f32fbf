/*
 * Packs one file into a new zip archive beside it, named as the file path plus ".zip", holding a
 * single entry named after the file alone without its folder.
 */
namespace PELBEVAN.Utilities
{
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// ZIP圧縮を行います。
    /// </summary>
    static class EasyZipFile
    {
        /// <summary>
        /// ZIPファイル（元のパス + ".zip"）を作成して、テキストファイルを詰め込みます。
        /// </summary>
        /// <param name="targetFilePath">圧縮するテキストファイルのパス</param>
        public static void Pack(string targetFilePath)
        {
            string srcFilePath = targetFilePath;
            string dstZippedFilePath = targetFilePath + ".zip";

            // Create mode fails if a zip with this name already exists.
            using (var archive = ZipFile.Open(dstZippedFilePath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(srcFilePath, Path.GetFileName(srcFilePath), CompressionLevel.Optimal);
            }
        }
    }
}
