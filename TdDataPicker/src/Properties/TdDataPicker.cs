/*
 * Supplies the application's localized strings, an empty settings object, and the enums and one
 * interface shared by the rest of the program. Every string property calls the ResourceManager
 * getter, which builds the manager on first use and keeps it. The property then asks the manager
 * for the entry whose key equals its own name, in the culture held by the static Culture field or,
 * while that is null, in the calling thread's UI culture. The cached manager and Culture are
 * static state shared by all properties and threads, so the only order that matters is setting
 * Culture before reading the strings that should follow it. The main window, for example, reads
 * AboutVersion for its version dialog caption, and LoadListDialog and LoadGraphDialog for its file
 * dialog titles, at the moment each dialog is built.
 */
namespace TdDataPicker.Properties {
    
    
    /// <summary>
    /// StronglyTypedResourceBuilder produces this class from the Resources.resx file. Hand edits
    /// here are lost when the file is regenerated, so new strings belong in the .resx, and each one
    /// becomes one static property below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        /// <summary>
        /// Created on first use of ResourceManager and kept for the life of the process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null until Culture is set. While it is null, every lookup uses the calling
        /// thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor only stops the class from being created outside the assembly. Every
        /// member is static.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        /// The attribute only hides this member from default IntelliSense listings and has no
        /// effect at run time. Callers can use the manager directly to read a key that has no
        /// property here, and they get the same culture fallback and the same null result for an
        /// absent key as the properties do.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            // The lazy creation lives in this getter and no static constructor exists, so reading
            // or setting Culture alone never builds the manager.
            get {
                // There is no lock here. Concurrent first calls may each build a manager, and the
                // last assignment is kept. Both managers read the same embedded resources.
                if ((resourceMan == null)) {
                    // The base name must match the manifest name of the embedded resources. If the
                    // namespace or the .resx is renamed and this string is not, every GetString
                    // call throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TdDataPicker.Properties.Resources", typeof(Resources).Assembly);
                    // The field is set only after the constructor returns. If construction throws,
                    // the field stays null and the next read tries again instead of caching a
                    // broken manager.
                    resourceMan = temp;
                }
                // From the second read on, this is the same instance, so every property shares the
                // resource sets that ResourceManager has already loaded for each culture.
                return resourceMan;
            }
        }
        
        /// <summary>
        /// This is static, so setting it changes the language of every property in this class for
        /// all threads at once. Setting it back to null returns to CurrentUICulture.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            // Returns exactly what was last set, including null. It never reports the culture that
            // lookups actually used after fallback.
            get {
                return resourceCulture;
            }
            set {
                // The value is stored without any check, and it affects only reads made
                // afterwards. A string already copied into a control or a window title keeps its
                // old language until it is read again. With Culture set to ja-JP, a lookup tries
                // ja-JP, then ja, and then the neutral resources.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// The version dialog reads this each time it is opened, so a change to Culture shows up
        /// the next time the dialog opens.
        /// </summary>
        public static string AboutVersion {
            get {
                // The lookup falls back from the given culture to its parent and then to the
                // neutral resources. If the key is absent everywhere, the result is null rather
                // than an exception.
                return ResourceManager.GetString("AboutVersion", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property below, this passes its own name as the key. Lookups are
        /// case-sensitive by default, so the .resx entry must match letter for letter.
        /// </summary>
        public static string AllSaveButton {
            get {
                return ResourceManager.GetString("AllSaveButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// Nothing here turns a null result into an empty string. A caller that formats, measures
        /// or concatenates the value needs its own null check.
        /// </summary>
        public static string CheckBox {
            get {
                return ResourceManager.GetString("CheckBox", resourceCulture);
            }
        }
        
        public static string ClearButton {
            get {
                return ResourceManager.GetString("ClearButton", resourceCulture);
            }
        }
        
        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        /// <summary>
        /// Inside the Resources class this name refers to the string property. Code in this class
        /// that needs the enum of the same name must qualify it with its namespace.
        /// </summary>
        public static string CompareStatus {
            get {
                return ResourceManager.GetString("CompareStatus", resourceCulture);
            }
        }
        
        /// <summary>
        /// The three CompareStatus_ keys end in the same words as the members of the CompareStatus
        /// enum below, but this class does no mapping between them. Any code that turns an enum
        /// value into one of these labels has to pair them itself.
        /// </summary>
        public static string CompareStatus_NgMinus {
            get {
                return ResourceManager.GetString("CompareStatus_NgMinus", resourceCulture);
            }
        }
        
        public static string CompareStatus_NgPlus {
            get {
                return ResourceManager.GetString("CompareStatus_NgPlus", resourceCulture);
            }
        }
        
        public static string CompareStatus_Ok {
            get {
                return ResourceManager.GetString("CompareStatus_Ok", resourceCulture);
            }
        }
        
        public static string CompletionMessage {
            get {
                return ResourceManager.GetString("CompletionMessage", resourceCulture);
            }
        }

        public static string DeviceGroup {
            get {
                return ResourceManager.GetString("DeviceGroup", resourceCulture);
            }
        }

        public static string DifferentTimeAxis {
            get {
                return ResourceManager.GetString("DifferentTimeAxis", resourceCulture);
            }
        }
        
        public static string DisplaySelect {
            get {
                return ResourceManager.GetString("DisplaySelect", resourceCulture);
            }
        }
        
        public static string FileName {
            get {
                return ResourceManager.GetString("FileName", resourceCulture);
            }
        }
        
        public static string FileTab {
            get {
                return ResourceManager.GetString("FileTab", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string Folder {
            get {
                return ResourceManager.GetString("Folder", resourceCulture);
            }
        }
        
        public static string Graph {
            get {
                return ResourceManager.GetString("Graph", resourceCulture);
            }
        }
        
        public static string GraphViewTab {
            get {
                return ResourceManager.GetString("GraphViewTab", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string HighLimit {
            get {
                return ResourceManager.GetString("HighLimit", resourceCulture);
            }
        }
        
        public static string HoldStatus {
            get {
                return ResourceManager.GetString("HoldStatus", resourceCulture);
            }
        }
        
        public static string Id {
            get {
                return ResourceManager.GetString("Id", resourceCulture);
            }
        }
        
        public static string IndicatorListViewTab {
            get {
                return ResourceManager.GetString("IndicatorListViewTab", resourceCulture);
            }
        }
        
        public static string IndicatorValue {
            get {
                return ResourceManager.GetString("IndicatorValue", resourceCulture);
            }
        }
        
        public static string IndicatorValueList {
            get {
                return ResourceManager.GetString("IndicatorValueList", resourceCulture);
            }
        }
        
        public static string InvalidValue {
            get {
                return ResourceManager.GetString("InvalidValue", resourceCulture);
            }
        }
        
        public static string LoadGraphButton {
            get {
                return ResourceManager.GetString("LoadGraphButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// The main window uses this as the title of the open dialog that accepts several CSV files
        /// in one selection.
        /// </summary>
        public static string LoadGraphDialog {
            get {
                return ResourceManager.GetString("LoadGraphDialog", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LoadListButton {
            get {
                return ResourceManager.GetString("LoadListButton", resourceCulture);
            }
        }
        
        /// <summary>
        /// The main window uses this as the title of the open dialog that accepts exactly one CSV
        /// file.
        /// </summary>
        public static string LoadListDialog {
            get {
                return ResourceManager.GetString("LoadListDialog", resourceCulture);
            }
        }
        
        public static string LowLimit {
            get {
                return ResourceManager.GetString("LowLimit", resourceCulture);
            }
        }
        
        public static string MultiGraphSelection {
            get {
                return ResourceManager.GetString("MultiGraphSelection", resourceCulture);
            }
        }
        
        public static string NoSaveTarget {
            get {
                return ResourceManager.GetString("NoSaveTarget", resourceCulture);
            }
        }
        
        public static string OfflineButton {
            get {
                return ResourceManager.GetString("OfflineButton", resourceCulture);
            }
        }
        
        public static string OverWriteConfirm {
            get {
                return ResourceManager.GetString("OverWriteConfirm", resourceCulture);
            }
        }
        
        public static string RecMode {
            get {
                return ResourceManager.GetString("RecMode", resourceCulture);
            }
        }
        
        public static string ReloadButton {
            get {
                return ResourceManager.GetString("ReloadButton", resourceCulture);
            }
        }
        
        public static string SaveButton {
            get {
                return ResourceManager.GetString("SaveButton", resourceCulture);
            }
        }
        
        public static string SaveFolderSelect {
            get {
                return ResourceManager.GetString("SaveFolderSelect", resourceCulture);
            }
        }
        
        public static string SaveSelectedIndicatorValue {
            get {
                return ResourceManager.GetString("SaveSelectedIndicatorValue", resourceCulture);
            }
        }
        
        public static string ScanDeviceButton {
            get {
                return ResourceManager.GetString("ScanDeviceButton", resourceCulture);
            }
        }
        
        public static string SelectSaveButton {
            get {
                return ResourceManager.GetString("SelectSaveButton", resourceCulture);
            }
        }
        
        public static string Sensor {
            get {
                return ResourceManager.GetString("Sensor", resourceCulture);
            }
        }
        
        public static string SensorValueMemory {
            get {
                return ResourceManager.GetString("SensorValueMemory", resourceCulture);
            }
        }
        
        public static string SettingValueMemory {
            get {
                return ResourceManager.GetString("SettingValueMemory", resourceCulture);
            }
        }
        
        public static string ShortDeviceName {
            get {
                return ResourceManager.GetString("ShortDeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each Statistics_ property is a separate lookup. One of them can return null on its own
        /// if only its key is missing from every culture, while the others still resolve.
        /// </summary>
        public static string Statistics_AverageValue {
            get {
                return ResourceManager.GetString("Statistics_AverageValue", resourceCulture);
            }
        }
        
        public static string Statistics_CoefOfVariation {
            get {
                return ResourceManager.GetString("Statistics_CoefOfVariation", resourceCulture);
            }
        }
        
        public static string Statistics_Cpk {
            get {
                return ResourceManager.GetString("Statistics_Cpk", resourceCulture);
            }
        }
        
        public static string Statistics_Cpl {
            get {
                return ResourceManager.GetString("Statistics_Cpl", resourceCulture);
            }
        }
        
        public static string Statistics_Cpu {
            get {
                return ResourceManager.GetString("Statistics_Cpu", resourceCulture);
            }
        }
        
        public static string Statistics_MaximumValue {
            get {
                return ResourceManager.GetString("Statistics_MaximumValue", resourceCulture);
            }
        }
        
        public static string Statistics_MinimumValue {
            get {
                return ResourceManager.GetString("Statistics_MinimumValue", resourceCulture);
            }
        }
        
        public static string Statistics_NgMinusCount {
            get {
                return ResourceManager.GetString("Statistics_NgMinusCount", resourceCulture);
            }
        }
        
        public static string Statistics_NgPlusCount {
            get {
                return ResourceManager.GetString("Statistics_NgPlusCount", resourceCulture);
            }
        }
        
        public static string Statistics_OkCount {
            get {
                return ResourceManager.GetString("Statistics_OkCount", resourceCulture);
            }
        }
        
        public static string Statistics_SelectedDataCount {
            get {
                return ResourceManager.GetString("Statistics_SelectedDataCount", resourceCulture);
            }
        }
        
        public static string Statistics_StandardDeviation {
            get {
                return ResourceManager.GetString("Statistics_StandardDeviation", resourceCulture);
            }
        }
        
        public static string Statistics_TotalDataCount {
            get {
                return ResourceManager.GetString("Statistics_TotalDataCount", resourceCulture);
            }
        }
        
        public static string Statistics_TotalNgCount {
            get {
                return ResourceManager.GetString("Statistics_TotalNgCount", resourceCulture);
            }
        }
        
        public static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }
        
        public static string TargetInUseDisconnected {
            get {
                return ResourceManager.GetString("TargetInUseDisconnected", resourceCulture);
            }
        }
        
        public static string TimeAxisScale {
            get {
                return ResourceManager.GetString("TimeAxisScale", resourceCulture);
            }
        }
        
        public static string TimeStamp {
            get {
                return ResourceManager.GetString("TimeStamp", resourceCulture);
            }
        }
        
        public static string TriggerLevel {
            get {
                return ResourceManager.GetString("TriggerLevel", resourceCulture);
            }
        }
        
        public static string TriggerType {
            get {
                return ResourceManager.GetString("TriggerType", resourceCulture);
            }
        }
        
        public static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is the property name exactly as it is spelled here. Renaming one without the
        /// other makes this property return null.
        /// </summary>
        public static string VerionTooOld {
            get {
                return ResourceManager.GetString("VerionTooOld", resourceCulture);
            }
        }
        
        /// <summary>
        /// The properties run in case-insensitive alphabetical order of their keys, for example
        /// Loading before LoadListButton, so a new entry can be found by its key's place in that
        /// order.
        /// </summary>
        public static string WorkNumber {
            get {
                return ResourceManager.GetString("WorkNumber", resourceCulture);
            }
        }
    }
}

namespace TdDataPicker.Properties {
    
    
    /// <summary>
    /// SettingsSingleFileGenerator produces this class from the Settings.settings file. It declares
    /// no settings, so Default exposes only what ApplicationSettingsBase itself provides.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes of setting values go through
        /// one lock. The single instance is built when the class is first touched.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every caller shares this one instance, so a value changed in one place is seen
        /// everywhere.
        /// </summary>
        public static Settings Default {
            // Returns the one synchronized instance created by the static initializer. No other
            // member of this class assigns the field, so every call gets the same object.
            get {
                return defaultInstance;
            }
        }
    }
}

namespace TdDataPicker {
    
    
    /// <summary>
    /// 比較結果ステータス
    /// </summary>
    public enum CompareStatus {
        
        /// <summary>
        /// 判定OK
        /// </summary>
        Ok,
        
        /// <summary>
        /// 判定NGプラス
        /// </summary>
        NgPlus,
        
        /// <summary>
        /// 判定NGマイナス
        /// </summary>
        NgMinus,
    }

    /// <summary>
    /// 保存されたデータの種類
    /// </summary>
    public enum DataType {

        /// <summary>
        /// 測定値リスト
        /// </summary>
        ValueList,
    
        /// <summary>
        /// 測定値グラフ
        /// </summary>
        Graph,
    }

    /// <summary>
    /// WindowsForms部品の表示を行うウィンドウであることを表します。
    /// </summary>
    internal interface IWindowsFormsParts {

        /// <summary>
        /// WindowsFormsPartsを含む周辺パーツを表示、または非表示にするかどうかを取得、設定します。
        /// </summary>
        bool FormsPartsVisible {
            // Both accessors are required, so an implementing window must accept a new value as
            // well as report the current one. The interface is internal, so only types in this
            // assembly can implement it.
            get;
            set;
        }
    }

    /// <summary>
    /// 測定データの状態
    /// </summary>
    public enum ValueStatus {
        
        /// <summary>
        /// 良好
        /// </summary>
        Ok,
        
        /// <summary>
        /// 上下限値外
        /// </summary>
        Over,

        /// <summary>
        /// データメモリFULL
        /// </summary>
        Full,
    }
}
