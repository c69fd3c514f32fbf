using System.Windows;
using System.Windows.Controls;

namespace TdDataPicker
{
    /// <summary>
    /// GraphSaveDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class GraphSaveDialog : Window
    {
        /// <summary>
        /// The folder button handler does nothing yet, so the dialog only offers OK and Cancel.
        /// </summary>
        public GraphSaveDialog()
        {
            InitializeComponent();
        }

        private void folderSelectButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
