/*
 * Checks that TemporaryFolderManager makes a folder under the system temp path, named from its
 * prefix and a dot, that MakeNew deletes it with its contents and makes a different one, and that
 * Dispose deletes the current one.
 */
namespace Tests.Update
{
    using System.IO;
    using PELBEVAN.TD.Update;
    using Xunit;

    public class TemporaryFolderManagerTests
    {
        [Fact]
        public void FolderIsMadeRenewedAndRemoved()
        {
            var manager = new TemporaryFolderManager("tfm-test");
            var first = manager.Folder;
            Assert.True(Directory.Exists(first));
            Assert.StartsWith(Path.Combine(Path.GetTempPath(), "tfm-test."), first);
            // The file makes the folder non-empty, so MakeNew must remove contents too.
            File.WriteAllText(Path.Combine(first, "a.txt"), "a");

            manager.MakeNew();
            Assert.False(Directory.Exists(first));
            Assert.True(Directory.Exists(manager.Folder));
            Assert.NotEqual(first, manager.Folder);

            manager.Dispose();
            Assert.False(Directory.Exists(manager.Folder));
        }
    }
}
