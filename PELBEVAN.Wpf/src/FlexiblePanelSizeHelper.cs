/*
 * Computes one uniform item size for laying out ItemsCount items of a fixed aspect ratio in a grid
 * that fills SizeOfContainer. The helper subscribes to its own PropertyChanged event, so a change
 * to any property other than SizeOfItem re-runs UpdateLayout. Setting ItemsCount rebuilds a table
 * holding the whole grid's aspect ratio for each possible column count. With AutoLayout on, the
 * column count whose ratio is nearest the container's is chosen. The item is then fitted to either
 * the container height or its width. Dispose removes the subscription.
 */
using System;
using System.Linq;
using System.Windows;

namespace PELBEVAN.Wpf
{
    public class FlexiblePanelSizeHelper : BindableBase, IDisposable
    {
        bool disposedValue;
        bool autoLayout = true;
        Size sizeOfContainer;
        Size sizeOfItem;
        int itemsCount;
        int numberOfColumns = 1;
        /// <summary>
        /// Entry i holds the grid aspect ratio when i + 1 columns are used. The table is null until
        /// ItemsCount is first set.
        /// </summary>
        double[] contentAspectRatioTable;

        public FlexiblePanelSizeHelper(double aspectRatioOfItem)
        {
            AspectRatioOfItem = aspectRatioOfItem;

            PropertyChanged += this.FlexiblePanelSizeHelper_PropertyChanged;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    PropertyChanged -= this.FlexiblePanelSizeHelper_PropertyChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }

        public bool AutoLayout { get => autoLayout; set => SetProperty(ref autoLayout, value); }
        public Size SizeOfContainer { get => sizeOfContainer; set => SetProperty(ref sizeOfContainer, value); } // XAMLからバインドするので set; が必要
        public double AspectRatioOfItem { get; }
        public Size SizeOfItem { get => sizeOfItem; private set => SetProperty(ref sizeOfItem, value); } // XAMLからバインドするので set; が必要
        public int ItemsCount
        {
            get => itemsCount;
            set
            {
                // The table is rebuilt before SetProperty raises PropertyChanged, so the layout
                // pass triggered by that notification already uses the new count.
                UpdateContentAspectRatioTable(value);
                _ = SetProperty(ref itemsCount, value);
            }
        }
        public int NumberOfColumns { get => numberOfColumns; set => SetProperty(ref numberOfColumns, value); } // XAMLからバインドするので set; が必要

        private void FlexiblePanelSizeHelper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // SizeOfItem is excluded because UpdateLayout itself sets it; without this check each
            // layout pass would start another one.
            if (e.PropertyName == nameof(SizeOfItem))
            {
                return;
            }

            UpdateLayout();
        }

        /// <summary>
        /// コンテンツの縦と横の比率のテーブルを作る
        /// </summary>
        /// <param name="count"></param>
        private void UpdateContentAspectRatioTable(int count)
        {
            // Rows are ceil(count / columns). Example: 5 items with ratio 1.5 give 0.3, 1.0, 2.25,
            // 3.0 and 7.5 for 1 to 5 columns. A count of zero gives an empty table.
            contentAspectRatioTable = Enumerable.Range(1, count).Select(columns => AspectRatioOfItem * columns / ((count + columns - 1) / columns)).ToArray();
        }

        /// <summary>
        /// コンテナの縦横比
        /// </summary>
        private double AspectRatioOfContainer => sizeOfContainer.Width / sizeOfContainer.Height;

        /// <summary>
        /// コンテンツの縦横比
        /// </summary>
        private double AspectRatioOfContent
        {
            get
            {
                var index = ColumnsCount - 1;
                // Returning MaxValue for a column count outside the table makes UpdateLayout take
                // the width-fitting branch.
                if (index < 0 || index >= contentAspectRatioTable.Length)
                {
                    return double.MaxValue;
                }

                return contentAspectRatioTable[index];
            }
        }

        private int ColumnsCount => NumberOfColumns;

        /// <summary>
        /// Integer ceiling division: 5 items in 2 columns need 3 rows.
        /// </summary>
        private int RowsCount => (ItemsCount + ColumnsCount - 1) / ColumnsCount;

        /// <summary>
        /// レイアウトを採寸してサイズを更新する
        /// </summary>
        private void UpdateLayout()
        {
            // Covers the case before ItemsCount is set, and the empty table produced by a count of
            // zero.
            if (contentAspectRatioTable == null || !contentAspectRatioTable.Any())
            {
                return; // データがないうちは何もしない
            }

            var ar = AspectRatioOfContainer;
            // A zero-by-zero container gives NaN, and a zero height with a positive width gives
            // infinity.
            if (double.IsNaN(ar) || double.IsInfinity(ar))
            {
                return; // データが確定するまで何もしない
            }

            if (AutoLayout)
            {
                var minDistance = contentAspectRatioTable.Min(x => Math.Abs(ar - x));
                // On a tie, First picks the smallest column count.
                var selectedIndex = contentAspectRatioTable.Select((x, i) => (value: x, index: i)).First(x => Math.Abs(ar - x.value) == minDistance).index;
                NumberOfColumns = selectedIndex + 1;
            }

            int width;
            int height;
            // Example: an 800x600 container (ratio 1.33) with the 5-item table picks 2 columns
            // (ratio 1.0). Because 1.0 < 1.33 the height is fitted: 3 rows give 199, and the width
            // is 298.
            if (AspectRatioOfContent < AspectRatioOfContainer)
            {
                // Subtracting 0.5 before truncating keeps each item at least half a pixel under
                // its exact share.
                height = (int)(SizeOfContainer.Height / RowsCount - 0.5);	/* コンテナの高さに合わせる */
                width = (int)(height * AspectRatioOfItem);
            }
            else
            {
                width = (int)(SizeOfContainer.Width / ColumnsCount - 0.5);	/* コンテナの幅に合わせる */
                height = (int)(width / AspectRatioOfItem);
            }

            SizeOfItem = new Size(width, height);
        }
    }
}
