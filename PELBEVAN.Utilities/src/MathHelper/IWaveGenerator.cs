/*
 * Contract for a stateful sampled waveform source with frequency, sample rate, gain and an
 * optional clipping limit.
 */
namespace PELBEVAN.Utilities.MathHelper
{
    public interface IWaveGenerator
    {
        double Frequency { get; set; }
        double Sampling { get; set; }
        double Magnification { get; set; }
        double? Clipping { get; set; }

        double Get();
        double[] Gets(int numberOfValues);
    }
}
