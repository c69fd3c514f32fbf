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
        // グラフ描画データのID値のリスト
        private List<int> pointGraphValueIdList = null;

        #region 初期化

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IndicatorValueListView()
        {
            InitializeComponent();

            // Every binding in the XAML resolves against this control's own properties. None of
            // them raises change notifications, so each refresh is pushed by hand with
            // UpdateTarget.
            DataContext = this;
        }

        #endregion

        #region UI Properties

        /// <summary>
        /// グラフの表示状態
        /// </summary>
        public bool FormsPartsVisible
        {
            get { return pointGraph.Visibility == Visibility.Visible; }
            // Hidden, not Collapsed, keeps the graph's row space reserved while it is invisible,
            // so the layout does not jump during a splitter drag.
            set { pointGraph.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        #endregion

        #region Properties (Public I/F)

        /// <summary>
        /// メモ
        /// </summary>
        public TdMemo Memo { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// 指標統計
        /// </summary>
        public IReadOnlyDictionary<string, string> IndicatorsStatics
        {
            get
            {
                if (Memo == null)
                {
                    return null;
                }

                var iss = Memo.IndicatorStatistics;
                if (iss == null)
                {
                    return null;
                }

                // A new dictionary is built on every read. Its insertion order is the row order of
                // the statistics grid. Its keys are the resource strings that
                // indicatorStaticsDataGrid_SelectionChanged compares against to find the min and
                // max rows.
                return new Dictionary<string, string>()
                {
                    { Properties.Resources.Statistics_TotalDataCount, string.Format("{0:N0}", iss.TotalCount) },
                    { Properties.Resources.Statistics_SelectedDataCount, string.Format("{0:N0}", iss.SelectedCount) },
                    { Properties.Resources.Statistics_OkCount, string.Format("{0:N0}", iss.OkCount) },
                    { Properties.Resources.Statistics_TotalNgCount, string.Format("{0:N0}", iss.TotalNgCount) },
                    { Properties.Resources.Statistics_NgPlusCount, string.Format("{0:N0}", iss.NgPlusCount) },
                    { Properties.Resources.Statistics_NgMinusCount, string.Format("{0:N0}", iss.NgMinusCount) },
                    { Properties.Resources.Statistics_AverageValue, string.Format("{0:F3}", iss.Average) },
                    { Properties.Resources.Statistics_MaximumValue, string.Format("{0:F3}", iss.MaxValue) },
                    { Properties.Resources.Statistics_MinimumValue, string.Format("{0:F3}", iss.MinValue) },
                    { Properties.Resources.Statistics_StandardDeviation, string.Format("{0:F3}", iss.StandardDeviation) },
                    { Properties.Resources.Statistics_CoefOfVariation, string.Format("{0:F3}", iss.Cv) },
                    { Properties.Resources.Statistics_Cpu, string.Format("{0:F3}", iss.Cpu) },
                    { Properties.Resources.Statistics_Cpl, string.Format("{0:F3}", iss.Cpl) },
                    { Properties.Resources.Statistics_Cpk, string.Format("{0:F3}", iss.Cpk) },
                };
            }
        }

        /// <summary>
        /// SENSOR_NO配列
        /// </summary>
        public ObservableCollection<FilterItem> SensorNumbers
        {
            get
            {
                var items = Memo?.SensorNumbers;
                if (items == null)
                {
                    return null;
                }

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

        /// <summary>
        /// 指標データ配列
        /// </summary>
        public IndicatorValueInfo[] Indicator
        {
            get { return Memo?.Indicator; }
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

                var sensorNo = Memo?.TargetSensor;
                // A new FilterItem is returned on every read, built from the number held in Memo.
                return new FilterItem(sensorNo.Value);
            }
            // A null selection is stored as 0. Memo must be set before this setter runs.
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

                var SettingNo = Memo?.TargetSetting;
                return new FilterItem(SettingNo.Value);
            }
            set { Memo.TargetSetting = value?.Number ?? 0; }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// センサ番号のフィルタリング
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void sensorFilterSelectComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            // データとの単なる紐づけのために配置しているComboBoxなので、
            // SelectedItemのプロパティの即時更新を指示して明確化しておく。

            comboBox.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();

            ApplyFilters(); // 変更反映
        }

        /// <summary>
        /// 変更反映
        /// </summary>
        private void ApplyFilters()
        {
            Cursor = Cursors.Wait;
            try
            {
                // 指標統計を更新
                Memo.UpdateStatistics();

                // 指標オブジェクの表示の更新
                UpdatePointGraph();

                // 指標データ一覧と統計データ一覧を更新させる
                indicatorDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();
                indicatorStaticsDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();
            }
            catch (Exception ex)
            {
                // An AggregateException is flattened so that nested inner exceptions appear in one
                // message.
                CustomMessageBox.Show((ex is AggregateException ? (ex as AggregateException).Flatten() : ex).ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Setting the cursor to null restores the default cursor, even after an error.
                Cursor = null;
            }
        }

        /// <summary>
        /// 設定Noのフィルタリング
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void settingFilterSelectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            // データとの単なる紐づけのために配置しているComboBoxなので、
            // SelectedItemのプロパティの即時更新を指示して明確化しておく。

            comboBox.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();

            ApplyFilters(); // 変更反映
        }

        /// <summary>
        /// 指標データ一覧のバインド元データがソートされようとした時の処理
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void indicatorDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Handled stops the DataGrid's own sort, so only the CustomSort below orders the rows.
            e.Handled = true;

            var grid = sender as DataGrid;
            var colmn = e.Column;
            var lcView = (ListCollectionView)CollectionViewSource.GetDefaultView(grid.ItemsSource);
            var propertyName = colmn.SortMemberPath;
            // Any state other than Ascending, including unsorted (null), becomes Ascending. The
            // first click therefore sorts ascending and later clicks alternate. The new direction
            // is also written back to the column so its header arrow matches.
            var sortDirection = colmn.SortDirection = colmn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            lcView.CustomSort = new IndicatorValueInfoSorter(sortDirection.Value, propertyName);
        }

        /// <summary>
        /// 指標データ一覧での選択が変更された
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void indicatorDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var grid = (DataGrid)sender;

                if (0 < grid.SelectedItems.Count)
                {
                    // Rows map to graph points by the position of their Id in
                    // pointGraphValueIdList. For example, with ids [5, 8, 9], the row with Id 8
                    // selects point 1. A row that is not ticked is absent from the list and yields
                    // -1.
                    pointGraph.SelectedIndexes = grid.SelectedItems
                        .Cast<IndicatorValueInfo>()
                        .Select(x => pointGraphValueIdList.IndexOf(x.Id));
                }
                else
                {
                    // -1 tells the graph that no point is selected.
                    pointGraph.SelectedIndex = -1; // 選択データ無しにする
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                if (ex.InnerException != null)
                {
                    msg += Environment.NewLine + $"({ex.InnerException.Message})";
                }
                CustomMessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// 左からの1列目のCheckBoxの変更後
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void indicatorDataGridCellCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // 表示(DataGrid)上複数選択され、且つ押されたCheckBoxのみ指標データの選抜状態を更新する。
            // Indicator配列とのバインディング制御が複雑になるのでここで強制更新してしまう暫定処置

            var selected = indicatorDataGrid.SelectedItems.Cast<IndicatorValueInfo>().ToArray();
            // The clicked box's state is copied to every selected row only when two or more rows
            // are selected. A single row is already updated through its own TwoWay binding.
            if (2 <= selected.Length)
            {
                // 複数選択されている
                var isSelected = (sender as CheckBox).IsChecked.Value;
                foreach (var one in selected)
                {
                    one.IsSelected.Value = isSelected;
                }
            }

            // Order matters: refresh the rows, recompute statistics from the new ticks, redraw the
            // graph from those statistics, then refresh the statistics grid.
            indicatorDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget(); // 選択状態全体に反映
            Memo.UpdateStatistics(); // 指標統計の更新
            UpdatePointGraph();      // 指標オブジェクの表示の更新
            indicatorStaticsDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget(); // 指標統計一覧の更新
        }

        /// <summary>
        /// ポイントがクリックされた (引数はポイントINDEX番号)
        /// </summary>
        /// <param name="pointIndex">ポイントINDEX番号</param>
        private void pointGraph_PointClick(int pointIndex)
        {
            // pointIndex is a position in the ticked-only list from the last UpdatePointGraph
            // call, which is the same order as pointGraph.Values.
            var searchId = pointGraphValueIdList[pointIndex];
            indicatorDataGrid.SelectedItem = Indicator.First(x => x.Id == searchId);
            // UpdateLayout comes first so the row exists in the grid before ScrollIntoView is
            // asked to reach it.
            indicatorDataGrid.UpdateLayout();
            indicatorDataGrid.ScrollIntoView(indicatorDataGrid.SelectedItem);
        }

        /// <summary>
        /// 指標統計一覧での選択を変更された
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void indicatorStaticsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var grid = (DataGrid)sender;

            if (grid.SelectedItem == null)
            {
                return;
            }

            // The rows here are the KeyValuePair entries of IndicatorsStatics. Matching uses the
            // same resource strings used to build them.
            var selected = (KeyValuePair<string, string>)grid.SelectedItem;

            // 選択された指標統計名から該当するIndicatorを探し、指標データ一覧の選択部分をスクロールさせる

            IEnumerable<IndicatorValueInfo> searched = null;
            if (selected.Key == Properties.Resources.Statistics_MinimumValue)
            {
                searched = Indicator.Where(x => x.IsMinimum.Value);
            }
            else if (selected.Key == Properties.Resources.Statistics_MaximumValue)
            {
                searched = Indicator.Where(x => x.IsMaximum.Value);
            }
            else
            {
                return; // 今のところ、MAX/MIN以外は対応していない
            }

            // Several rows can share the minimum or maximum, so all matches are selected. The view
            // scrolls to SelectedItem, which is the first one added.
            indicatorDataGrid.SelectedItems.Clear();
            foreach (var one in searched)
            {
                indicatorDataGrid.SelectedItems.Add(one);
            }

            indicatorDataGrid.UpdateLayout();
            indicatorDataGrid.ScrollIntoView(indicatorDataGrid.SelectedItem);
        }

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
                CustomMessageBox.Show(Properties.Resources.NoSaveTarget, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // ファイルの保存を受け付ける

            var firstId = Memo.Indicator.First(x => x.IsSelected.Value).Id;
            var lastId = Memo.Indicator.Last(x => x.IsSelected.Value).Id;

            var dlg = new Microsoft.Win32.SaveFileDialog()
            {
                Title = Properties.Resources.SaveSelectedIndicatorValue,
                FileName = Memo.SelectedIndicatorValuesFileName,
                Filter = "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                OverwritePrompt = true
            };

            var fn = default(string);
            // ShowDialog returns a nullable bool, and only an explicit true continues to the save.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            fn = dlg.FileName;

            // The wait cursor covers only the file write. It is reset in finally whether or not
            // the save fails.
            Cursor = Cursors.Wait;
            try
            {
                // ファイル保存
                Memo.SaveSelectedIndicatorValues(fn);

                CustomMessageBox.Show(Properties.Resources.CompletionMessage, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Cursor = null;
            }
        }

        /// <summary>
        /// 境界ドラッグ開始ならグラフ非表示
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void horizontalGridSplittter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The graph is hidden while a splitter is dragged and shown again when the button is
            // released.
            FormsPartsVisible = false;
        }

        /// <summary>
        /// 境界ドラッグ終了ならグラフ表示
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void horizontalGridSplittter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FormsPartsVisible = true;
        }

        /// <summary>
        /// 境界ドラッグ開始ならグラフ非表示
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void verticalGridSplitter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same as the horizontal splitter: hidden during the drag, shown on release.
            FormsPartsVisible = false;
        }

        /// <summary>
        /// 境界ドラッグ終了ならグラフ表示
        /// </summary>
        /// <param name="sender">(未使用)</param>
        /// <param name="e">(未使用)</param>
        private void verticalGridSplitter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FormsPartsVisible = true;
        }

        #endregion

        #region 表示データ更新

        /// <summary>
        /// 指標の表示を更新する
        /// </summary>
        public void Update()
        {
            // 指標データ一覧と指標統計一覧、SENSOR_NO選択とSETTING_NO選択を更新させる
            indicatorDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();
            indicatorStaticsDataGrid.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();
            // The ComboBox item lists are rebuilt from Memo here, because their getters return a
            // new collection on each read.
            sensorFilterSelectComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            settingFilterSelectComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();

            // フィルタリングを強制リセット (全データ表示に戻させる)
            sensorFilterSelectComboBox.SelectedIndex = 0;
            settingFilterSelectComboBox.SelectedIndex = 0;

            // グラフ更新
            UpdatePointGraph();
        }

        /// <summary>
        /// 引数に指定した各指標の共通の値単位を返す取得する
        /// </summary>
        /// <param name="infos">各指標</param>
        /// <returns>共通の値単位</returns>
        private static string GetValueUnit(IEnumerable<IndicatorValueInfo> infos)
        {
            // With no elements the unit is an empty string.
            var includedUnitCount = infos.Count();
            if (includedUnitCount < 1)
            {
                return string.Empty; // 0要素ならEmpty文字列
            }

            var includedUnits = infos.Select(x => x.Unit).Distinct();
            // Mixed units also give an empty string, so the axis title becomes "[]". With units mm
            // and mm the title is "[mm]".
            if (includedUnits.Count() != 1)
            {
                return string.Empty; // 複数単位が存在するならEmpty文字列
            }

            return includedUnits.First();
        }

        /// <summary>
        /// 指標データの表示を指定する
        /// </summary>
        private void UpdatePointGraph()
        {
            // With no indicator data the graph is cleared and the id list keeps its previous
            // contents.
            if (Memo.Indicator == null)
            {
                pointGraph.Clear();
                return;
            }

            // グラフを更新
            var selectedOnly = Memo.Indicator.Where(x => x.IsSelected.Value);
            pointGraphValueIdList = selectedOnly.Select(x => x.Id).ToList();
            pointGraph.Values = selectedOnly.Select(x => (double)x.Value).ToArray();

            // These statistics are read from Memo. Callers run Memo.UpdateStatistics before this
            // method.
            pointGraph.UpperLimit = Memo.IndicatorStatistics.UpperLimit;
            pointGraph.LowerLimit = Memo.IndicatorStatistics.LowerLimit;
            pointGraph.Average = Memo.IndicatorStatistics.Average;
            pointGraph.StandardDeviation = Memo.IndicatorStatistics.StandardDeviation;
            pointGraph.ValueAxisTitle = "[" + GetValueUnit(selectedOnly) + "]";
        }

        #endregion
    }
}
