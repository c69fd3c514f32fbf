/*
 * Plots a sequence of values as numbered point markers on a chart, with horizontal lines for an
 * upper limit, a lower limit and an average, and a shaded band of three standard deviations either
 * side of the average. SetupChart adds five series in the order of the ChartSeries enum, and each
 * property looks its series up by casting the enum value to an index, so the two orders must stay
 * in step. Values should be set first, since the lines and the band stretch to the axis end that
 * SetValues computes, and Average before StandardDeviation, since the band centres on the stored
 * average. Clicking a marker selects it, paints it red and raises PointClick with its zero-based
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ms = System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using Color = System.Drawing.Color;
using PELBEVAN.Utilities.MathHelper;

namespace TdDataPicker
{
    /// <summary>
    /// PointGraph.xaml の相互作用ロジック
    /// </summary>
    public partial class PointGraph : UserControl
    {

        /// <summary>
        /// Each member's numeric value is the index of the series added in that position in
        /// SetupChart.
        /// </summary>
        enum ChartSeries
        {
            StandardDeviation,
            Maximum,
            Minimum,
            Average,
            Point,
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event Action<int> PointClick = e => { };

        /// <summary>
        /// Zero-based indexes into the point series; the first entry is what SelectedIndex reports.
        /// </summary>
        int[] selectedIndexes = new int[0];

        double? average;
        /// <summary>
        /// Zero until SetValues runs, so lines and bands set before any values end at x = 0.
        /// </summary>
        int maximumOfAxisX;

        public PointGraph()
        {
            this.InitializeComponent();
            this.SetupChart();
        }

        void SetupChart()
        {

            // set chart area
            var chartArea = new ms.ChartArea();
            {
                chartArea.AxisX.Title = string.Empty;

                chartArea.AxisX.MajorGrid.Enabled = true;
                chartArea.AxisX.MajorGrid.LineColor = Color.LightGray;
                chartArea.AxisX.MajorGrid.LineWidth = 1;

                chartArea.AxisX.Minimum = 0.0;
                chartArea.AxisX.Title = "[n]";

                chartArea.AxisX.TitleAlignment = StringAlignment.Far;
            }
            {
                this.chart.ChartAreas.Clear();
                this.chart.ChartAreas.Add(chartArea);
            }

            this.chart.MouseClick += this.Chart_MouseClick;

            chartArea.AxisY.Title = string.Empty;

            chartArea.AxisY.MajorGrid.Enabled = true;
            chartArea.AxisY.MajorGrid.LineColor = Color.LightGray;
            chartArea.AxisY.MajorGrid.LineWidth = 1;

            chartArea.AxisY.TitleAlignment = StringAlignment.Far;

            // set standard deviation range
            {
                // A Range series draws between two Y values per point; alpha 31 keeps the band
                // faint so markers and lines show through it.
                var stdSeries = new ms.Series
                {
                    ChartType = ms.SeriesChartType.Range,
                    Color = Color.FromArgb(31, 0, 255, 0),
                    MarkerStyle = ms.MarkerStyle.None,
                };

                this.chart.Series.Add(stdSeries);
            }

            // set upper limit line
            {
                var upperSeries = new ms.Series
                {
                    ChartType = ms.SeriesChartType.Line,
                    Color = Color.Red,
                    MarkerStyle = ms.MarkerStyle.None,
                };

                this.chart.Series.Add(upperSeries);
            }
            // set lower limit line
            {
                var lowerSeries = new ms.Series
                {
                    ChartType = ms.SeriesChartType.Line,
                    Color = Color.Blue,
                    MarkerStyle = ms.MarkerStyle.None,
                };

                this.chart.Series.Add(lowerSeries);
            }
            // set average line
            {
                var aveSeries = new ms.Series
                {
                    ChartType = ms.SeriesChartType.Line,
                    Color = Color.Green,
                    MarkerStyle = ms.MarkerStyle.None,
                };

                this.chart.Series.Add(aveSeries);
            }

            // set marker
            {
                // A transparent fill with a black border makes markers hollow; SetMarkerColor
                // fills single points to show selection.
                var markerSeries = new ms.Series
                {
                    ChartType = ms.SeriesChartType.Point,
                    MarkerStyle = ms.MarkerStyle.Circle,
                    MarkerSize = 8,
                    MarkerColor = Color.Transparent,
                    MarkerBorderWidth = 1,
                    MarkerBorderColor = Color.Black,
                };
                this.chart.Series.Add(markerSeries);
            }

        }

        void Chart_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var result = (sender as ms.Chart).HitTest(e.X, e.Y);
            if (result.ChartElementType == ms.ChartElementType.DataPoint)
            {
                var index = result.PointIndex;
                // Only hits on the point series select anything; clicks on the lines or the band
                // are ignored.
                if (result.Series == this.chart.Series[(int)ChartSeries.Point])
                {
                    // PointIndex is zero-based while the plotted X starts at 1, so clicking the
                    // point drawn at x = 1 gives index 0.
                    this.SelectedIndex = index;
                    this.PointClick(index);
                }
            }
        }

        void SetMarkerColor(IList<int> indexes, Color color)
        {
            var totalCount = this.ChartPoints.Points.Count();
            // A null list or an empty chart changes nothing.
            if ((indexes == null) || (totalCount <= 0))
            {
                return;
            }
            foreach (var i in indexes)
            {
                // Out-of-range indexes are skipped; with 3 points, index 5 is ignored.
                if ((0 <= i) && (totalCount > i))
                {
                    this.ChartPoints.Points[i].MarkerColor = color;
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                if (0 >= this.selectedIndexes.Count())
                {
                    // -1 means nothing is selected.
                    return -1;
                }
                else
                {
                    return this.selectedIndexes[0];
                }
            }

            set
            {
                // A negative value clears the selection, because null is turned into an empty
                // array by SelectedIndexes.
                this.SelectedIndexes = (0 <= value) ? (new[] { value }) : null;
            }

        }

        public IEnumerable<int> SelectedIndexes
        {
            get
            {
                return selectedIndexes;
            }

            set
            {
                // Old markers go back to hollow before the new list replaces them, otherwise they
                // would stay red.
                this.SetMarkerColor(selectedIndexes, Color.Transparent);
                // ToArray takes a copy, so later changes to the caller's sequence do not alter the
                // selection.
                this.selectedIndexes = value?.ToArray() ?? new int[0];
                this.SetMarkerColor(selectedIndexes, Color.Red);
            }
        }

        /// <summary>
        /// Empties every series and drops the selection; the series themselves stay, so later
        /// values, limits and bands are drawn into them as before.
        /// </summary>
        public void Clear()
        {
            // Marker colours need no reset here because the points themselves are removed;
            // maximumOfAxisX and the axis end are kept until Values is set again.
            this.selectedIndexes = new int[0];
            foreach (var series in this.chart.Series)
            {
                series.Points.Clear();
            }
        }

        public ICollection<double> Values
        {
            set
            {
                this.SetValues(value);
            }
        }

        public string ValueAxisTitle
        {
            set
            {
                this.chart.ChartAreas[0].AxisY.Title = value;
                // Horizontal text keeps the title readable instead of turned on its side.
                this.chart.ChartAreas[0].AxisY.TextOrientation = ms.TextOrientation.Horizontal;
            }

        }

        public double? UpperLimit
        {
            set
            {
                this.SetLine(this.chart.Series[(int)ChartSeries.Maximum], value);
            }
        }

        public double? LowerLimit
        {
            set
            {
                this.SetLine(this.chart.Series[(int)ChartSeries.Minimum], value);
            }
        }

        public double? Average
        {
            get { return this.average; }
            set
            {
                this.average = value;
                this.SetLine(this.chart.Series[(int)ChartSeries.Average], value);
            }
        }

        public double? StandardDeviation
        {
            set
            {
                // Null propagates: a null deviation or a null Average leaves the band empty. With
                // Average 10 and deviation 2, the band runs from 16 down to 4.
                var stddev = value * 3;
                this.SetRange(this.chart.Series[(int)ChartSeries.StandardDeviation], this.Average + stddev, this.Average - stddev);
            }
        }

        ms.Series ChartPoints
        {
            get
            {
                return this.chart.Series[(int)ChartSeries.Point];
            }
        }

        void SetValues(ICollection<double> values)
        {
            // X starts at 1, so values {4.2, 5.0} become points (1, 4.2) and (2, 5.0); the lazy
            // Select is enumerated only in the loop after the old points are cleared.
            var points = values.Select((x, n) => new ms.DataPoint(n + 1, x));
            this.ChartPoints.Points.Clear();

            foreach (var p in points)
            {
                this.ChartPoints.Points.Add(p);
            }

            // The axis end is the point count rounded up to a multiple of 50, for example 137 points
            // give 150, and the lines below reuse it as their right end.
            this.maximumOfAxisX = this.ChartPoints.Points.Count().RoundMultiple(50); // 50の倍数に丸める。
            this.chart.ChartAreas[0].AxisX.Maximum = this.maximumOfAxisX;
        }

        void SetLine(ms.Series lineSeries, double? value)
        {
            lineSeries.Points.Clear();
            if (value.HasValue)
            {
                // Two points are enough for a straight line from x = 1 to the axis end, for
                // example 1 to 150; a null value leaves the line empty.
                lineSeries.Points.AddXY(1, value);
                lineSeries.Points.AddXY(this.maximumOfAxisX, value);
            }

        }

        void SetRange(ms.Series lineSeries, double? value1, double? value2)
        {
            lineSeries.Points.Clear();

            if (value1.HasValue && value2.HasValue)
            {
                // One band point per axis unit, all sharing the same top and bottom; with
                // maximumOfAxisX still 0 there are none.
                double?[] yVal1 = Enumerable.Range(0, this.maximumOfAxisX)
                                .Select(x => value1).ToArray();

                double?[] yVal2 = Enumerable.Range(0, this.maximumOfAxisX)
                               .Select(x => value2).ToArray();
                // The first array supplies each point's first Y value and the second its second,
                // giving the band's two edges.
                lineSeries.Points.DataBindY(yVal1, yVal2);
            }

        }
    }
}
