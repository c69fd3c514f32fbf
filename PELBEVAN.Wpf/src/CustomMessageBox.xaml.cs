using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// CustomMessageBox.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        #region コンストラクタ

        /// <summary>
        /// CustomMessageBox クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="owner">オーナー (nullまたは未表示のウインドウなら画面の中央に表示します)</param>
        public CustomMessageBox(Window owner)
        {
            InitializeComponent();

            // 表示されていないウインドウはオーナーにできない
            if (owner != null && PresentationSource.FromVisual(owner) != null)
            {
                this.Owner = owner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// メッセージ
        /// </summary>
        public string Message { get => this.messageTextBlock.Text; set => this.messageTextBlock.Text = value; }

        /// <summary>
        /// メッセージ (書式付き)
        /// </summary>
        public InlineCollection MessageInlines => this.messageTextBlock.Inlines;

        /// <summary>
        /// キャプション
        /// </summary>
        public string Caption { get => this.Title; set => this.Title = value; }

        /// <summary>
        /// 表示するボタン
        /// </summary>
        public MessageBoxButton Button { get; set; } = MessageBoxButton.OK;

        /// <summary>
        /// 表示するアイコン
        /// </summary>
        public MessageBoxImage Image { get; set; } = MessageBoxImage.None;

        /// <summary>
        /// Imageの代わりに表示するアイコン
        /// </summary>
        public ImageSource CustomIcon { get; set; }

        /// <summary>
        /// 既定のボタンの結果 (Noneなら最初のボタン)
        /// </summary>
        private MessageBoxResult defaultResult = MessageBoxResult.None;

        /// <summary>
        /// 押されたボタンの結果
        /// </summary>
        private MessageBoxResult result;

        #endregion

        #region ボックスの表示

        /// <summary>
        /// メッセージボックスを表示し、閉じられるまで待ちます。
        /// </summary>
        /// <returns>押されたボタン。ボタンを押さずに閉じたときはCancel (OKだけならOK、YesNoならNone)</returns>
        public new MessageBoxResult ShowDialog()
        {
            var hasOk = this.Button == MessageBoxButton.OK || this.Button == MessageBoxButton.OKCancel;
            var hasYesNo = this.Button == MessageBoxButton.YesNo || this.Button == MessageBoxButton.YesNoCancel;
            var hasCancel = this.Button == MessageBoxButton.OKCancel || this.Button == MessageBoxButton.YesNoCancel;
            this.okButton.Visibility = hasOk ? Visibility.Visible : Visibility.Collapsed;
            this.yesButton.Visibility = hasYesNo ? Visibility.Visible : Visibility.Collapsed;
            this.noButton.Visibility = hasYesNo ? Visibility.Visible : Visibility.Collapsed;
            this.cancelButton.Visibility = hasCancel ? Visibility.Visible : Visibility.Collapsed;

            var defaultButton = new[] { this.okButton, this.yesButton, this.noButton, this.cancelButton }
                .Where(x => x.Visibility == Visibility.Visible)
                .OrderBy(x => ToResult(x) == this.defaultResult ? 0 : 1)
                .First();
            defaultButton.IsDefault = true;
            FocusManager.SetFocusedElement(this, defaultButton);

            this.iconImage.Source = this.CustomIcon ?? GetSystemIcon(this.Image);
            this.iconImage.Visibility = this.iconImage.Source == null ? Visibility.Collapsed : Visibility.Visible;

            this.result = hasCancel ? MessageBoxResult.Cancel : hasOk ? MessageBoxResult.OK : MessageBoxResult.None;
            base.ShowDialog();
            return this.result;
        }

        /// <summary>
        /// メッセージボックスを表示します。
        /// </summary>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(message, caption, button, image, MessageBoxResult.None);
        }

        /// <summary>
        /// 既定のボタンを指定してメッセージボックスを表示します。
        /// </summary>
        /// <returns>押されたボタン</returns>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            // アクティブなウインドウ (無ければメインウインドウ) をオーナーにする
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current?.MainWindow;
            var messageBox = new CustomMessageBox(owner)
            {
                Message = message,
                Caption = caption,
                Button = button,
                Image = image,
            };
            messageBox.defaultResult = defaultResult;
            return messageBox.ShowDialog();
        }

        private MessageBoxResult ToResult(System.Windows.Controls.Button button)
        {
            return button == this.okButton ? MessageBoxResult.OK
                : button == this.yesButton ? MessageBoxResult.Yes
                : button == this.noButton ? MessageBoxResult.No
                : MessageBoxResult.Cancel;
        }

        private static ImageSource GetSystemIcon(MessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case MessageBoxImage.Hand:
                    icon = SystemIcons.Hand;
                    break;
                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case MessageBoxImage.Exclamation:
                    icon = SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.Asterisk:
                    icon = SystemIcons.Asterisk;
                    break;
                default:
                    return null;
            }
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        #endregion

        #region イベント処理

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.result = ToResult((System.Windows.Controls.Button)sender);
            this.Close();
        }

        #endregion
    }
}
