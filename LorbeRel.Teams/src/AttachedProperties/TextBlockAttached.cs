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
        /// Switching to true on a TextBlock attaches the handlers, switching to false detaches
        /// them. They are detached first, so true set again never attaches them twice.
        /// </summary>
        private static void CenterBaselineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBlock textBlock)
            {
                StopWatchingText(textBlock, System.EventArgs.Empty);
                textBlock.Loaded -= WatchText;
                textBlock.Unloaded -= StopWatchingText;
                if ((bool) e.NewValue)
                {
                    // Setting Text rebuilds the inlines, so alignment is reapplied after each Text
                    // change and again on Loaded. The shared descriptor holds every watched
                    // TextBlock, so an unloaded one is let go and watched again when loaded.
                    WatchText(textBlock, System.EventArgs.Empty);
                    textBlock.Loaded += WatchText;
                    textBlock.Unloaded += StopWatchingText;
                }
            }
        }

        private static void WatchText(object sender, System.EventArgs e)
        {
            CenterAllInlines(sender, e);
            TextBlockTextChangedDescriptor.RemoveValueChanged(sender, CenterAllInlines);
            TextBlockTextChangedDescriptor.AddValueChanged(sender, CenterAllInlines);
        }

        private static void StopWatchingText(object sender, System.EventArgs e) =>
            TextBlockTextChangedDescriptor.RemoveValueChanged(sender, CenterAllInlines);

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
