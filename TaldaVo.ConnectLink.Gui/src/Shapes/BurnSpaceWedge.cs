using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TaldaVo.ConnectLink.Gui.Shapes
{
    /// <summary>
    /// A pie wedge from twelve o'clock clockwise through WedgeAngle degrees (below 360), filling
    /// the element's square; BurnSpace uses two for the used and the overflowing disc space.
    /// </summary>
    public class BurnSpaceWedge : Shape
    {
        public static readonly DependencyProperty WedgeAngleProperty = DependencyProperty.Register("WedgeAngle",
            typeof(double), typeof(BurnSpaceWedge),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double WedgeAngle
        {
            get { return (double)GetValue(WedgeAngleProperty); }
            set { SetValue(WedgeAngleProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double size = Math.Min(ActualWidth, ActualHeight);
                if (double.IsNaN(size) || size <= 0 || WedgeAngle <= 0)
                    return Geometry.Empty;
                double radius = size / 2;
                var center = new Point(radius, radius);
                double radians = WedgeAngle * Math.PI / 180;
                var start = new Point(radius, 0);
                var end = new Point(radius + radius * Math.Sin(radians), radius - radius * Math.Cos(radians));

                var figure = new PathFigure { StartPoint = center, IsClosed = true };
                figure.Segments.Add(new LineSegment(start, true));
                figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, WedgeAngle > 180,
                    SweepDirection.Clockwise, true));
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                return geometry;
            }
        }
    }
}
