/*
 * Tracks how many blocks a transfer has done and stamps its start and end times from that count.
 * Setting CurrentBlockCount the first time records the start. Setting it equal to TotalBlockCount
 * records the end, which freezes Elapsed.
 */
using System;
using System.Linq;
using System.Text;

namespace PELBEVAN.IO.Ports
{
    public class XModemProgressInfo
    {
        int currentBlockCount;

        public XModemProgressInfo()
        {
        }

        /// <summary>
        /// The total is what lets the block count setter detect the end and lets the percentage be
        /// nonzero.
        /// </summary>
        public XModemProgressInfo(int totalBlockCount)
        {
            this.TotalBlockCount = totalBlockCount;
        }

        public DateTime? StartDateTime { get; private set; }
        public DateTime? EndDateTime { get; private set; }
        /// <summary>
        /// Zero before any block, running time while in progress, and a fixed span once the end is
        /// stamped.
        /// </summary>
        public TimeSpan Elapsed {
            get {
                if (!this.StartDateTime.HasValue) return TimeSpan.Zero;
                if (!this.EndDateTime.HasValue) return (DateTime.Now - this.StartDateTime.Value);
                return (this.EndDateTime.Value - this.StartDateTime.Value);
            }
        }
        public int CurrentBlockCount {
            get
            {
                return this.currentBlockCount;
            }
            set
            {
                // Only the first set stamps the start, so later updates leave it alone.
                if (!this.StartDateTime.HasValue) this.StartDateTime = DateTime.Now;
                if (this.TotalBlockCount == value)
                    this.EndDateTime = DateTime.Now;
                this.currentBlockCount = value;
            }
        }
        public int TotalBlockCount { get; internal set; }
        /// <summary>
        /// Percent of blocks done, and 0 while the total is unknown; for example, 1 of 4 gives
        /// 25.0.
        /// </summary>
        public double Parcent {
            get {
                if (this.TotalBlockCount == 0) return 0.0;
                return ( (double)this.CurrentBlockCount / (double)this.TotalBlockCount * 100 );
            }
        }

        /// <summary>
        /// Formats like "1 / 4  (25.0%)  0:00:03", with culture-specific digit grouping.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(this.CurrentBlockCount.ToString("N0"));
            builder.Append(" / ");
            builder.Append(this.TotalBlockCount.ToString("N0"));
            builder.Append("  (");
            builder.Append(this.Parcent.ToString("N1"));
            builder.Append("%)  ");
            builder.Append(this.Elapsed.ToString("h\\:mm\\:ss"));
            return builder.ToString();
        }
    }
}
