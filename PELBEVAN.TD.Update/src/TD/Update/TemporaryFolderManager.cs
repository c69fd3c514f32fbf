/*
 * Owns one uniquely named folder under the system temp path and deletes it, with its contents, on
 * Dispose or finalization. The constructor creates the first folder, and MakeNew replaces it with
 * a fresh empty one.
 */
using System;
using System.IO;

namespace PELBEVAN.TD.Update
{
    public class TemporaryFolderManager : IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false;

        public TemporaryFolderManager(string id)
        {
            // A blank id is rejected because it forms the start of the folder name.
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException();
            Id = id;
            MakeNew();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Runs from both Dispose and the finalizer, because the folder on disk is not
                // freed by garbage collection.
                DeleteFolder();
                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        ~TemporaryFolderManager()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>一時フォルダ用のID</summary>
        public string Id { get; private set; }
        /// <summary>フルパス</summary>
        public string Folder { get; private set; }
        /// <summary>現行のフォルダを削除し、一時フォルダを新規作成する</summary>
        public void MakeNew()
        {
            DeleteFolder();
            MakeFolder();
        }
        private void MakeFolder()
        {
            Folder = string.Format("{0}{1}.{2}", Path.GetTempPath(), Id, Guid.NewGuid());
            Directory.CreateDirectory(Folder);
        }
        private void DeleteFolder()
        {
            string tmp = Path.GetTempPath();
            // Deletion is limited to an existing folder under the temp path, never the temp root
            // itself.
            if (Folder != null && Directory.Exists(Folder) && Folder.StartsWith(tmp) && Folder != tmp)
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
