/*
 * Code-behind for a WPF dialog window defined in XAML.
 */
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
            // Loads the XAML-declared controls; named elements stay null before this call.
            InitializeComponent();
        }

        private void folderSelectButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
