/*
 * Draws a circular arc centred in the element's rendered area, running between two angles given in
 * degrees. WPF reads the angle properties through DefiningGeometry when it renders the shape. Both
 * angles are registered to affect rendering, so changing either one redraws the arc. The radius
 * comes from the current ActualWidth, ActualHeight and StrokeThickness.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LorbeRel.Teams.Styles.Assets
{
    public sealed class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get => (double) GetValue(StartAngleProperty);
            set => SetValue(StartAngleProperty, value);
        }
        public double EndAngle
        {
            get => (double) GetValue(EndAngleProperty);
            set => SetValue(EndAngleProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Wraps any angle into the range 0 to 360 before converting it to radians, so -90
                // becomes 270 and 450 becomes 90.
                var start = (((StartAngle % 360) + 360) % 360) * Math.PI / 180;
                var end = (((EndAngle % 360) + 360) % 360) * Math.PI / 180;
                // When the end falls before the start after wrapping, a full turn is added so the
                // span stays positive: a start of 300 and an end of 30 give a 90 degree span.
                if (end < start)
                {
                    end += 2 * Math.PI;
                }
                var isLargeArc = (end - start) < Math.PI;
                var startPoint = Center + (new Vector(Math.Cos(start), Math.Sin(start))) * Radius;
                var arcSegment = new ArcSegment(Center + (new Vector(Math.Cos(end), Math.Sin(end))) * Radius,
                    new Size(Radius, Radius), 0, isLargeArc, SweepDirection.Counterclockwise, true);
                var pathFigure = new PathFigure(startPoint, new[] { arcSegment }, false);
                return new PathGeometry(new[] { pathFigure }, FillRule.EvenOdd, null);
            }
        }

        private Point Center => new Point(ActualWidth / 2, ActualHeight / 2);
        /// <summary>
        /// Half the stroke is subtracted so the stroke stays inside the bounds, and the result is
        /// clamped at zero: a 100 by 80 area with stroke 4 gives a radius of 38.
        /// </summary>
        private double Radius => Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - StrokeThickness / 2);

        static Arc()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Arc),
                new FrameworkPropertyMetadata(typeof(Arc)));
        }
    }
}
