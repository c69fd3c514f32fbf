/*
 * Returns the device scale of a visual from its composition target's transform, for example 1.5 at
 * 144 DPI. It returns 1 by 1 when the visual is not yet connected to a presentation source.
 */
using System.Windows;
using System.Windows.Media;

namespace PELBEVAN.Wpf
{
    /// <summary>
    /// ViewExtension
    /// </summary>
    public static class ViewExtension
    {
        public static DpiScale GetDpiScale(this Visual visual)
        {
            var ps = PresentationSource.FromVisual(visual);
            if (ps == null || ps.CompositionTarget == null)
            {
                return new DpiScale(1, 1);
            }

            return new DpiScale(ps.CompositionTarget.TransformToDevice.M11, ps.CompositionTarget.TransformToDevice.M22);
        }
    }
}
