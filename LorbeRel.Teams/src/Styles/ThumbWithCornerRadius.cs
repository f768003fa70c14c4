/*
 * Adds a CornerRadius dependency property, defaulting to 0.0, to a Thumb so a template can bind to
 * it. The class itself never reads the value.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace LorbeRel.Teams.Styles
{
    public class ThumbWithCornerRadius : Thumb
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(double), typeof(ThumbWithCornerRadius), new PropertyMetadata(0.0));

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
