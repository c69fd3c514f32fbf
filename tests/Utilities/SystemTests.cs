/*
 * Runs shell commands through ConsoleProcessControl to check its exit handling and logging of
 * standard output and error, then checks recursive directory copying and encoding detection from
 * byte order marks.
 */
namespace Tests.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using PELBEVAN.Utilities;
    using Xunit;

    public class SystemTests
    {
        [Fact]
        public void ConsoleProcessControlRunsAProcessAndLogsItsOutput()
        {
            var output = new StringWriter();
            // Output is logged from other threads, so the writer is synchronized.
            Common.logger.AppendListener(new TextWriterTraceListener(TextWriter.Synchronized(output), "ConsoleProcessControlTest"));
            var exited = new ManualResetEventSlim();

            // A short sleep first: under Mono, Exited can fire before Start has set up the redirected streams.
            using (var control = new ConsoleProcessControl("/bin/sh", "/", "-c \"sleep 0.3; /bin/echo hello\"", "echo"))
            {
                control.Exited += exited.Set;
                control.Create();
                control.WaitForExit();
                // WaitForExit can return before the Exited handler has run, so the event is waited
                // on separately.
                Assert.True(exited.Wait(TimeSpan.FromSeconds(10)));
                Assert.False(control.IsProcessAlive);
                Assert.Equal(string.Empty, control.ErrorString);
            }

            // The line reaches the log asynchronously, so the test waits for it; the tag in
            // brackets is the last constructor argument.
            SpinWait.SpinUntil(() => output.ToString().Contains("[echo:ConsoleOut] hello"), TimeSpan.FromSeconds(10));
            Assert.Contains("[echo:ConsoleOut] hello", output.ToString());
        }

        [Fact]
        public void ConsoleProcessControlDrainsStandardErrorWhileTheChildRuns()
        {
            // 100000 bytes to standard error is more than the pipe holds, so the child ends only if they are read as it runs.
            using (var control = new ConsoleProcessControl("/bin/sh", "/", "-c \"sleep 0.3; yes 0123456789 2>/dev/null | head -c 100000 >&2\"", "flood"))
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                control.Create();
                control.WaitForExit(timeout.Token);
                SpinWait.SpinUntil(() => !control.IsProcessAlive, TimeSpan.FromSeconds(10));
                // All 100000 bytes end up in ErrorString, which needs them drained while the child
                // runs.
                Assert.Equal(100000, control.ErrorString.Length);
            }
        }

        [Fact]
        public void CopyDirectoryCopiesSubfoldersAndRespectsOverwrite()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var source = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            var destination = Directory.CreateDirectory(Path.Combine(root, "dst")).FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(source, "sub"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "a");
                File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

                // Both the top file and the one in the subfolder arrive.
                DirectoryHelper.CopyDirectory(source, destination, true, false);
                Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "sub", "b.txt")));

                // With the third argument false, copying over existing files throws.
                Assert.Throws<IOException>(() => DirectoryHelper.CopyDirectory(source, destination, false, false));
                // A destination that does not exist throws DirectoryNotFoundException.
                Assert.Throws<DirectoryNotFoundException>(() => DirectoryHelper.CopyDirectory(source, Path.Combine(root, "none"), false, true));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Each row is a Unicode byte order mark and its .NET code page; FF FE 00 00 must be taken
        /// as UTF-32 before the shorter UTF-16 mark FF FE matches.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }, 65001)]
        [InlineData(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }, 12000)]
        [InlineData(new byte[] { 0x00, 0x00, 0xFE, 0xFF }, 12001)]
        [InlineData(new byte[] { 0xFF, 0xFE, 0x41, 0x00 }, 1200)]
        [InlineData(new byte[] { 0xFE, 0xFF, 0x00, 0x41 }, 1201)]
        [InlineData(new byte[] { 0x2B, 0x2F, 0x76, 0x38 }, 65000)]
        [InlineData(new byte[] { 0x41, 0x42, 0x43 }, 0)]
        public void DetectEncodingFromBomRecognisesEachBom(byte[] bytes, int codePage)
        {
            var encoding = EncodingHelper.DetectEncodingFromBom(new MemoryStream(bytes));
            // No mark gives null, counted here as 0.
            Assert.Equal(codePage, encoding?.CodePage ?? 0);
        }
    }
}
