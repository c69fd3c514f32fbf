/*
 * Drives a serial-attached device through text commands and file transfers. Each command attempt
 * opens the port, applies the chosen baud rate, clears both buffers, writes one request line and
 * reads one response line. It then checks that the response carries the same command number and
 * closes the port again, so nothing stays open between calls. Execute adds retries on top of this,
 * and the int and bool helpers send six-digit decimal values and parse decimal replies. The
 * firmware path sends a built 64-byte header and then the image as raw 4096-byte writes, and file
 * transfers hand the open port to YModem sender and receiver classes. BaudRate is the only state
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Text;
using System.Threading;
using PELBEVAN.IO.Ports;

namespace PELBEVAN.TD
{
        public partial class TdCommandExecuter
        {

                /// <summary>
                /// Maps each accepted baud rate to the parameter string sent with the BaudRate
                /// command; for example, 460800 is sent as "3". The setter refuses any rate not
                /// listed here.
                /// </summary>
                private static readonly Dictionary<int, string> BaudRateParameterList = new Dictionary<int, string>()
                {
                    { 9600, "0" },
                    { 115200, "1" },
                    { 230400, "2" },
                    { 460800, "3" }
                };

                /// <summary>
                /// Total attempts made by Execute, counting the first one, so there are at most two
                /// retries.
                /// </summary>
                private const int CommandRetryCount = 3;
                /// <summary>
                /// Width of the decimal command number at the start of a DebugExecute string.
                /// </summary>
                private const int CommandIdLength = 4;
                /// <summary>
                /// Format and width of the integer payload that SetIntValue sends.
                /// </summary>
                private const string StandardIntDataFormat = "D6";
                private const int StandardIntDataLength = 6;

                public ISerialPort ComDevice { get; private set; }

                /// <summary>
                /// Null until a rate is set. While it is null, _Execute leaves the port's rate as
                /// it is, which is 115200 after InitPort.
                /// </summary>
                private int? baudRate = null;

                public int? BaudRate
                {
                        get { return baudRate; }
                        set
                        {
                                // Order matters here. The change command runs while baudRate still
                                // holds the old value, so _Execute sends it at the old rate, and
                                // only then is the new rate stored for later opens. For example,
                                // setting 230400 sends parameter "2" at the current rate, and the
                                // next command opens at 230400. If Execute throws, the stored rate
                                // stays unchanged.
                                if (!BaudRateParameterList.TryGetValue(value.Value, out var parameter))
                                {
                                        throw new ArgumentException();
                                }

                                this.Execute(CommandId.BaudRate, parameter);
                                baudRate = value;
                        }
                }


                public TdCommandExecuter(ISerialPort comDevice)
                {
                        this.ComDevice = comDevice;
                        InitPort(this.ComDevice);
                }

                /// <summary>
                /// Opens the port only to apply 8-N-1 framing at 115200, a carriage-return line end
                /// and 500 ms timeouts, then closes it again; every later operation reopens the
                /// port itself.
                /// </summary>
                private static void InitPort(ISerialPort port)
                {
                        port.Open();
                        port.BaudRate = 115200;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.Parity = Parity.None;
                        port.NewLine = "\r";

                        port.ReadTimeout = 500;
                        port.WriteTimeout = 500;
                        port.Close();
                }

                public TdCommandResponse Execute(CommandId commandNumber)
                {
                        // An empty data string sends the command with no payload.
                        return this.Execute(commandNumber, "");
                }

                public TdCommandResponse Execute(CommandId commandNumber, string commandDataString)
                {
                        return Execute(commandNumber, commandDataString, CancellationToken.None);
                }

                /// <summary>
                /// Runs a command up to three times, retrying only on response format, checksum or
                /// NAK errors; any other failure is wrapped at once. The cancellation token is
                /// passed on but never checked.
                /// </summary>
                public TdCommandResponse Execute(CommandId commandNumber, string commandDataString, CancellationToken cancellationToken)
                {

                        Exception exception = null;

                        for (int i = 0; i < CommandRetryCount; i++)
                        {
                                // Logs the previous attempt's exception before each retry, so the
                                // second and third attempts each leave a trace line.
                                if (exception != null) { Trace.WriteLine($"TdCommandExecuter.Execute() : Retry={i}, Exception={exception}"); }
                                try
                                {
                                        return _Execute(commandNumber, commandDataString, cancellationToken);
                                }
                                catch (TdCommandResponseException ex)
                                {
                                        // リトライ可能
                                        exception = ex;
                                        continue;
                                }
                                catch (Exception ex)
                                {
                                        throw new TdCommandException(ex);
                                }
                        }

                        // Reached only when all three attempts failed with a response error; the
                        // last of those errors becomes the inner exception.
                        throw new TdCommandException(exception);
                }

                /// <summary>
                /// One attempt only. The port is opened and closed within the call, so each retry
                /// starts from a fresh open.
                /// </summary>
                private TdCommandResponse _Execute(CommandId commandNumber, string commandDataString, CancellationToken cancellationToken)
                {
                        try
                        {
                                ComDevice.Open();
                                if (BaudRate.HasValue)
                                {
                                        ComDevice.BaudRate = BaudRate.Value;
                                }
                                // Clearing both buffers keeps bytes left over from an earlier
                                // exchange from being read as this command's response.
                                ComDevice.DiscardInBuffer();
                                ComDevice.DiscardOutBuffer();

                                var request = new TdCommandRequest(commandNumber, commandDataString);

                                SendRequest(request);
                                // Exactly one line is read as the response to the request just
                                // written.
                                var response = RecieveResponse(request);

                                // A response for a different command means the exchange is out of
                                // step, so it is refused rather than returned.
                                if (request.CommandNumber != response.CommandNumber)
                                        throw new TdCommandException("CommandNumber不一致");

                                return response;
                        }
                        catch (TimeoutException ex)
                        {
                                // A TimeoutException from any step is rethrown as
                                // TdCommandTimeoutException, which Execute then handles like any
                                // other thrown exception.
                                throw new TdCommandTimeoutException(ex);
                        }
                        finally
                        {
                                // Runs on success and on failure, so the port does not stay open
                                // after the attempt.
                                ComDevice.Close();
                        }
                }

                /// <summary>
                /// Takes a raw command line. The first four characters are read as a decimal
                /// command number and the rest as the data; for example, "0123ABC" runs command 123
                /// with data "ABC". Strings shorter than four characters are refused.
                /// </summary>
                public TdCommandResponse DebugExecute(string commandString, CancellationToken cancellationToken)
                {
                        if (commandString.Length < CommandIdLength)
                                throw new ArgumentException();

                        var commandNumber = (CommandId)(UInt16)Int32.Parse(commandString.Substring(0, CommandIdLength));
                        var commandDataString = commandString.Substring(CommandIdLength);
                        return this.Execute(commandNumber, commandDataString);
                }

                private void SendRequest(TdCommandRequest request)
                {
                        Trace.WriteLine($"CommandRequest({request.CommandNumber}) : \"{request.RequestString}\"");
                        ComDevice.WriteLine(request.RequestString);
                }

                private TdCommandResponse RecieveResponse(TdCommandRequest request)
                {
                        byte[] data = ComDevice.ReadLineBytes();
                        // The ASCII text is only for the trace; the response itself is parsed from
                        // the raw bytes.
                        var str = Encoding.ASCII.GetString(data);
                        Trace.WriteLine($"CommandResponse({request.CommandNumber}) : \"{str}\"");
                        return new TdCommandResponse(data);
                }

                /// <summary>
                /// commandIdで指定される数値を取得する
                /// </summary>
                public int GetIntValue(CommandId commandId)
                {
                        var response = this.Execute(commandId);
                        // NumberStyles.None accepts digits only, with no sign, spaces or
                        // separators. So a data string "000120" gives 120, while "-1" makes Parse
                        // throw.
                        return Int32.Parse(response.DataString, NumberStyles.None);
                }

                /// <summary>
                /// commandIdで指定される数値を設定する
                /// </summary>
                public void SetIntValue(CommandId commandId, int value)
                {
                        // D6 pads the value to six digits; for example, 42 becomes "000042".
                        // Values above 999999 or below zero format longer ("1000000", "-000005")
                        // and are refused, so the accepted range is 0 to 999999.
                        var data = value.ToString(StandardIntDataFormat);
                        if (data.Length != StandardIntDataLength)
                                throw new ArgumentOutOfRangeException();
                        this.Execute(commandId, data);
                }

                /// <summary>
                /// commandIdで指定される数値を取得する
                /// </summary>
                public bool GetBoolValue(CommandId commandId)
                {
                        var value = this.GetIntValue(commandId);
                        // Any nonzero value counts as true, not only 1.
                        return value != 0;
                }

                /// <summary>
                /// commandIdで指定される数値を設定する
                /// </summary>
                public void SetBoolValue(CommandId commandId, bool value)
                {
                        // Sent as "000001" or "000000" through SetIntValue.
                        var intValue = value ? 1 : 0;
                        this.SetIntValue(commandId, intValue);
                }

                private static byte[] LoadBinaryData(string filePath)
                {
                        using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        using (var br = new BinaryReader(fs, Encoding.Default, true))
                        {
                                // Reads the whole file in one call. The length is cast to int, so
                                // the file has to fit in an int-sized length.
                                return br.ReadBytes((int)fs.Length);
                        }
                }

                private byte[] MakeUpdateHeader(byte[] data)
                {
                        // The 32-bit sum covers the image only, not the header.
                        var sum = Sum4(data);

                        // create header
                        var header = new byte[0x40];
                        // Writes into the 64-byte array through a stream. Each Seek jumps to a
                        // fixed field offset, and every byte skipped stays zero from when the
                        // array was created.
                        using (var ms = new MemoryStream(header))
                        using (var bw = new BinaryWriter(ms, Encoding.ASCII, true))
                        {
                                bw.Write(Encoding.ASCII.GetBytes("TBF"));   //header string
                                bw.Seek(0x0c, SeekOrigin.Begin);
                                bw.Write((byte)0x40);                       //header size
                                bw.Seek(0x10, SeekOrigin.Begin);
                                bw.Write(Encoding.ASCII.GetBytes("TD01P"));     //model string
                                bw.Seek(0x20, SeekOrigin.Begin);
                                bw.Write(Encoding.ASCII.GetBytes("0.02r00"));   //package version
                                bw.Seek(0x2c, SeekOrigin.Begin);
                                // The image length goes in as a 4-byte little-endian int at 0x2C,
                                // through BinaryWriter's int overload.
                                bw.Write(data.Length);                  //BinaryData Size
                                bw.Seek(0x3c, SeekOrigin.Begin);
                                // The 4-byte sum fills 0x3C to 0x3F, the last bytes of the header.
                                bw.Write(sum);
                        }
                        return header;
                }

                /// <summary>
                /// Sends a command line followed by raw binary with no framing. Unlike _Execute, it
                /// does not apply BaudRate and makes one attempt only. It wraps every failure,
                /// response errors included, in TdCommandException.
                /// </summary>
                private TdCommandResponse SendBinaryData(CommandId commandCode, byte[] data, IProgress<int> iProgress = null)
                {
                        try
                        {
                                ComDevice.Open();
                                ComDevice.DiscardInBuffer();
                                ComDevice.DiscardOutBuffer();

                                //1. Send command : PanaFirmUpdate
                                var cmdPanaFirmUpdate = new TdCommandRequest(1, commandCode, "", false);
                                ComDevice.WriteLine(cmdPanaFirmUpdate.RequestString);
                                System.Threading.Thread.Sleep(500);

                                // Progress counts 4096-byte blocks, not bytes or percent. For
                                // example, a 10000-byte image reports 0, then 1, 2 and 3 as blocks
                                // of 4096, 4096 and 1808 bytes go out.
                                int progress = 0;
                                if (iProgress != null) iProgress.Report(progress);

                                //2. Send Binary data
                                using (var ms = new MemoryStream(data, false))
                                using (var br = new BinaryReader(ms, Encoding.Default, false))
                                {
                                        while (ms.Position != ms.Length)
                                        {
                                                progress += 1;

                                                byte[] readData = br.ReadBytes(4096);

                                                ComDevice.Write(readData);

                                                if (iProgress != null) iProgress.Report(progress);
                                        }
                                }

                                // One response line is read after all the data and parsed with a
                                // checksum expected.
                                return new TdCommandResponse(ComDevice.ReadLineBytes());
                        }
                        catch (Exception ex)
                        {
                                throw new TdCommandException(ex);
                        }
                        finally
                        {
                                ComDevice.Close();
                        }
                }

                /// <summary>
                /// Firmware update in three steps with one-second pauses: the built header, then
                /// the image with block progress, then the command that starts the update, sent
                /// through Execute with its retries. A failure in any step throws, and the steps
                /// after it are skipped.
                /// </summary>
                public void OldUpdate(string udpateFilePath, IProgress<int> iProgress)
                {

                        //1.read Update File
                        var data = LoadBinaryData(udpateFilePath);
                        if (data == null) return;

                        var header = MakeUpdateHeader(data);

                        //2. Send header
                        this.SendBinaryData(CommandId.PanaHeaderRecieve, header);

                        //3. Send BinaryData
                        System.Threading.Thread.Sleep(1000);
                        // Progress is reported only for the image, not for the header.
                        this.SendBinaryData(CommandId.PanaBinaryRecieve, data, iProgress);

                        //4. execute firmUpdateExecute
                        System.Threading.Thread.Sleep(1000);
                        this.Execute(CommandId.PanaExecuteUpdate);
                }

                /// <summary>
                /// YModemで画像や音声ファイルを送る
                /// これらのファイルは予めZLIB圧縮されている
                /// </summary>
                private void SendFileByStream(Stream stream, string fileName, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress)
                {
                        try
                        {
                                // The port stays open for the whole transfer and is closed in
                                // finally, even when the sender throws.
                                ComDevice.Open();
                                if (BaudRate.HasValue)
                                {
                                        ComDevice.BaudRate = BaudRate.Value;
                                }

                                // The YModem sender works directly on the open port, at the rate
                                // applied above.
                                var ymodem = new YModemSender(ComDevice, iProgress);
                                ymodem.Start(stream, fileName, cancellationToken);
                        }
                        finally
                        {
                                ComDevice.Close();
                        }
                }

                private void SendFileWithoutCompression(Stream fileStream, string fileName, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress)
                {
                        SendFileByStream(fileStream, fileName, cancellationToken, iProgress);
                }

                /// <summary>
                /// Compresses the whole stream into memory before sending, so the transfer size is
                /// the compressed size.
                /// </summary>
                private void SendFileWithCompression(Stream fileStream, string filePath, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress)
                {
                        using (MemoryStream compressedStream = new MemoryStream())
                        {

                                // leaveOpen is true so that disposing the DeflateStream, which
                                // writes its final block, does not close compressedStream. The
                                // seek back to 0 must follow that dispose; otherwise the data
                                // would be cut short and read from the end.
                                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress, true))
                                {
                                        fileStream.CopyTo(deflateStream);
                                }
                                compressedStream.Seek(0, SeekOrigin.Begin);

                                // Only the file-name part of the path is passed to the sender.
                                var fileName = Path.GetFileName(filePath);
                                SendFileByStream(compressedStream, fileName, cancellationToken, iProgress);
                        }
                }

                public void SendFile(string filePath, bool compression, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress)
                {
                        // The file stays open until the transfer ends.
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                                if (compression)
                                {
                                        SendFileWithCompression(fileStream, filePath, cancellationToken, iProgress);
                                        return;
                                }

                                // The full path is passed as the name here; YModemSender's header
                                // keeps only the file name, as the compressed path sends.
                                SendFileWithoutCompression(fileStream, filePath, cancellationToken, iProgress);

                        }
                }

                public void SendFile(string filePath, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress = null)
                {
                        SendFile(filePath, false, cancellationToken, iProgress);
                }

                public void SendFile(string filePath, bool compression = false)
                {
                        SendFile(filePath, compression, CancellationToken.None, null);
                }

                // bytes of file
                public void SendFile(byte[] fileData, string filePath, bool compression, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress)
                {
                        // Wraps the given bytes so they go through the same compressed or plain
                        // path as a file. filePath is used only for the name and is never opened.
                        using (MemoryStream ms = new MemoryStream(fileData))
                        {
                                if (compression)
                                {
                                        SendFileWithCompression(ms, filePath, cancellationToken, iProgress);
                                        return;
                                }

                                SendFileWithoutCompression(ms, filePath, cancellationToken, iProgress);

                        }
                }

                public void SendFile(byte[] fileData, string filePath, CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress = null)
                {
                        SendFile(fileData, filePath, false, cancellationToken, iProgress);
                }

                public void SendFile(byte[] fileData, string filePath, bool compression = false)
                {
                        SendFile(fileData, filePath, compression, CancellationToken.None, null);
                }

                /// <summary>
                /// YModemで画像や音声ファイルを得て、ストリームにして返す
                /// </summary>
                public IReadOnlyList<YModemData> RecieveFileToStream(CancellationToken cancellationToken, IProgress<XModemProgressInfo> iProgress)
                {
                        // Receives every file the device sends in one YModem session. The returned
                        // list is complete before the port is closed in finally.
                        try
                        {
                                ComDevice.Open();
                                if (BaudRate.HasValue)
                                {
                                        ComDevice.BaudRate = BaudRate.Value;
                                }

                                var ymodem = new YModemReciever(ComDevice, iProgress);
                                return ymodem.Start(cancellationToken);
                        }
                        finally
                        {
                                ComDevice.Close();
                        }
                }

        }
}
