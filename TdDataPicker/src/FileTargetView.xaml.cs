/*
 * Shows the save targets of a TdMemo in a data grid and lets the user choose a folder and save the
 * checked targets, check rows in bulk, and, in offline mode, load list and graph CSV files into
 * the memo or clear it. The control is its own DataContext, so the grid binds to SaveTarget, which
 * reads the memo's collection on each call. Memo must be assigned before any button is used or
 * OfflineMode is set, because those paths dereference it without a null check. Saving runs
 * InquerySaveFolder first, then hands ConfirmOverWrite to Memo.SaveFiles as its per-file callback.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using PELBEVAN.Windows.Shell;
using PELBEVAN.Wpf;

namespace TdDataPicker
{
    /// <summary>
    /// FileTargetView.xaml の相互作用ロジック
    /// </summary>
    public partial class FileTargetView : UserControl
    {

        public FileTargetView()
        {
            this.InitializeComponent();

            // Binding paths in the XAML resolve against this control's own properties, such as
            // SaveTarget.
            this.DataContext = this;

        }


        /// <summary>
        /// Plain auto-property with no change notification, so assigning a new memo does not reach
        /// the grid until Update is called.
        /// </summary>
        public TdMemo Memo { get; set; }

        public Reactive.Bindings.ReactiveCollection<TargetInfo> SaveTarget
        {
            get
            {
                // Yields null while Memo is unset, which leaves the grid without rows.
                return this.Memo?.TargetFileInfo;
            }
        }


        public void Update()
        {
            // Makes the ItemsSource binding read SaveTarget again, so the grid sees a memo or
            // collection instance that changed after the binding last read it.
            this.saveTargetDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();
        }

        bool InquerySaveFolder()
        {

            var message = TdDataPicker.Properties.Resources.SaveFolderSelect;

            var handle = new WindowInteropHelper(Window.GetWindow(this)).Handle;

            // The owner handle makes the folder dialog belong to the window that hosts this
            // control.
            var folderDialog = new FolderSelectDialog(handle);

            var result = folderDialog.ShowDialog(message);

            // Only a result equal to false aborts; any other result goes on to store the selected
            // path.
            if (result == false)
            {
                return false;
            }


            // The chosen folder is handed over through the memo, since SaveFiles receives no path
            // from this control.
            this.Memo.FolderPath = folderDialog.SelectedPath;

            return true;
        }

        bool ConfirmOverWrite(string filePath)
        {
            var rootWindow = PresentationSource.FromVisual(this).RootVisual as Window;

            var message = string.Format(TdDataPicker.Properties.Resources.OverWriteConfirm, filePath);
            var caption = TdDataPicker.Properties.Resources.FileTab;
            // Yes is the default button, so pressing Enter means overwrite.
            var result = CustomMessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (result == MessageBoxResult.Cancel)
            {
                // Cancel aborts the whole save rather than one file; if this exception propagates
                // out of SaveFiles, the catch in saveButton_Click shows its message and skips the
                // completion box.
                throw new OperationCanceledException();
            }

            // Yes gives true and No gives false, leaving it to the caller what to do with that one
            // file.
            return result == MessageBoxResult.Yes;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the folder dialog without a choice ends the save with no message at all.
                if (this.InquerySaveFolder() == false)
                {
                    return;
                }

                this.Memo.SaveFiles(this.ConfirmOverWrite);

            }
            catch (Exception ex)
            {
                // Every failure, a cancelled overwrite included, ends up here; the return keeps
                // the completion message from appearing.
                CustomMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            CustomMessageBox.Show(TdDataPicker.Properties.Resources.CompletionMessage, "", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // チェックボタンが押されたら、チェックボタンセルを編集可能に
        private void saveTargetDataGridCellCheckBox_Click(object sender, RoutedEventArgs e)
        {

            // Bulk change applies only when two or more rows are selected; with one row the
            // clicked box alone changes through its own binding. Every selected item must be a
            // TargetInfo, or Cast throws.
            var selectedItems = this.saveTargetDataGrid.SelectedItems.Cast<TargetInfo>().ToArray();
            if (2 <= selectedItems.Length)
            {
                // The box must be two-state, because reading Value of a null IsChecked throws.
                var isChecked = (sender as CheckBox).IsChecked.Value;

                foreach (var x in selectedItems)
                {
                    x.IsSelected.Value = isChecked;
                }
            }
        }

        private void fileSaveAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as CheckBox;

            // Anything other than true, including the indeterminate null, counts as unchecked:
            // every row is cleared and the box is set firmly to false.
            if (chkBox.IsChecked != true)
            {
                foreach (var x in this.SaveTarget)
                {
                    x.IsSelected.Value = false;
                }

                chkBox.IsChecked = false;
            }
            else
            {
                foreach (var x in this.SaveTarget)
                {
                    x.IsSelected.Value = true;
                }

                chkBox.IsChecked = true;
            }

        }

        private void loadListButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one list file can be picked, unlike the graph loader below.
            var dlg = new OpenFileDialog()
            {
                Filter = "CSV File (*.csv)|*.csv|All File (*.*)|*.*",
                Title = TdDataPicker.Properties.Resources.LoadListDialog,
                Multiselect = false,
                CheckFileExists = true,
                RestoreDirectory = true,
            };

            var result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            // ロードを実行します
            try
            {
                
                this.Memo.LoadIndicatorFile(dlg.FileName);
                // Refresh the grid only after a successful load; on failure the error box is shown
                // and the grid is left as it was.
                this.Update();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void loadGraphButton_Click(object sender, RoutedEventArgs e)
        {

            // Several graph files may be picked at once and are loaded one after another.
            var dlg = new OpenFileDialog()
            {
                Filter = "CSV File (*.csv)|*.csv|All File (*.*)|*.*",
                Title = TdDataPicker.Properties.Resources.LoadGraphDialog,
                Multiselect = true,
                CheckFileExists = true,
                RestoreDirectory = true,
            };

            var result = dlg.ShowDialog();

            if (result != true)
            {
                return;
            }

            // ロードを実行します
            try
            {
                // Files load in the dialog's order; the first failure stops the loop, so earlier
                // files stay loaded while later ones are skipped.
                foreach (var file in dlg.FileNames)
                {
                    this.Memo.LoadGraphFile(file);
                }

                // Not reached after a failure, so the grid is then not refreshed for the files
                // that did load.
                this.Update();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Write-only; every assignment clears the memo and refreshes the grid, even if the value
        /// is the same as before.
        /// </summary>
        public bool OfflineMode
        {
            set
            {
                this.Memo.Clear();
                this.Update();

                if (value == true)
                {
                    this.clearButton.Visibility = Visibility.Visible;
                    this.loadGraphButton.Visibility = Visibility.Visible;
                    this.loadListButton.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the buttons' space in the layout, so the rest of the view does
                    // not move when the mode changes.
                    this.clearButton.Visibility = Visibility.Hidden;
                    this.loadGraphButton.Visibility = Visibility.Hidden;
                    this.loadListButton.Visibility = Visibility.Hidden;
                }

            }
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            this.Memo.Clear();
        }
    }
}
