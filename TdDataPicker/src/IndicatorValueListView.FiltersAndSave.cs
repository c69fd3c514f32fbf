/*
 * Partial of a WPF user control that exposes its filter choices and data to bindings by reading
 * and writing state on Memo, and handles saving and graph refresh. The list properties and target
 * filters each rebuild their objects from Memo on every read, so bindings never hold Memo's own
 * instances. The save button writes the selected indicator values to a user-chosen file through
 * Memo. UpdatePointGraph pushes the selected indicators and Memo's statistics into pointGraph.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PELBEVAN.Wpf;

namespace TdDataPicker
{
    /// <summary>
    /// IndicatorValueListView
    /// </summary>
    public partial class IndicatorValueListView : UserControl, IWindowsFormsParts
    {
        #region Properties

        /// <summary>
        /// SENSOR_NO配列
        /// </summary>
        public ObservableCollection<FilterItem> SensorNumbers
        {
            get
            {
                var items = Memo?.SensorNumbers;
                // A null Memo or a null list both yield null, so bound controls show nothing
                // instead of throwing.
                if (items == null)
                {
                    return null;
                }

                // The constructor copies the items, so adding to or removing from the returned
                // collection does not change Memo's list.
                return new ObservableCollection<FilterItem>(items);
            }
        }

        /// <summary>
        /// SETTING_NO配列
        /// </summary>
        public ObservableCollection<FilterItem> SettingNumbers
        {
            get
            {
                var items = Memo?.SettingNumbers;
                if (items == null)
                {
                    return null;
                }

                return new ObservableCollection<FilterItem>(items);
            }
        }

        #region Properties (Filter)

        /// <summary>
        /// センサ番号
        /// </summary>
        public FilterItem TargetSensor
        {
            get
            {
                if (Memo == null)
                {
                    return null;
                }

                // Only the number is stored, so each read builds a new FilterItem from it:
                // selecting an item whose Number is 3 stores 3, and the next get returns new
                // FilterItem(3).
                return new FilterItem(Memo.TargetSensor);
            }
            // A null selection is stored as 0; the setter expects Memo to be set.
            set { Memo.TargetSensor = value?.Number ?? 0; }
        }

        /// <summary>
        /// 設定No
        /// </summary>
        public FilterItem TargetSetting
        {
            get
            {
                if (Memo == null)
                {
                    return null;
                }

                return new FilterItem(Memo.TargetSetting);
            }
            set { Memo.TargetSetting = value?.Number ?? 0; }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// 選抜指標を保持ボタンを押下
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void selectSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // 選抜指標が一件もない場合は少し警告を表示して終了

            if (!Memo.Indicator.Any(x => x.IsSelected.Value))
            {
                // Nothing is saved and no dialog opens when no indicator is selected.
                CustomMessageBox.Show(Properties.Resources.NoSaveTarget, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // ファイルの保存を受け付ける

            var dlg = new Microsoft.Win32.SaveFileDialog()
            {
                Title = Properties.Resources.SaveSelectedIndicatorValue,
                FileName = Memo.SelectedIndicatorValuesFileName,
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                OverwritePrompt = true
            };

            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            var fn = dlg.FileName;

            Cursor = Cursors.Wait;
            try
            {
                // ファイル保存
                Memo.SaveSelectedIndicatorValues(fn);

                CustomMessageBox.Show(Properties.Resources.CompletionMessage, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                // Any exception from the save is shown as its message and not rethrown, so the
                // control stays usable.
                CustomMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs on success and failure alike, so the wait cursor set before the try is
                // always cleared.
                Cursor = null;
            }
        }

        #endregion

        #region 表示データ更新

        /// <summary>
        /// 指標データの表示を指定する
        /// </summary>
        private void UpdatePointGraph()
        {
            // With no indicator data the graph is emptied rather than left showing old points.
            if (Memo.Indicator == null)
            {
                pointGraph.Clear();
                return;
            }

            // グラフを更新
            var selectedOnly = Memo.Indicator.Where(x => x.IsSelected.Value);
            // The ids and values come from the same filtered query in the same order, so index i
            // matches across both: selected items (id 5, 1.2) and (id 9, 3.4) give ids [5, 9] and
            // values [1.2, 3.4].
            pointGraphValueIdList = selectedOnly.Select(x => x.Id).ToList();
            pointGraph.Values = selectedOnly.Select(x => (double)x.Value).ToArray();

            // The limits and statistics come from Memo.IndicatorStatistics, not from the selected
            // subset built here.
            pointGraph.UpperLimit = Memo.IndicatorStatistics.UpperLimit;
            pointGraph.LowerLimit = Memo.IndicatorStatistics.LowerLimit;
            pointGraph.Average = Memo.IndicatorStatistics.Average;
            pointGraph.StandardDeviation = Memo.IndicatorStatistics.StandardDeviation;
            // The unit is wrapped in brackets, so a unit of mm gives the title [mm].
            pointGraph.ValueAxisTitle = "[" + GetValueUnit(selectedOnly) + "]";
        }

        #endregion
    }
}
