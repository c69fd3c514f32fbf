/*
 * Reads a signed, encrypted update container, sorts its headered images into one firmware image
 * and two CPLD images by the product id in each header, and flashes them onto a device over its
 * command channel. TdTcf's constructor verifies and decrypts the file through Tcf.Extract, opens
 * the result as a zip and keeps each entry by product id; IsValid then parses the three images and
 * compares the two CPLD revisions. TdUpdate.Update(string) rejects a container whose IsValid is
 * false. Update(byte[]...) then runs either a five-step CPLD-plus-firmware path or a two-step
 * firmware-only path, chosen by device.IsCpldUpdateAvailable. Each step advances one shared
 * MultiStepProgress in a fixed order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

using PELBEVAN.Security;
using PELBEVAN.IO.Ports;
using PELBEVAN.Utilities;

namespace PELBEVAN.TD.Update
{
    /// <summary>
    /// LoadIndividualFiles matches the trimmed ProductId of each header against MainBinary, CpldIea
    /// and CpldIed; Tcf is not one of those cases.
    /// </summary>
    public static class ProductIds
    {
        public const string Tcf = "TD-01 Portable";
        public const string MainBinary = "TD-01P_MAIN";
        public const string CpldIea = "TD-01P_CPLD_IEA";
        public const string CpldIed = "TD-01P_CPLD_IED";

        public static readonly string[] Ids = new string[] { Tcf, MainBinary, CpldIea, CpldIed };
    }

    /// <summary>
    /// Holds the three images taken from one container. All reading happens in the constructor, so
    /// a failed signature, length or CRC check surfaces as an exception from new TdTcf(...).
    /// </summary>
    public class TdTcf : IDisposable
    {
        #region 定数・静的メソッド

        public const string FileExtentionForTbf = ".TBF";
        public const string FileExtentionForTcf = ".TCF";
        private const string FileExtentionPattern = "*" + FileExtentionForTbf;

        /// <summary>
        /// Runs Extra.Init once, before the first use of any TdTcf member.
        /// </summary>
        static TdTcf()
        {
            Extra.Init();
        }

        /// <summary>
        /// Calling this static method forces the static constructor, and so Extra.Init, to run at a
        /// point the caller chooses; the trace call itself writes only an empty line.
        /// </summary>
        public static void Init()
        {
            Trace.WriteLine("");
        }
        #endregion

        /// <summary>
        /// The passphrase and verify key are fetched from Extra on each construction and passed
        /// straight to the loader.
        /// </summary>
        public TdTcf(string tcfFilePath)
        {
            LoadIndividualFiles(tcfFilePath, GetPassphrase(), GetVerifyKey());
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only records that disposal happened; the streams used while loading are already disposed
        /// by the end of the constructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        private static string GetPassphrase()
        {
            return Extra.Get5();
        }

        private static byte[] GetVerifyKey()
        {
            return Extra.Get4();
        }

        /// <summary>
        /// Writes the verified, decrypted zip to a temporary file and unpacks it into
        /// outputFolderPath. The finally block deletes the temporary file even when extraction
        /// throws.
        /// </summary>
        [Obsolete]
        public static void ExtractToDirectory(string inputFilePath, string outputFolderPath)
        {
            var tempFilePath = Path.GetTempFileName();
            try
            {
                Tcf.Extract(inputFilePath, tempFilePath,
                    GetPassphrase(), GetVerifyKey());
                ZipFile.ExtractToDirectory(tempFilePath, outputFolderPath);
            }
            finally
            {
                File.Delete(tempFilePath);
            }
        }

        /// <summary>
        /// Each stays null when no entry carries its product id; if two entries carry the same id,
        /// the later one in the zip wins.
        /// </summary>
        public byte[] FirmwareData { get; private set; }
        public byte[] CpldIeaData { get; private set; }
        public byte[] CpldIedData { get; private set; }

        /// <summary>
        /// ToUpper makes the test case-insensitive, so "a.tbf" and "A.TBF" both pass, while a path
        /// without an extension yields "" and fails.
        /// </summary>
        private bool CheckFileExtension(string filePath)
        {
            if (Path.GetExtension(filePath).ToUpper() != FileExtentionForTbf)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 含まれるTBFがすべて読み込め、IEAとIEDのリビジョンが一致するかを返します。
        /// </summary>
        public bool IsValid
        {
            get
            {
                TdTbf fw, iea, ied;
                try
                {
                    // Any exception thrown while constructing the three TdTbf objects is traced
                    // and turned into false instead of propagating.
                    fw = new TdTbf(FirmwareData, true);
                    iea = new TdTbf(CpldIeaData, true);
                    ied = new TdTbf(CpldIedData, true);
                    // A Default revision is only traced; it does not make the container invalid.
                    if (fw.Revision == TdVersion.Default ||
                        iea.Revision == TdVersion.Default ||
                        ied.Revision == TdVersion.Default)
                    {
                        Trace.WriteLine("TdTcf : Revision is undefined.");
                    }

                    // Only the two CPLD revisions are compared with each other; the firmware
                    // revision takes no part.
                    if (iea.Revision != ied.Revision)
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The MemoryStream from Tcf.Extract holds the decrypted zip. It and the archive are both
        /// disposed before the constructor returns, so only the copied byte arrays remain.
        /// </summary>
        private void LoadIndividualFiles(string inputFilePath,
            string passphrase, byte[] verifyKey)
        {
            using (var targetStream = Tcf.Extract(inputFilePath, passphrase, verifyKey))
            using (var zipArchive = new ZipArchive(targetStream, ZipArchiveMode.Read))
            {
                foreach (var entry in zipArchive.Entries)
                {
                    using (var entryStream = entry.Open())
                    {
                        // A single Read on a deflate stream may return fewer bytes than requested,
                        // so the entry is copied into the buffer until its end.
                        var entryData = new byte[entry.Length];
                        // entryData is sized from entry.Length, the uncompressed size, and a
                        // MemoryStream over a fixed array cannot grow, so an entry yielding more
                        // bytes than stated makes CopyTo throw.
                        entryStream.CopyTo(new MemoryStream(entryData));

                        // Productを確認して、所属ファイルを変更する
                        // ここから
                        var tbf = new Tbf();
                        // Only the header is read and its CRC checked here; the image's data
                        // length and data CRC are not checked at this point.
                        tbf.LoadHeaderOnly(entryData);
                        // ProductId is a fixed 16-byte field, so trailing padding is trimmed
                        // first; an 11-character id followed by five spaces matches MainBinary.
                        switch (tbf.ProductId.TrimEnd())
                        {
                            case ProductIds.MainBinary:
                                this.FirmwareData = entryData;
                                break;
                            case ProductIds.CpldIea:
                                this.CpldIeaData = entryData;
                                break;
                            case ProductIds.CpldIed:
                                this.CpldIedData = entryData;
                                break;
                            // Unrecognised entries are traced and dropped without failing the
                            // load.
                            default:
                                Trace.WriteLine($"Unknown TCF file found. : Path=\"{entry.FullName}\"");
                                break;
                        }
                        // ここまでが自由度を高めるためにアドホックに実装された部分です。
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drives one ITdDevice through the update commands. The iProgress field keeps the sink from
    /// the latest Update call and is read by the progress handler at report time.
    /// </summary>
    public class TdUpdate
    {
        /// <summary>
        /// 更新対象デバイスの操作インスタンス
        /// </summary>
        private ITdDevice device;

        private IProgress<MultiStepProgress> iProgress;

        /// <summary>
        /// VendorMode is switched on at construction, before any update method is called.
        /// </summary>
        public TdUpdate(ITdDevice device)
        {
            this.device = device;
            this.device.VendorMode = true;
        }

        #region Obsolute method Memebers

        /// <summary>
        /// Sets 20-second read and write timeouts, optionally sends CpuCoreClock "1" and then
        /// switches to 230400 baud, waiting 500 ms after each. It then issues BinaryDownloadFlash
        /// and transfers the file, without polling UpdateProgress afterwards.
        /// </summary>
        [Obsolete]
        public void UpdateFirmWare(string firmwareFilePath, IProgress<XModemProgressInfo> iProgress,
            bool highSpeedMode = true, bool clockBoost = true)
        {
            device.CommandExecuter.ComDevice.ReadTimeout = 20000;
            device.CommandExecuter.ComDevice.WriteTimeout = 20000;

            if (clockBoost)
            {
                device.CommandExecuter.Execute(CommandId.CpuCoreClock, "1");
                System.Threading.Thread.Sleep(500);
            }

            if (highSpeedMode)
            {
                device.CommandExecuter.BaudRate = 230400;
                System.Threading.Thread.Sleep(500);
            }

            bool retryMode = true;
            // retryMode is fixed at true, so "1" is always sent and SendFile always runs with
            // retry enabled.
            string retryModeString = retryMode ? "1" : "0";
            device.CommandExecuter.Execute(CommandId.BinaryDownloadFlash, retryModeString);

            device.CommandExecuter.SendFile(firmwareFilePath, retryMode, default(CancellationToken), iProgress);
        }

        /// <summary>
        /// ファームウェア更新にかかる動作を一括で実施します。
        /// </summary>
        [Obsolete]
        public void UpdateFirmWare(byte[] firmwareFileData, IProgress<XModemProgressInfo> iProgress,
            bool highSpeedMode = true, bool clockBoost = true)
        {
            // Same sequence as the path overload, but sends the bytes from memory under
            // FirmwareFileName; this is the overload the two-step branch of Update calls.
            device.CommandExecuter.ComDevice.ReadTimeout = 20000;
            device.CommandExecuter.ComDevice.WriteTimeout = 20000;

            if (clockBoost)
            {
                device.CommandExecuter.Execute(CommandId.CpuCoreClock, "1");
                System.Threading.Thread.Sleep(500);
            }

            if (highSpeedMode)
            {
                device.CommandExecuter.BaudRate = 230400;
                System.Threading.Thread.Sleep(500);
            }

            bool retryMode = true;
            string retryModeString = retryMode ? "1" : "0";
            device.CommandExecuter.Execute(CommandId.BinaryDownloadFlash, retryModeString);

            device.CommandExecuter.SendFile(firmwareFileData, FirmwareFileName, retryMode, default(CancellationToken), iProgress);
        }

        /// <summary>
        /// Hands the whole update to the executer's OldUpdate with the caller's progress sink.
        /// </summary>
        [Obsolete]
        public void UpdateFirmWareOld(string targetFilePath, IProgress<int> iProgress)
        {
            device.CommandExecuter.OldUpdate(targetFilePath, iProgress);
        }

        /// <summary>
        /// CpldBinaryDownload "0" precedes the IEA transfer and "1" precedes the IED transfer, both
        /// sent without retry. CpldBinaryFlush then starts the write, and the device is polled
        /// until it reports 100.
        /// </summary>
        [Obsolete]
        public void UpdateCpld(string ieaFilePath, string iedFilePath, IProgress<int> iProgress)
        {
            device.CommandExecuter.ComDevice.ReadTimeout = 20000;
            device.CommandExecuter.ComDevice.WriteTimeout = 20000;

            device.CommandExecuter.Execute(CommandId.CpldBinaryDownload, "0");
            device.CommandExecuter.SendFile(ieaFilePath, false);
            device.CommandExecuter.Execute(CommandId.CpldBinaryDownload, "1");
            device.CommandExecuter.SendFile(iedFilePath, false);
            device.CommandExecuter.Execute(CommandId.CpldBinaryFlush);

            WaitForUpdateFinish(iProgress);
        }

        /// <summary>
        /// Runs the CPLD update to completion before the firmware update; unlike Update, there is
        /// no revision comparison and no key lock.
        /// </summary>
        [Obsolete]
        public void UpdateFirmWareAndCpld(string ieaFilePath, string iedFilePath, IProgress<int> cpldUpdateProgress, 
            string firemwareFile, IProgress<XModemProgressInfo> transferProgress, IProgress<int> updateProgress,
            bool highSpeedMode = true, bool clockBoost = true)
        {
            UpdateCpld(ieaFilePath, iedFilePath, cpldUpdateProgress);
            UpdateFirmWareNG(firemwareFile, transferProgress, updateProgress, highSpeedMode, clockBoost);
        }

        /// <summary>
        /// Unlike UpdateFirmWare, the transfer (BinaryDownload) and the write (BinaryFlash) are
        /// separate commands, and UpdateProgress is polled after the write.
        /// </summary>
        [Obsolete]
        public void UpdateFirmWareNG(string targetFilePath, IProgress<XModemProgressInfo> transferProgress, IProgress<int> updateProgress,
            bool highSpeedMode = true, bool clockBoost = true)
        {
            device.CommandExecuter.ComDevice.ReadTimeout = 20000;
            device.CommandExecuter.ComDevice.WriteTimeout = 20000;

            if (clockBoost)
            {
                device.CommandExecuter.Execute(CommandId.CpuCoreClock, "1");
                System.Threading.Thread.Sleep(500);
            }

            if (highSpeedMode)
            {
                device.CommandExecuter.BaudRate = 230400;
                System.Threading.Thread.Sleep(500);
            }

            bool retryMode = true;
            string retryModeString = retryMode ? "1" : "0";
            device.CommandExecuter.Execute(CommandId.BinaryDownload, retryModeString);

            device.CommandExecuter.SendFile(targetFilePath, retryMode, default(CancellationToken), transferProgress);
            device.CommandExecuter.Execute(CommandId.BinaryFlash);
            WaitForUpdateFinish(updateProgress);
        }

        /// <summary>
        /// Polls UpdateProgress once per PoolingIntervalForUpdate and reports each parsed value;
        /// replies of 0, 40 and 100 give three reports over about three seconds. The loop ends only
        /// on a value of 100 or more, or when Execute or int.Parse throws.
        /// </summary>
        private void WaitForUpdateFinish(IProgress<int> iProgress)
        {
            // 進捗の監視
            int updatePercent = 0;
            do
            {
                Thread.Sleep(PoolingIntervalForUpdate);
                var commandData = (TdCommandData)device.CommandExecuter.Execute(CommandId.UpdateProgress);
                updatePercent = int.Parse(commandData.DataString);
                iProgress.Report(updatePercent);
            } while (updatePercent < 100);
        }

        #endregion

        private static TimeSpan DurationToWaitForDislay = TimeSpan.FromMilliseconds(100);
        private static TimeSpan PoolingIntervalForUpdate = TimeSpan.FromSeconds(1);

        private const string IeaFileName = "TD-01P_IEA.tbf";
        private const string IedFileName = "TD-01P_IED.tbf";
        private const string FirmwareFileName = "TD-01P_Firm.tbf";
        /// <summary>
        /// The five steps are IEA, IED, CPLD write, firmware transfer and firmware write: three
        /// come from _UpdateCpld or SkipCpldUpdate and two from _UpdateFirmware. The firmware-only
        /// branch uses TotalStepsInOldFirm for its two steps.
        /// </summary>
        private const int TotalSteps = 5;
        private const int TotalStepsInOldFirm = 2;

        /// <summary>
        /// Each of the three sections increments CurrentStep before acting, taking a fresh progress
        /// object from step 0 to step 3.
        /// </summary>
        private void _UpdateCpld(byte[] ieaFileData, byte[] iedFileData, MultiStepProgress progressInfo)
        {
            // Iea
            progressInfo.CurrentStep++;
            device.CommandExecuter.Execute(CommandId.CpldBinaryDownload, "0");
            device.CommandExecuter.SendFile(ieaFileData, IeaFileName, false);
            progressInfo.StepProgress = 100; // 1ステップが早く終わるので、見える用に。
            System.Threading.Thread.Sleep(DurationToWaitForDislay);

            // Ied
            progressInfo.CurrentStep++;
            device.CommandExecuter.Execute(CommandId.CpldBinaryDownload, "1");
            device.CommandExecuter.SendFile(iedFileData, IedFileName, false);
            progressInfo.StepProgress = 100; // 1ステップが早く終わるので、見える用に。
            System.Threading.Thread.Sleep(DurationToWaitForDislay);

            // Exec
            progressInfo.CurrentStep++;
            device.CommandExecuter.Execute(CommandId.CpldBinaryFlush);

            // 進捗の監視
            var innerIProgress = new Progress<int>((x) => 
            {
                progressInfo.StepProgress = x;
            });
            // Progress<int> runs its handler through the SynchronizationContext captured at
            // creation, or the thread pool when there is none, so StepProgress may still change
            // after WaitForUpdateFinish returns.
            WaitForUpdateFinish(innerIProgress);
            System.Threading.Thread.Sleep(DurationToWaitForDislay);
        }

        /// <summary>
        /// Advances CurrentStep three times with the same pauses but sends no command, so the step
        /// count still reaches TotalSteps when the CPLD already matches.
        /// </summary>
        private void SkipCpldUpdate(byte[] ieaFileData, byte[] iedFileData, MultiStepProgress progressInfo)
        {
            // Iea
            progressInfo.CurrentStep++;
            System.Threading.Thread.Sleep(DurationToWaitForDislay);

            // Ied
            progressInfo.CurrentStep++;
            System.Threading.Thread.Sleep(DurationToWaitForDislay);

            // Exec
            progressInfo.CurrentStep++;
            System.Threading.Thread.Sleep(DurationToWaitForDislay);
        }

        /// <summary>
        /// Steps four and five: the transfer step maps the XModem percent to StepProgress, then the
        /// write step maps UpdateProgress polls to it. The parameter order is clockBoost then
        /// highSpeedMode, the reverse of the public methods.
        /// </summary>
        private void _UpdateFirmware(byte[] firmwareFileData, MultiStepProgress progressInfo,
            bool clockBoost, bool highSpeedMode)
        {
            progressInfo.CurrentStep++;
            var innerTransferIProgress = new Progress<XModemProgressInfo>((x) =>
            {
                progressInfo.StepProgress = x.Parcent;
            });

            if (clockBoost)
            {
                device.CommandExecuter.Execute(CommandId.CpuCoreClock, "1");
                System.Threading.Thread.Sleep(500);
            }

            if (highSpeedMode)
            {
                device.CommandExecuter.BaudRate = 230400;
                Thread.Sleep(500);
            }

            string retryModeString = "1";
            device.CommandExecuter.Execute(CommandId.BinaryDownload, retryModeString);
            device.CommandExecuter.SendFile(firmwareFileData, FirmwareFileName, true,
                default(CancellationToken), innerTransferIProgress);

            // Fixed 2.5-second pause between the end of the transfer and BinaryFlash.
            Thread.Sleep(TimeSpan.FromSeconds(2.5));

            // リブート命令
            progressInfo.CurrentStep++;
            var innerUpdateIProgress = new Progress<int>((x) =>
            {
                progressInfo.StepProgress = x;
            });

            device.CommandExecuter.Execute(CommandId.BinaryFlash);
            WaitForUpdateFinish(innerUpdateIProgress);
        }

        /// <summary>
        /// Throws when the IEA and IED images carry different revisions. Otherwise it returns true
        /// only when the device's current CPLD version equals their shared revision.
        /// </summary>
        private bool IsCpldTheSameVersion(byte[] ieaFileData, byte[] iedFileData)
        {
            var ieaTbf = new TdTbf(ieaFileData, false);
            var iedTbf = new TdTbf(iedFileData, false);
            if (ieaTbf.Revision != iedTbf.Revision)
            {
                throw new Exception("IEA&IED version mismutch.");
            }

            return device.VersionOfCpld == ieaTbf.Revision;
        }

        /// <summary>
        /// Timeouts are set once for both branches. Without CPLD support only the firmware array is
        /// sent, and the two CPLD arrays are not read.
        /// </summary>
        public void Update(byte[] ieaFileData, byte[] iedFileData, byte[] firmwareFileData,
            IProgress<MultiStepProgress> iProgress,
            bool highSpeedMode = true, bool clockBoost = true)
        {
            // The ValueChanged handler reads this field, not the parameter, so a later Update call
            // on the same instance also redirects reports from earlier progress objects.
            this.iProgress = iProgress;

            var progressInfo = new TdUpdateProgress();
            progressInfo.ValueChanged += (x) =>
            {
                this.iProgress.Report(x);
            };

            device.CommandExecuter.ComDevice.ReadTimeout = 20000;
            device.CommandExecuter.ComDevice.WriteTimeout = 20000;

            if (device.IsCpldUpdateAvailable)
            {
                progressInfo.TotalSteps = TotalSteps;

                try
                {
                    // The finally block clears KeyLock even when the version check throws or a
                    // transfer fails.
                    device.KeyLock = true;

                    // Matching versions skip the CPLD write but still count its three steps.
                    if (IsCpldTheSameVersion(ieaFileData, iedFileData))
                    {
                        SkipCpldUpdate(ieaFileData, iedFileData, progressInfo);
                    }
                    else
                    {
                        _UpdateCpld(ieaFileData, iedFileData, progressInfo);
                    }
                    _UpdateFirmware(firmwareFileData, progressInfo, clockBoost, highSpeedMode);
                }
                finally
                {
                    device.KeyLock = false;
                }
            }
            else
            {
                progressInfo.TotalSteps = TotalStepsInOldFirm;
                TdTbf tbf = new TdTbf(firmwareFileData);

                // Throws InvalidOperationException when the image revision is greater than
                // device.VersionInfo.MinimumVersionForCpldUpdate, so this branch only flashes
                // images at or below that version.
                if (device.VersionInfo.MinimumVersionForCpldUpdate < tbf.Revision)
                {
                    throw new InvalidOperationException();
                }

                // Step one of two covers only the transfer.
                progressInfo.CurrentStep++;
                var innerTransferProgress = new Progress<XModemProgressInfo>((x) =>
                {
                    progressInfo.StepProgress = x.Parcent;
                });

                // Uses the obsolete path that sends BinaryDownloadFlash with no separate execute command.
                UpdateFirmWare(firmwareFileData, innerTransferProgress, highSpeedMode, clockBoost);

                // ファームウェア更新時のスキップ
                // ※リブートが必要だが、その処理を省略している
                progressInfo.CurrentStep++;

                // 0 %だと誤解しかねないため。
                progressInfo.StepProgress = -1;
            }
        }

        /// <summary>
        /// Construction verifies and unpacks the container. IsValid being false throws before any
        /// device command is sent, and the TdTcf is disposed after the byte-array update returns or
        /// throws.
        /// </summary>
        public void Update(string updateFilePath, IProgress<MultiStepProgress> iProgress,
            bool highSpeedMode = true, bool clockBoost = true)
        {
            using (var tcf = new TdTcf(updateFilePath))
            {
                if (!tcf.IsValid)
                {
                    throw new Exception("The update file is broken.");
                }

                Update(tcf.CpldIeaData, tcf.CpldIedData, tcf.FirmwareData,
                    iProgress, highSpeedMode, clockBoost);
            }
        }

    }
}
