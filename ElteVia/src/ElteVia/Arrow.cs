/*
 * Draws a straight line with an open V-shaped head as a WPF Shape. Six double dependency
 * properties feed DefiningGeometry, which builds a new frozen StreamGeometry each time it is read.
 * The shaft is one open figure. The head is a second open figure from one side point, through the
 * tip, to the other side point, placed using the unit vector toward the start and its normal. A
 * static constructor gives Arrow its own Stroke and StrokeThickness defaults.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ElteVia
{
    /// <summary>
    /// A line from (X1,Y1) to (X2,Y2) with an open arrow head at the second point.
    /// </summary>
    public class Arrow : Shape
    {
        /// <summary>
        /// All six use a default of 0.0, so an Arrow with nothing set has zero length and no head.
        /// </summary>
        public static readonly DependencyProperty X1Property = Register("X1");
        public static readonly DependencyProperty Y1Property = Register("Y1");
        public static readonly DependencyProperty X2Property = Register("X2");
        public static readonly DependencyProperty Y2Property = Register("Y2");
        public static readonly DependencyProperty HeadWidthProperty = Register("HeadWidth");
        public static readonly DependencyProperty HeadHeightProperty = Register("HeadHeight");

        /// <summary>
        /// AffectsRender and AffectsMeasure make any change to an endpoint or head size re-measure
        /// and redraw the shape.
        /// </summary>
        static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(Arrow),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        static Arrow()
        {
            // Shape's default Stroke is null. Since no figure is filled, an Arrow would draw
            // nothing without this black default.
            StrokeProperty.OverrideMetadata(typeof(Arrow), new FrameworkPropertyMetadata(Brushes.Black));
            StrokeThicknessProperty.OverrideMetadata(typeof(Arrow), new FrameworkPropertyMetadata(1.0));
        }

        public double X1 { get { return (double)GetValue(X1Property); } set { SetValue(X1Property, value); } }
        public double Y1 { get { return (double)GetValue(Y1Property); } set { SetValue(Y1Property, value); } }
        public double X2 { get { return (double)GetValue(X2Property); } set { SetValue(X2Property, value); } }
        public double Y2 { get { return (double)GetValue(Y2Property); } set { SetValue(Y2Property, value); } }
        public double HeadWidth { get { return (double)GetValue(HeadWidthProperty); } set { SetValue(HeadWidthProperty, value); } }
        public double HeadHeight { get { return (double)GetValue(HeadHeightProperty); } set { SetValue(HeadHeightProperty, value); } }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Point from = new Point(X1, Y1);
                Point to = new Point(X2, Y2);
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    // An unfilled, unclosed figure, so only the stroke shows.
                    context.BeginFigure(from, false, false);
                    context.LineTo(to, true, true);

                    // Zero when both endpoints coincide. The guard below then skips the head
                    // rather than divide by zero.
                    double length = Math.Sqrt((X2 - X1) * (X2 - X1) + (Y2 - Y1) * (Y2 - Y1));
                    if (length > 0)
                    {
                        // Unit vector back along the line and its normal give the two head points.
                        double ux = (X1 - X2) / length, uy = (Y1 - Y2) / length;
                        // Example: a line from (0,0) to (10,0) gives length 10, ux -1 and uy 0.
                        // With HeadHeight 4 and HeadWidth 6, left is (6,-3) and right is (6,3).
                        Point left = new Point(X2 + ux * HeadHeight - uy * HeadWidth / 2, Y2 + uy * HeadHeight + ux * HeadWidth / 2);
                        Point right = new Point(X2 + ux * HeadHeight + uy * HeadWidth / 2, Y2 + uy * HeadHeight - ux * HeadWidth / 2);
                        // A separate figure keeps the head off the shaft's path: left, tip, right
                        // forms an open V.
                        context.BeginFigure(left, false, false);
                        context.LineTo(to, true, true);
                        context.LineTo(right, true, true);
                    }
                }
                // Freezing makes the geometry immutable, since a new one is built on every read.
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
