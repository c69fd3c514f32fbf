/*
 * Loads a device's memory contents in one YModem transfer and splits them into indicator values
 * and graphs; it can then write the raw received files to a folder. The first received file is
 * taken as the indicator values and every later one as a graph. The graph info list is built from
 * the parsed graphs in the same order. Load must run before SaveToFiles, since saving uses the raw
 * data that Load keeps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PELBEVAN.IO.Ports;

namespace PELBEVAN.TD
{
        public class TdDataPicker
        {

                private const int WaitAfterYModem = 1000;

                /// <summary>
                /// Raw received data kept by Load so SaveToFiles can write the files byte for byte;
                /// it is null until Load runs.
                /// </summary>
                private YModemData rawIndicatorValues;
                private YModemData[] rawGraphDatas;

                public DataType DataType { get; set; } = DataType.AllGraph;

                public TdDataPicker(ITdDevice targetDevice)
                {
                        this.TargetDevice = targetDevice;
                }

                public ITdDevice TargetDevice { get; set; }


                public IndicatorValueList IndicatorValues { get; private set; }
                public GraphInfoList GraphInfoList { get; private set; }
                public GraphData[] GraphDatas { get; private set; }

                private void InitDevice()
                {
                        TargetDevice.ReadTimeout = 5000;
                }

                public void Load(IProgress<double> iProgress)
                {
                        // Forwards transfer progress as Parcent divided by 100.
                        var xmodemProgress = new Progress<XModemProgressInfo>(x =>
                        {
                                Trace.WriteLine($"Progress:{x.Parcent}%");
                                iProgress.Report(x.Parcent / 100);
                        });

                        InitDevice();

                        // 読み込み          
                        var yModemDatas = TargetDevice.GetAllMemoDatas(xmodemProgress);
                        // An empty result has no indicator file, so Load fails here instead of
                        // indexing into it.
                        if (yModemDatas.Count() < 1)
                                throw new Exception("Invalid MemoDatas");

                        // インジケータ値
                        rawIndicatorValues = yModemDatas[0];
                        this.IndicatorValues = new IndicatorValueList(
                                rawIndicatorValues.Stream,
                                rawIndicatorValues.Property.Name);

                        // グラフ
                        List<YModemData> graphDatas = new List<YModemData>();
                        // Starts at 1 so the indicator file at index 0 is left out of the graphs.
                        for (int i = 1; i < yModemDatas.Count(); i++)
                        {
                                graphDatas.Add(yModemDatas[i]);
                        }

                        rawGraphDatas = graphDatas.ToArray();
                        this.GraphDatas = graphDatas.Select(x => new GraphData(x.Stream, x.Property.Name)).ToArray();
                        this.GraphInfoList = new GraphInfoList(this.GraphDatas.Select(x => x.Info).ToArray());
                }

                private void SaveStreamToFile(MemoryStream stream, string folderPath, string fileName)
                {
                        // ToArray copies the whole stream, whatever its current position.
                        File.WriteAllBytes(GetPathInFolder(folderPath, fileName), stream.ToArray());
                }

                private static string GetPathInFolder(string folderPath, string fileName)
                {
                        // An empty or null folder means the current directory. The prefix gets one
                        // trailing separator, so a base of "out" does not also match "out2".
                        var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
                        var basePrefix = baseFull.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        var fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
                        // The combined path is normalized first, so a name such as "../x.bin", or
                        // a rooted name that resolves outside the folder, is refused. The match
                        // ignores case.
                        if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                                throw new InvalidDataException($"Invalid file name:{fileName}");
                        return fullPath;
                }

                /// <summary>
                /// Writes each file under the name the device gave it, checked by GetPathInFolder.
                /// The casts require every stream to be a MemoryStream.
                /// </summary>
                public void SaveToFiles(string folderPath)
                {
                        // インジケータ値保存
                        SaveStreamToFile((MemoryStream)(rawIndicatorValues.Stream), folderPath, rawIndicatorValues.Property.Name);

                        // Each row index picks the raw graph at the same position, so
                        // GraphInfoList must not have more rows than there are graphs loaded.
                        for (int offset = 0; offset < this.GraphInfoList.Rows.Length; offset++)
                        {
                                var filename = rawGraphDatas[offset].Property.Name;
                                var stream = rawGraphDatas[offset].Stream;

                                SaveStreamToFile((MemoryStream)stream, folderPath, filename);
                        }
                }



                public IProgress<double> iProgress;
        }

}
