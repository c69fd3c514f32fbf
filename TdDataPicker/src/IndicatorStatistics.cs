/*
 * Computes summary statistics for the selected IndicatorValueInfo rows: count, mean, min, max,
 * population standard deviation, OK and NG counts against each row's limits, and capability
 * indices. All values are computed once in the constructor and exposed through get-only
 * properties. The nullable results stay null when the input is empty or no row is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TdDataPicker
{
    public class IndicatorStatistics
    {
        public IndicatorStatistics()
        {
            // デフォルトコンストラクタ
        }

        public IndicatorStatistics(IndicatorValueInfo[] infos)
        {
            if (infos == null)
            {
                // A null array throws, while an empty array yields an object whose counts are zero
                // and whose other results are null.
                throw new ArgumentNullException();
            }

            if (infos.Length == 0)
            {
                // 0行の場合は統計計算しない
                return;
            }

            TotalCount = infos.Length;
            var selectedItems = infos.Where(x => x.IsSelected.Value);
            SelectedCount = selectedItems.Count();
            if (SelectedCount == 0)
            {
                return;
            }

            // Decimal values are turned into double for the statistics. OK and NG counts use only
            // selected rows.
            var values = selectedItems.Select(x => (double)x.Value);

            Average = values.Average();
            MaxValue = values.Max();
            MinValue = values.Min();
            StandardDeviation = CalcStandardDeviation(values);

            // 統計計算用にOK、NGを計算する
            // NG+側
            NgPlusCount = selectedItems.Where(x => x.HighLimit < x.Value).Count();
            // NG-側
            NgMinusCount = selectedItems.Where(x => x.Value < x.LowLimit).Count();
            // NG総数
            TotalNgCount = NgPlusCount + NgMinusCount;
            // OK数
            OkCount = SelectedCount - TotalNgCount;

            // 上限、下限
            UpperLimit = (infos.Select(x => x.HighLimit).Distinct().Count() == 1) ? (double)infos.First().HighLimit : (double?)null;
            // Both limits are checked across all rows, unselected ones included. Any differing
            // value makes the limit null, which skips the dependent Cpu, Cpl or Cpk.
            LowerLimit = (infos.Select(x => x.LowLimit).Distinct().Count() == 1) ? (double)infos.First().LowLimit : (double?)null;

            // CV
            Cv = StandardDeviation / Average * 100;

            // CPU
            if (UpperLimit != null)
            {
                // Example: an upper limit of 10, a mean of 7 and a deviation of 1 give (10-7)/3 =
                // 1.0. A zero deviation gives an infinite or NaN result under double division.
                Cpu = ((double)UpperLimit - Average) / (3 * (double)StandardDeviation);
            }
            // CPL
            if (LowerLimit != null)
            {
                Cpl = (Average - (double)LowerLimit) / (3 * (double)StandardDeviation);
            }
            if (LowerLimit != null && UpperLimit != null)
            {
                // Cpk is the worse side; for example, Cpu 1.0 and Cpl 1.5 give 1.0.
                Cpk = Math.Min((double)Cpu, (double)Cpl);
            }
        }

        public int TotalCount { get; }
        public int SelectedCount { get; }
        public int? OkCount { get; }
        public int? TotalNgCount { get; }
        public int? NgPlusCount { get; }
        public int? NgMinusCount { get; }

        public double? MaxValue { get; }
        public double? Average { get; }
        public double? MinValue { get; }

        public double? StandardDeviation { get; }

        public double? Cv { get; }
        public double? Cpu { get; }
        public double? Cpl { get; }
        public double? Cpk { get; }

        public double? UpperLimit { get; }
        public double? LowerLimit { get; }

        /// <summary>
        /// Population deviation divides by n, not n-1. For example, values 2 and 4 have mean 3 and
        /// squared deviations summing to 2, so sqrt(2/2) = 1. An empty sequence throws from
        /// Average.
        /// </summary>
        public static double CalcStandardDeviation(IEnumerable<double> values)
        {
            double average = values.Average();
            double sumOfSquares = 0;
            foreach (double value in values)
            {
                double deviation = (value - average);
                sumOfSquares += deviation * deviation;
            }

            return Math.Sqrt(sumOfSquares / values.Count());
        }
    }
}
