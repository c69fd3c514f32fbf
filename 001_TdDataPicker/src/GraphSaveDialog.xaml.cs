using System.Windows;

namespace TdDataPicker
{
    /// <summary>
    /// GraphSaveDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class GraphSaveDialog : Window
    {
        public GraphSaveDialog()
        {
            // Loads the markup and hooks up folderSelectButton_Click; named buttons are null until
            // this runs.
            InitializeComponent();
        }

        private void folderSelectButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
