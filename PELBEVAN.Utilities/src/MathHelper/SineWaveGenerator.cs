/*
 * Produces successive samples of a sine wave, one per Get call, from a running sample counter.
 * Each sample's phase is 2π·Frequency·n/Sampling for counter n. The result is scaled by
 * Magnification and optionally limited to ±Clipping. Gets just calls Get repeatedly, so both
 * advance the same counter.
 */
using System;

namespace PELBEVAN.Utilities.MathHelper
{
    public class SineWaveGenerator : IWaveGenerator
    {
        /// <summary>
        /// Starts at 0 and is never reset, so changing Frequency or Sampling mid-stream makes the
        /// phase jump rather than continue.
        /// </summary>
        private double currentSample;

        public SineWaveGenerator(double frequency, double sampling, double magnification)
        {
            this.Frequency = frequency;
            this.Sampling = sampling;
            this.Magnification = magnification;
        }


        public SineWaveGenerator(double frequency, double sampling)
            : this(frequency, sampling, 1)
        {
        }


        public double Frequency
        {
            get;
            set;
        }


        public double Sampling
        {
            get;
            set;
        }


        public double Magnification
        {
            get;
            set;
        }


        public double? Clipping
        {
            get;
            set;
        }


        public double Get()
        {
            double frequency = this.Frequency;
            double sampling = this.Sampling;
            double magnification = this.Magnification;

            // For example, Frequency 1 and Sampling 4 give about 0, 1, 0, -1 per period, times
            // Magnification.
            double result = Math.Sin(frequency * this.currentSample++ / sampling * 2.0 * Math.PI) * magnification;
            if (Clipping != null)
            {
                result = Math.Min(result, Convert.ToDouble(Clipping));
                result = Math.Max(result, Convert.ToDouble(-Clipping));
            }

            return result;
        }


        public double[] Gets(int numberOfValues)
        {
            System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>(numberOfValues);

            for (int i = 0; i < numberOfValues; ++i)
            {
                values.Add(this.Get());
            }

            return values.ToArray();
        }
    }
}
