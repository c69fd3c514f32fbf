/*
 * Copies every file of one existing folder into another existing folder and, if asked, does the
 * same for each subfolder. Missing destination subfolders are created before each recursive call,
 * so that call's existence check passes.
 */
namespace PELBEVAN.Utilities
{
    using System.IO;

    /// <summary>
    /// フォルダーを操作する機能を提供します。
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// フォルダー・ファイルをコピーします。
        /// </summary>
        /// <param name="sourceDirectoryPath">コピー元フォルダーのパス</param>
        /// <param name="destinationDirectoryPath">コピー先フォルダーのパス</param>
        /// <param name="recursive"><c>true</c> の場合、サブフォルダーについて再帰的に処理します。<c>false</c> の場合、処理しません。</param>
        /// <param name="overwrite"><c>true</c> の場合、同名ファイルの上書きを行います。<c>false</c> の場合、行いません。</param>
        public static void CopyDirectory(string sourceDirectoryPath, string destinationDirectoryPath, bool recursive, bool overwrite)
        {
            if (!Directory.Exists(sourceDirectoryPath))
            {
                throw new DirectoryNotFoundException();
            }

            if (!Directory.Exists(destinationDirectoryPath))
            {
                throw new DirectoryNotFoundException();
            }

            foreach (var spf in Directory.GetFiles(sourceDirectoryPath))
            {
                var dpf = Path.Combine(destinationDirectoryPath, Path.GetFileName(spf));
                // With overwrite false, an existing destination file makes File.Copy throw, which
                // stops the whole copy partway.
                File.Copy(spf, dpf, overwrite);
            }

            if (recursive)
            {
                foreach (var spd in Directory.GetDirectories(sourceDirectoryPath))
                {
                    var dirInfo = new DirectoryInfo(spd);
                    var dpd = Path.Combine(destinationDirectoryPath, dirInfo.Name);
                    if (!Directory.Exists(dpd))
                    {
                        Directory.CreateDirectory(dpd);
                    }
                    // Each subfolder is copied with recursive true, so the entire tree below the
                    // source is copied.
                    CopyDirectory(spd, dpd, true, overwrite);
                }
            }
        }
    }
}
