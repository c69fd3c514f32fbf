/*
 * A WPF user control that lists the GraphInfo rows of a TdMemo in a grid and draws the selected
 * rows as bottom/peak range series on a hosted Windows Forms graph. A checkbox switches between
 * two selection modes. In multi mode, row checkboxes drive selection and rows with mixed time
 * scales are rejected. In single mode, one selected row follows the highlighted row. The selection
 * handlers finish by calling UpdateGraph, which clears the graph and rebuilds every series from
 * Memo.GraphDatas. Memo must be set before Update or any selection handler runs, because
 * UpdateGraph dereferences it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PELBEVAN.IO;
using PELBEVAN.Wpf;

namespace TdDataPicker
{
    /// <summary>
    /// GraphView.xaml の相互作用ロジック
    /// </summary>
    public partial class GraphView : UserControl, IWindowsFormsParts
    {
        public GraphView()
        {
            InitializeComponent();
            // Lets the XAML bindings resolve against this control's own properties, such as Graph
            // and IsGraphSelectionMulti.
            this.DataContext = this;
        }

        public bool FormsPartsVisible
        {
            get { return rangeGraph.Visibility == Visibility.Visible; }
            set
            {
                // Hidden rather than Collapsed, so the graph keeps its layout space while
                // invisible.
                rangeGraph.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public TdMemo Memo { get; set; }

        /// <summary>
        /// Both pass-through properties yield null until Memo is assigned.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> IsGraphSelectionMulti { get { return Memo?.IsGraphSelectionMulti; } }
        public Reactive.Bindings.ReactiveCollection<GraphInfo> Graph { get { return Memo?.Graph; } }

        public void Update()
        {
            // グラフデータのIsSelectedを反映させる
            graphDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();

            UpdateGraph();
        }

        /// <summary>
        /// Returns the shared unit, or an empty string when there are no rows or the units differ.
        /// For example, units "V","V" give "V", while "V","A" give "" and an axis title of "[]".
        /// </summary>
        private static string GetValueUnit(IEnumerable<GraphInfo> infos)
        {
            if (infos.Count() < 1)
            {
                return string.Empty;
            }

            var units = infos.Select(x => x.Unit).Distinct();
            if (units.Count() != 1)
            {
                return string.Empty;
            }

            return units.First();
        }

        private void UpdateGraph()
        {
            try
            {
                // グラフをクリアする
                rangeGraph.Clear();

                // 表示するデータ
                var graphInfo = Memo.Graph.Where(x => x.IsSelected.Value).OrderBy(x => x.Number).ToArray();
                if (graphInfo.Length != 0)
                {
                    // The time axis is taken from the first selected row only; multi mode clears
                    // any selection that mixes time scales, so the rows share one scale.
                    rangeGraph.TimeAxisScale = graphInfo[0].TimeScale;
                    rangeGraph.ValueAxisTitle = string.Format("[{0}]", GetValueUnit(graphInfo));
                }

                foreach (var info in graphInfo)
                {
                    // Number is a 1-based index into GraphDatas, so Number 1 reads GraphDatas[0].
                    var graphData = Memo.GraphDatas[info.Number - 1];

                    // 描画
                    var peaks = new List<double>();
                    var bottoms = new List<double>();
                    foreach (var row in graphData.DataRows)
                    {
                        peaks.Add((double)row.Peak);
                        bottoms.Add((double)row.Bottom);
                    }

                    // Bottoms come before peaks, and the row Number identifies the series.
                    rangeGraph.CreateSeries(bottoms.ToArray(), peaks.ToArray(), info.Number);
                }

                // 複数行選択ボタンを有効にするか否か
                multiGraphSelectionCheckBox.IsEnabled = 0 < Graph.Count();
            }
            catch (Exception exc)
            {
                string message = exc.Message;
                if (exc.InnerException != null)
                {
                    // The inner exception's message is appended on a new line in parentheses.
                    message += string.Format("{0}({1})", Environment.NewLine, exc.InnerException.Message);
                }
                CustomMessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void graphDataGridCellCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var items = graphDataGrid.SelectedItems.Cast<GraphInfo>().ToArray();
            // In multi mode, a click on one highlighted row's checkbox can change several rows at
            // once.
            if (MultiSelectionMode)
            {
                if (2 <= items.Length)
                {
                    // 複数行が選択されているとき、選択行の在チェックボックスの設定状態を全ての選択行に反映する
                    bool selected = (sender as CheckBox).IsChecked.Value;
                    foreach (var item in items)
                    {
                        item.IsSelected.Value = selected;
                    }
                }

                // 測定時間幅が異なる状態が発生したらエラーにする
                if (2 <= Graph.Where(x => x.IsSelected.Value).Select(x => x.TimeScale).Distinct().Count())
                {
                    // Any mix of time scales clears every selection, not just the newest one,
                    // before the error is shown.
                    foreach (var item in Graph)
                    {
                        item.IsSelected.Value = false;
                    }
                    CustomMessageBox.Show(Properties.Resources.DifferentTimeAxis, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                // In single mode the highlighted row becomes the one kept when several are
                // selected, or the one selected when none is.
                SelectOnlyOne((GraphInfo)graphDataGrid.SelectedItem);            
            }

            // グラフを更新する
            UpdateGraph();
        }

        public bool MultiSelectionMode
        {
            get { return multiGraphSelectionCheckBox.IsChecked.Value; }
        }

        private void multiGraphSelectionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Switching to single mode swaps the checkbox column for the radio column and trims
            // the selection to one row before redrawing. Switching to multi mode only swaps the
            // columns back.
            if (!MultiSelectionMode)
            {
                // Hide checkbox.
                graphDataGrid.Columns[0].Visibility = Visibility.Hidden;
                // Show selection radio button.
                graphDataGrid.Columns[1].Visibility = Visibility.Visible;
                
                // Clear multi row selection.
                SelectOnlyOne(null);

                // グラフを再描画する
                UpdateGraph();
            }
            else
            {
                // Show checkbox.
                graphDataGrid.Columns[0].Visibility = Visibility.Visible;
                // Hide selection radio button.
                graphDataGrid.Columns[1].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// With two or more rows selected, keeps currentItem, or the first selected row if
        /// currentItem is null, and clears the others. With none selected, selects currentItem or
        /// else Graph[0], which requires Graph to be non-empty. Exactly one selected row is left
        /// unchanged.
        /// </summary>
        private void SelectOnlyOne(GraphInfo currentItem)
        {
            var selectedList = Graph.Where(x => x.IsSelected.Value);
            if (2 <= selectedList.Count())
            {
                currentItem = (currentItem == null) ? selectedList.First() : currentItem;
                foreach (var item in selectedList)
                {
                    item.IsSelected.Value = object.ReferenceEquals(item, currentItem);
                }
            }
            else if (selectedList.Count() == 0)
            {
                ((currentItem == null) ? Graph[0] : currentItem).IsSelected.Value = true;
            }
        }

        /// <summary>
        /// Multi mode ignores row highlighting because the checkboxes control selection there. In
        /// single mode only the highlighted row is selected, matched by Id and SubId since an Id
        /// may repeat.
        /// </summary>
        private void graphDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MultiSelectionMode)
			{
                return;
            }

            var selectedItem = graphDataGrid.SelectedItem as GraphInfo;
            if (selectedItem == null)
            {
                return;
            }
            var selectedId = selectedItem.Id;
            foreach (var item in Graph)
            {
                item.IsSelected.Value = item.Id == selectedId && item.SubId == selectedItem.SubId;
            }

            // グラフを再描画する
            UpdateGraph();
        }

        /// <summary>
        /// Hides the graph for the duration of a splitter drag; the mouse-up handler shows it
        /// again.
        /// </summary>
        private void verticalGridSplitter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WindowsFormsを非表示
            FormsPartsVisible = false;
        }

        private void verticalGridSplitter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // WindowsFormsを表示
            FormsPartsVisible = true;
        }
    }
}
