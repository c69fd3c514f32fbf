// Stand-in for the Blend SDK's drawing library (Microsoft.Expression.Drawing), which no package
// serves: only the Arc shape that the TdDataPicker main windows use, drawn as a plain ring segment.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    /// <summary>
    /// Unit of <see cref="Arc.ArcThickness"/>.
    /// </summary>
    public enum UnitType
    {
        /// <summary>Device-independent pixels.</summary>
        Pixel,
    }

    /// <summary>
    /// A ring segment inscribed in the element's bounds, from StartAngle to EndAngle in degrees
    /// (0 at the top, clockwise), ArcThickness wide towards the centre.
    /// </summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
            nameof(StartAngle), typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
            nameof(EndAngle), typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register(
            nameof(ArcThickness), typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ArcThicknessUnitProperty = DependencyProperty.Register(
            nameof(ArcThicknessUnit), typeof(UnitType), typeof(Arc), new FrameworkPropertyMetadata(UnitType.Pixel, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle { get => (double)GetValue(StartAngleProperty); set => SetValue(StartAngleProperty, value); }

        public double EndAngle { get => (double)GetValue(EndAngleProperty); set => SetValue(EndAngleProperty, value); }

        public double ArcThickness { get => (double)GetValue(ArcThicknessProperty); set => SetValue(ArcThicknessProperty, value); }

        public UnitType ArcThicknessUnit { get => (UnitType)GetValue(ArcThicknessUnitProperty); set => SetValue(ArcThicknessUnitProperty, value); }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var rx = RenderSize.Width / 2;
                var ry = RenderSize.Height / 2;
                var sweep = EndAngle - StartAngle;
                if (rx <= 0 || ry <= 0 || sweep == 0)
                {
                    return Geometry.Empty;
                }

                var irx = Math.Max(rx - ArcThickness, 0);
                var iry = Math.Max(ry - ArcThickness, 0);
                var center = new Point(rx, ry);

                var largeArc = Math.Abs(sweep) > 180;
                var direction = sweep > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                var back = sweep > 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(PointAt(center, rx, ry, StartAngle), true, true);
                    context.ArcTo(PointAt(center, rx, ry, EndAngle), new Size(rx, ry), 0, largeArc, direction, true, false);
                    context.LineTo(PointAt(center, irx, iry, EndAngle), true, false);
                    context.ArcTo(PointAt(center, irx, iry, StartAngle), new Size(irx, iry), 0, largeArc, back, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        // The ring fills whatever space it is given; it has no size of its own.
        protected override Size MeasureOverride(Size constraint) => new Size(0, 0);

        protected override Size ArrangeOverride(Size finalSize) => finalSize;

        // Drawn here from the current size, so a new size or angle is never hidden by Shape's cached geometry.
        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = Stroke == null ? null : new Pen(Stroke, StrokeThickness);
            drawingContext.DrawGeometry(Fill, pen, DefiningGeometry);
        }

        private static Point PointAt(Point center, double rx, double ry, double degrees)
        {
            var radians = degrees * Math.PI / 180;
            return new Point(center.X + rx * Math.Sin(radians), center.Y - ry * Math.Cos(radians));
        }
    }
}
