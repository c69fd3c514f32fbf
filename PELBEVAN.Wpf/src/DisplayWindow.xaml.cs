/*
 * Shows a piece of text in a modal window where the user can copy it to the clipboard, save it to
 * a file, or close the window with a button or the Escape key. Text reads and writes the text box
 * directly, so the copy and save handlers use whatever the box holds when they are clicked. The
 * static ShowDialog is the entry point: it creates the window, fills in the text, and blocks until
 * the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// DisplayWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DisplayWindow : Window
    {
        #region コンストラクタ

        /// <summary>
        /// DisplayWindow.xaml クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DisplayWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region 表示テキスト

        /// <summary>
        /// 取得または設定されているテキストを取得します。
        /// </summary>
        public string Text
        {
            get
            {
                return this.textViewBox.Text;
            }
            set
            {
                this.textViewBox.Text = value;
            }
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
            saveFileDialog.Filter = "TXTファイル(*.txt)|*.txt|全てのファイル(*.*)|*.*";
            //タイトルを変更する。
            saveFileDialog.Title = "保存先のファイルを指定してください。";
            //initialFileNameプロパティを課する。
            saveFileDialog.FileName = "default.txt";

            //ダイアログをを表示して、「保存」をクリックされたかどうか判定する。
            if (System.Windows.Forms.DialogResult.OK != saveFileDialog.ShowDialog(new Win32WindowAdapter(this)))
            {
                // Any result other than OK, such as cancelling the dialog, returns before a file
                // is opened or written.
                return;
            }

            //「保存」がクリックされたら、選択されたファイルに対してfileをUTF-8で保存する。
            using (Stream stream = saveFileDialog.OpenFile())
            {
                // Disposing the writer flushes its buffer before the stream closes; without this
                // the file could be left short or empty.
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
                // PreviewKeyDown tunnels from the window downward, so marking the key handled here
                // keeps Escape from reaching the focused control after the close.
                e.Handled = true;
            }
        }

        #endregion

        #region ボックスの表示

        /// <summary>
        /// 閲覧ボックスを表示します。
        /// </summary>
        public static void ShowDialog(string text)
        {
            var window = new DisplayWindow()
            {
                Text = text
            };
            // Blocks the caller until the window closes; no owner is set, so the window is not
            // tied to another window.
            window.ShowDialog();
        }

        #endregion
    }
}
