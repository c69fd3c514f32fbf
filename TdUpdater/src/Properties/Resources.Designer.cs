namespace TdUpdater.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder という
    // ツールを使用して Microsoft.VisualStudio.Strongly Typed Resource Builder
    // バージョン 4.0.0.0 のリソース クラスです。
    // 「ResGen」または Visual Studio のようなツールを使用せずにリソース処理に変更を加えるには、
    // StronglyTypedResourceBuilder を再実行するか、ResX ファイルを
    // VB または C# プロジェクトに直接変更します。
    // この場合は、次のコマンドライン引数でクラス ファイルを生成できます。
    // ResGen /str:cs /publicClass Resources.resx。オプションの /d: switch.
    // VB プロジェクトの場合は、上記のような切り替えを /n:TdUpdater を使用します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TdUpdater.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   バージョン情報 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string AboutVersion {
            get {
                return ResourceManager.GetString("AboutVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   デバイス のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Device {
            get {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイル のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string File {
            get {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ガイダンス のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Guidance {
            get {
                return ResourceManager.GetString("Guidance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   選択ファイルが不正です のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_InvalidFile {
            get {
                return ResourceManager.GetString("Message_InvalidFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   複数の対象デバイスが接続されています。
        ///1台づつ更新してください。 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_ManyDevices {
            get {
                return ResourceManager.GetString("Message_ManyDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   接続されている対象デバイスがありません。デバイスを接続してください。 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_NoDevice {
            get {
                return ResourceManager.GetString("Message_NoDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アップデートファイルがありません。{0}より新しいファームウェアの TDファイルを、ファイルボタンを押して指定してください のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_NoFile {
            get {
                return ResourceManager.GetString("Message_NoFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   接続されているデバイスは対応していません。 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_NotSupportedDevice {
            get {
                return ResourceManager.GetString("Message_NotSupportedDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   最終アップデートを実行中 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_OldUpdateProgress {
            get {
                return ResourceManager.GetString("Message_OldUpdateProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アップデートできません: この古いアプリケーションで対応していないより新しいファームウェアTCFファイルです。 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_TooNewFile {
            get {
                return ResourceManager.GetString("Message_TooNewFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   アップデート完了しました: このウインドウを閉じてください のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_UpdateComple {
            get {
                return ResourceManager.GetString("Message_UpdateComple", resourceCulture);
            }
        }

        /// <summary>
        ///   アップデート失敗時のメッセージ のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_UpdateFailure {
            get {
                return ResourceManager.GetString("Message_UpdateFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   OSフラッシュ書き込み中（キャンセルしないでください） のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_UpdateProgress {
            get {
                return ResourceManager.GetString("Message_UpdateProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   準備OK：ファームウェアアップデートページを開いてください のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Message_UpdateReady {
            get {
                return ResourceManager.GetString("Message_UpdateReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   進捗 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Progress {
            get {
                return ResourceManager.GetString("Progress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   開始 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ステップ のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Step {
            get {
                return ResourceManager.GetString("Step", resourceCulture);
            }
        }
        
        /// <summary>
        ///   合計 のようにローカライズされた文字列を検索します。
        /// </summary>
        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
    }
}
