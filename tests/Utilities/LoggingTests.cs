/*
 * Checks that a logger filtered by level writes into a dated log file, and that RemoveOld zips
 * older logs and deletes expired zips.
 */
namespace Tests.Utilities
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using PELBEVAN.Utilities;
    using Xunit;

    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own empty temp folder, deleted
    /// afterwards.
    /// </summary>
    public class LoggingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void LoggerWritesEntriesAtOrAboveItsLevelIntoTheDailyFile()
        {
            var daily = new DailyLogFile("App", this.folder);
            var logger = new Logger("Test", Logger.LogLevels.Info);
            logger.AppendListener(daily.TraceListener);
            // Debug is below Info, so this entry is filtered out.
            logger.Debug("hidden");
            logger.InfoFormat("shown {0}", 1);
            // Closing the listener flushes the file before it is read.
            daily.TraceListener.Close();

            var text = File.ReadAllText(Path.Combine(this.folder, "App-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains("INFO Test - shown 1", text);
            Assert.DoesNotContain("hidden", text);
        }

        [Fact]
        public void RemoveOldZipsOldLogsAndDeletesExpiredZips()
        {
            var old = Path.Combine(this.folder, "App-" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd") + ".log");
            var today = Path.Combine(this.folder, "App-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            var expired = Path.Combine(this.folder, "App-2000-01-01.log.zip");
            File.WriteAllText(old, "old");
            File.WriteAllText(today, "today");
            // The zip is dated far in the past so it counts as expired.
            File.WriteAllText(expired, "");

            new DailyLogFile("App", this.folder).RemoveOld();

            // Afterwards only today's log and the zip of the three-day-old log remain: the old log
            // is replaced by its zip and the expired zip is gone.
            Assert.Equal(new[] { today, old + ".zip" }.OrderBy(x => x), Directory.GetFiles(this.folder).OrderBy(x => x));
            // The zip's first local header: signature, method, name and data (read with DeflateStream from System.dll).
            var zip = File.ReadAllBytes(old + ".zip");
            // In the local file header the method is at offset 8, compressed size at 18, name
            // length at 26, extra field length at 28, and the name starts at 30.
            Assert.Equal(0x04034B50, BitConverter.ToInt32(zip, 0));
            var nameLength = BitConverter.ToUInt16(zip, 26);
            Assert.Equal(Path.GetFileName(old), Encoding.ASCII.GetString(zip, 30, nameLength));
            var data = new MemoryStream(zip, 30 + nameLength + BitConverter.ToUInt16(zip, 28), BitConverter.ToInt32(zip, 18));
            // Method 0 means stored bytes; anything else is read here as deflate.
            var content = BitConverter.ToUInt16(zip, 8) == 0 ? data : (Stream)new DeflateStream(data, CompressionMode.Decompress);
            Assert.Equal("old", new StreamReader(content).ReadToEnd());
        }
    }
}
