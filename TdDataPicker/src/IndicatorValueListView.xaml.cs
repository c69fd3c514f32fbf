/*
 * Shows the measured values held by a TdMemo in one data grid, summary statistics in a second
 * grid, and a point graph, and keeps the three in step. Filter combo boxes and row check boxes
 * push changes into the memo. The memo then recomputes its statistics, and the graph and both
 * grids are refreshed by re-reading their ItemsSource bindings. Selection works both ways:
 * selecting grid rows highlights graph points through pointGraphValueIdList, clicking a point
 * selects its row, and picking the minimum or maximum statistic selects the matching rows. Memo
 * must be set before Update, a filter change or a check-box click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Microsoft.Win32;

using PELBEVAN.Wpf;

namespace TdDataPicker
{
    /// <summary>
    /// IndicatorValueListView.xaml の相互作用ロジック
    /// </summary>
    public partial class IndicatorValueListView : UserControl, IWindowsFormsParts
    {
        /// <summary>
        /// ポイントグラフのインデックスをキーにIndicatorValueInfo.Idを取得するための値
        /// </summary>
        private List<int> pointGraphValueIdList;

        public IndicatorValueListView()
        {
            this.InitializeComponent();
            // XAML bindings resolve against this control's own properties, such as Indicator and
            // IndicatorsStatics.
            this.DataContext = this;
            this.pointGraph.PointClick += this.pointGraph_PointClick;
        }

        /// <summary>
        /// Windows Forms コントロールの一部の表示状態を取得／設定します。
        /// </summary>
        public bool FormsPartsVisible
        {
            get { return this.pointGraph.Visibility == Visibility.Visible; }
            // Hidden, unlike Collapsed, keeps the graph's layout slot, so the surrounding grid
            // does not reflow while it is hidden.
            set { this.pointGraph.Visibility = (value) ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// メモへのアクセス
        /// </summary>
        public TdMemo Memo { get; set; }

        /// <summary>
        /// データの状態をUIへ反映する
        /// </summary>
        public void Update()
        {
            // The class raises no change notifications, so each ItemsSource binding must be told
            // to re-read its source; IndicatorsStatics builds a new dictionary on every read.
            this.indicatorDataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            this.indicatorStaticsDataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            this.sensorFilterSelectComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            this.settingFilterSelectComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();

            // Resets both filters to their first entry; if this changes the selection, the
            // SelectionChanged handlers write the choice back and apply the filters.
            this.sensorFilterSelectComboBox.SelectedIndex = 0;
            this.settingFilterSelectComboBox.SelectedIndex = 0;

            this.UpdatePointGraph();
        }

        /// <summary>
        /// Returns the unit shared by all values, or empty when units differ or there are none;
        /// e.g. "mm","mm" gives "mm", while "mm","um" gives empty.
        /// </summary>
        private static string GetValueUnit(IEnumerable<IndicatorValueInfo> infos)
        {
            if (infos.Count() < 1)
                return string.Empty;

            var units = infos.Select(x => x.Unit).Distinct();

            return (units.Count() == 1) ?
                units.First() :
                string.Empty;
        }

        /// <summary>
        /// 指示計統計情報を取得します。
        /// </summary>
        public IReadOnlyDictionary<string, string> IndicatorsStatics
        {
            get
            {
                // A null result leaves the statistics grid empty until a memo with statistics is
                // present.
                if (this.Memo == null)
                    return null;

                var st = this.Memo.IndicatorStatistics;
                if (st == null)
                    return null;

                // The keys are the localized labels, and indicatorStaticsDataGrid_SelectionChanged
                // matches rows by them. Counts use N0 (12345 becomes "12,345") and measured values
                // use F3 (1.23456 becomes "1.235").
                return new Dictionary<string, string>
                {
                    { Properties.Resources.Statistics_TotalDataCount, $"{st.TotalCount:N0}" },
                    { Properties.Resources.Statistics_SelectedDataCount, $"{st.SelectedCount:N0}" },
                    { Properties.Resources.Statistics_OkCount, $"{st.OkCount:N0}" },
                    { Properties.Resources.Statistics_TotalNgCount, $"{st.TotalNgCount:N0}" },
                    { Properties.Resources.Statistics_NgPlusCount, $"{st.NgPlusCount:N0}" },
                    { Properties.Resources.Statistics_NgMinusCount, $"{st.NgMinusCount:N0}" },
                    { Properties.Resources.Statistics_AverageValue, $"{st.Average:F3}" },
                    { Properties.Resources.Statistics_MaximumValue, $"{st.MaxValue:F3}" },
                    { Properties.Resources.Statistics_MinimumValue, $"{st.MinValue:F3}" },
                    { Properties.Resources.Statistics_StandardDeviation, $"{st.StandardDeviation:F3}" },
                    { Properties.Resources.Statistics_CoefOfVariation, $"{st.Cv:F3}" },
                    { Properties.Resources.Statistics_Cpu, $"{st.Cpu:F3}" },
                    { Properties.Resources.Statistics_Cpl, $"{st.Cpl:F3}" },
                    { Properties.Resources.Statistics_Cpk, $"{st.Cpk:F3}" },
                };
            }
        }

        /// <summary>
        /// 指示計ごとの測定値一覧
        /// </summary>
        public IndicatorValueInfo[] Indicator
        {
            // Null while no memo is set.
            get { return this.Memo?.Indicator; }
        }

        private void sensorFilterSelectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            // Writes the selected filter into its bound source before ApplyFilters, so the
            // statistics are recomputed with the new choice.
            var exp = cb.GetBindingExpression(Selector.SelectedItemProperty);
            exp.UpdateSource();

            this.ApplyFilters();
        }

        private void ApplyFilters()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;

            try
            {
                // Statistics are recomputed first so the graph and the statistics grid read the
                // new values.
                this.Memo.UpdateStatistics();

                this.UpdatePointGraph();

                this.indicatorDataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                this.indicatorStaticsDataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            }
            catch (System.Exception ex)
            {
                // An AggregateException is flattened so that nested inner exceptions appear in one
                // message.
                var e = (ex is System.AggregateException) ? (ex as System.AggregateException).Flatten() : ex;

                CustomMessageBox.Show
                (
                    e.ToString(),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );

                return;
            }
            finally
            {
                // Runs on success and on error; null restores the default cursor.
                this.Cursor = null;
            }
        }

        private void settingFilterSelectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            var exp = cb.GetBindingExpression(Selector.SelectedItemProperty);
            // Same flow as the sensor filter: push the choice to the source, then reapply.
            exp.UpdateSource();

            this.ApplyFilters();
        }

        private void indicatorDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort, so only the custom
            // comparer below orders the rows.
            e.Handled = true;

            var dg = (DataGrid)sender;
            var items = (System.Windows.Data.ListCollectionView)
                System.Windows.Data.CollectionViewSource.GetDefaultView(dg.ItemsSource);

            var sortMemberPath = e.Column.SortMemberPath;

            // Toggles the direction: an unsorted column or a descending one becomes ascending, and
            // an ascending one becomes descending.
            e.Column.SortDirection = (e.Column.SortDirection == ListSortDirection.Ascending) ?
                ListSortDirection.Descending : ListSortDirection.Ascending;

            // The comparer receives the column's SortMemberPath, so the column's sort path must be
            // one the sorter understands.
            items.CustomSort = new IndicatorValueInfoSorter(e.Column.SortDirection.Value, sortMemberPath);
        }

        /// <summary>
        /// 参照されているポイントグラフを変更します
        /// </summary>
        private void indicatorDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var indicators = (DataGrid)sender;
                if (0 < indicators.SelectedItems.Count)
                {
                    // Each selected row's Id is looked up in pointGraphValueIdList to get its
                    // graph point index; an Id not in the list yields -1.
                    this.pointGraph.SelectedIndexes = indicators.SelectedItems
                        .Cast<IndicatorValueInfo>()
                        .Select(x => this.pointGraphValueIdList.IndexOf(x.Id));
                }
                else
                {
                    // -1 clears the graph's highlighted point.
                    this.pointGraph.SelectedIndex = -1;
                }
            }
            catch (System.Exception ex)
            {
                string message = ex.Message;
                // Appends the inner exception's message in parentheses on a new line.
                if (ex.InnerException != null)
                    message += $"{Environment.NewLine}({ex.InnerException.Message})";

                CustomMessageBox.Show
                (
                    message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );
            }
        }

        private void indicatorDataGridCellCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var vals = this.indicatorDataGrid.SelectedItems.Cast<IndicatorValueInfo>().ToArray();

            // Only when two or more rows are selected is the clicked box's state copied to every
            // selected row.
            if (2 <= vals.Length)
            {
                var value = (sender as CheckBox).IsChecked.Value;
                foreach (var val in vals)
                    val.IsSelected.Value = value;
            }

            // Refreshes in the same order as ApplyFilters: grid, statistics, graph, then the
            // statistics grid.
            this.indicatorDataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();

            this.Memo.UpdateStatistics();

            this.UpdatePointGraph();

            this.indicatorStaticsDataGrid.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        private void pointGraph_PointClick(int pointIndex)
        {
            // The point index is a position in pointGraphValueIdList, which maps it back to an
            // IndicatorValueInfo Id.
            var id = this.pointGraphValueIdList[pointIndex];

            this.indicatorDataGrid.SelectedItem = this.Indicator.First(x => x.Id == id);

            // Layout is brought up to date before ScrollIntoView, so the scroll targets the newly
            // selected row.
            this.indicatorDataGrid.UpdateLayout();
            this.indicatorDataGrid.ScrollIntoView(this.indicatorDataGrid.SelectedItem);
        }

        private void indicatorStaticsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dg = (DataGrid)sender;
            // Null occurs when the selection is cleared, for example when the statistics grid's
            // items are re-read.
            if (dg.SelectedItem == null)
                return;

            // The rows are the KeyValuePair entries of IndicatorsStatics.
            var pair = (KeyValuePair<string, string>)dg.SelectedItem;

            IEnumerable<IndicatorValueInfo> allVals = null;
            // Only the minimum and maximum rows act; every other statistic returns without
            // changing the value grid.
            if (pair.Key == Properties.Resources.Statistics_MinimumValue)
            {
                allVals = this.Indicator.Where(x => x.IsMinimum.Value);
            }
            else if (pair.Key == Properties.Resources.Statistics_MaximumValue)
            {
                allVals = this.Indicator.Where(x => x.IsMaximum.Value);
            }
            else
            {
                return;
            }

            // Replaces the selection with every row flagged as minimum or maximum; ties select
            // several rows.
            this.indicatorDataGrid.SelectedItems.Clear();
            foreach (var val in allVals)
                this.indicatorDataGrid.SelectedItems.Add(val);

            this.indicatorDataGrid.UpdateLayout();
            // SelectedItem is the first selected row, so the view scrolls to that one.
            this.indicatorDataGrid.ScrollIntoView(this.indicatorDataGrid.SelectedItem);
        }

        /// <summary>
        /// The graph is hidden while a splitter is pressed and shown again on release; the vertical
        /// splitter below does the same.
        /// </summary>
        private void horizontalGridSplittter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            => this.FormsPartsVisible = false;

        private void horizontalGridSplittter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            => this.FormsPartsVisible = true;

        private void verticalGridSplitter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            => this.FormsPartsVisible = false;

        private void verticalGridSplitter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            => this.FormsPartsVisible = true;
    }
}
