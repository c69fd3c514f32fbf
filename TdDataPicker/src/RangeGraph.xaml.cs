/*
 * Plots one or more low-to-high range bands on a chart whose X axis is fixed at 0 to 250, giving
 * each band a colour and a legend name by its graph number. The X axis shows custom labels instead
 * of raw positions: six labels at 0, 50, …, 250 whose text is the time scale divided into five
 * steps. Clear rebuilds the chart area and legend and removes all series, so TimeAxisScale and
 * ValueAxisTitle must be set again after it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ms = System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using Color = System.Drawing.Color;

namespace TdDataPicker
{
    /// <summary>
    /// RangeGraph.xaml の相互作用ロジック
    /// </summary>
    public partial class RangeGraph : UserControl
    {

        /// <summary>
        /// Indexed by graphNumber - 1, so graph 1 is Green and graph 8 DarkGray; a number outside 1
        /// to 8 throws.
        /// </summary>
        static readonly Color[] SeriesColorTable = new Color[]
        {
            Color.Green,
            Color.Purple,
            Color.Red,
            Color.Blue,
            Color.HotPink,
            Color.SkyBlue,
            Color.Orange,
            Color.DarkGray,
        };

        /// <summary>
        /// Axis end, equal to labelCountPerStep × labelSteps, so the last label falls on the right
        /// edge.
        /// </summary>
        private const int MaxCount = 250;

        private const int labelCountPerStep = 50;
        private const int labelSteps = 5;

        public RangeGraph()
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

                chartArea.AxisX.Title = "[sec]";

                chartArea.AxisX.TitleAlignment = StringAlignment.Far;

                chartArea.AxisX.Minimum = 0.0;
                chartArea.AxisX.Maximum = MaxCount;
            }

            chartArea.AxisY.Title = string.Empty;

            chartArea.AxisY.MajorGrid.Enabled = true;
            chartArea.AxisY.MajorGrid.LineColor = Color.LightGray;
            chartArea.AxisY.MajorGrid.LineWidth = 1;

            chartArea.AxisY.TitleAlignment = StringAlignment.Far;

            SetCustomLables(chartArea, 0.1m);


            this.chart.ChartAreas.Clear();
            this.chart.ChartAreas.Add(chartArea);

            this.chart.Legends.Clear();

            var legend = new ms.Legend();
            {
                legend.Alignment = StringAlignment.Near;
                legend.LegendStyle = ms.LegendStyle.Column;
            }

            this.chart.Legends.Add(legend);
        }

        static void SetCustomLables(ms.ChartArea chartArea, decimal scale)
        {

            // Scale 0.1 gives steps of 0.02, so the labels read 0.00, 0.02, … 0.10 in the current
            // culture's decimal format.
            var labelStep = scale / labelSteps;

            chartArea.AxisX.CustomLabels.Clear();

            for (var i = 0; i <= labelSteps; i++)
            {
                // Each label covers 25 units either side of its tick; for i = 2 it spans 75 to 125
                // around x = 100, and the first one starts at -25.
                var x = i * labelCountPerStep;
                var prev = x - (labelCountPerStep / 2);
                var next = x + (labelCountPerStep / 2);
                var scaleValue = (labelStep * i);
                var label = scaleValue.ToString();

                // Create a new custom label
                chartArea.AxisX.CustomLabels.Add(new ms.CustomLabel(prev, next, label, 0, ms.LabelMarkStyle.None));
            }

        }

        public void Clear()
        {
            // Rebuilding replaces the chart area, so the axis labels fall back to scale 0.1 and
            // the value axis title becomes empty.
            this.SetupChart();
            this.chart.Series.Clear();
        }

        public decimal TimeAxisScale
        {
            set
            {
                SetCustomLables(this.chart.ChartAreas[0], value);
            }
        }
        public string ValueAxisTitle
        {
            set
            {
                this.chart.ChartAreas[0].AxisY.Title = value;
                this.chart.ChartAreas[0].AxisY.TextOrientation = ms.TextOrientation.Horizontal;
            }
        }

        public void CreateSeries(double[] lowValues, double[] highValues, int graphNumber)
        {

            var series = new ms.Series()
            {
                ChartType = ms.SeriesChartType.Range,
                MarkerStyle = ms.MarkerStyle.None,
                YValuesPerPoint = 2,
            };
            // The high values become each point's first Y and the low values its second, matched
            // by array position.
            series.Points.DataBindY(highValues, lowValues);
            series.Color = SeriesColorTable[graphNumber - 1];
            // This name is the text shown for the band in the legend.
            series.Name = $"{TdDataPicker.Properties.Resources.Graph} {graphNumber}";

            this.chart.Series.Add(series);

            System.Threading.Thread.Sleep(0);
        }

    }

}
