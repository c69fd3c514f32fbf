/*
 * Holds a log of text in a window with the same copy, save and close actions as the display
 * window, and adds AppendText so callers can keep adding to the log after it is created. There is
 * no static helper here: the caller creates the window, shows it, and supplies the text. Copy and
 * save read the text box when they are clicked, so they capture everything added up to that
 * moment.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// TraceWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TraceWindow : Window
    {
        #region コンストラクタ

        /// <summary>
        /// TraceWindow.xaml クラスの新しいインスタンスを初期化します。
        /// </summary>
        public TraceWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region テキスト

        /// <summary>
        /// 取得または設定されているテキストを取得します。
        /// </summary>
        public string Text
        {
            get
            {
                return this.traceTextBox.Text;
            }
            set
            {
                this.traceTextBox.Text = value;
            }
        }

        /// <summary>
        /// テキストを追加します。
        /// </summary>
        public void AppendText(string text)
        {
            // Forwards to an AppendText overload on the box with an extra argument of true;
            // setting Text instead replaces the whole contents.
            this.traceTextBox.AppendText(text, true);
        }

        #endregion

        #region イベント処理

        private void copyButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(this.Text);
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            //ダイアログを作成する。
            var saveFileDialog = new SaveFileDialog();
            //初期ディレクトリを変更する。
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            //フィルタを変更する。
            saveFileDialog.Filter = "テキストファイル(*.txt)|*.txt|全てのファイル(*.*)|*.*";
            //タイトルを変更する。
            saveFileDialog.Title = "保存先のファイルを指定してください。";
            //initialFileNameプロパティを課する。
            saveFileDialog.FileName = "log.txt";

            //ダイアログをを表示して、「保存」をクリックされたかどうか判定する。
            if (System.Windows.Forms.DialogResult.OK != saveFileDialog.ShowDialog(new Win32WindowAdapter(this)))
            {
                // Cancelling the dialog, or any other result except OK, leaves the file system
                // untouched.
                return;
            }

            //「保存」がクリックされたら、選択されたファイルに対してfileをUTF-8で保存する。
            using (Stream stream = saveFileDialog.OpenFile())
            {
                // The writer must be disposed so that its buffered text is flushed to the chosen
                // file before the stream closes.
                using (StreamWriter streamWriter = new StreamWriter(stream))
                {
                    streamWriter.Write(this.Text);
                }
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
                // Because this runs in the tunnelling preview phase, setting Handled stops Escape
                // from reaching the text box after the close.
                e.Handled = true;
            }
        }
        #endregion

    }
}
