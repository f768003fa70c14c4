using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace LorbeRel.Teams.AttachedProperties
{
    public static class TextBlockAttached
    {
        /// <summary>
        /// Registered with Inherits, so setting it on a container reaches every descendant
        /// TextBlock.
        /// </summary>
        public static readonly DependencyProperty CenterBaselineProperty =
            DependencyProperty.RegisterAttached("CenterBaseline",
                typeof(bool), typeof(TextBlockAttached),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.Inherits, CenterBaselineChanged));

        public static bool GetCenterBaseline(DependencyObject obj)
        {
            return (bool) obj.GetValue(CenterBaselineProperty);
        }

        public static void SetCenterBaseline(DependencyObject obj, bool value)
        {
            obj.SetValue(CenterBaselineProperty, value);
        }

        /// <summary>
        /// Only switching to true on a TextBlock attaches the handlers.
        /// </summary>
        private static void CenterBaselineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                if (d is TextBlock textBlock)
                {
                    CenterAllInlines(textBlock, System.EventArgs.Empty);
                    // Setting Text rebuilds the inlines, so alignment is reapplied after each Text
                    // change and again on Loaded.
                    TextBlockTextChangedDescriptor.AddValueChanged(textBlock, CenterAllInlines);
                    textBlock.Loaded += CenterAllInlines;
                }
            }
        }

        /// <summary>
        /// One shared descriptor is used to watch Text on every TextBlock.
        /// </summary>
        private static readonly System.ComponentModel.DependencyPropertyDescriptor
            TextBlockTextChangedDescriptor
                = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty,
                    typeof(TextBlock));

        private static void CenterAllInlines(object sender, System.EventArgs e)
        {
            if (sender is TextBlock textBlock)
            {
                textBlock.Inlines.Apply(i => i.BaselineAlignment = BaselineAlignment.Center);
                textBlock.FlowDirection = textBlock.FlowDirection; //Hackish: forces re-evaluation
            }
        }
    }
}
