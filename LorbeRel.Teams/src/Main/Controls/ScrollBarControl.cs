using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LorbeRel.Teams.Main.Controls
{
    /// <summary>
    /// A vertical scroll bar for a ScrollViewer whose own bars are hidden: it follows the Target's
    /// offset and extent, scrolls the Target when moved, and is hidden while there is nothing to
    /// scroll.
    /// </summary>
    public class ScrollBarControl : ScrollBar
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(ScrollViewer), typeof(ScrollBarControl),
                new PropertyMetadata(null, OnTargetChanged));

        public ScrollBarControl()
        {
            Orientation = Orientation.Vertical;
            Visibility = Visibility.Collapsed;
            Scroll += (sender, args) => Target?.ScrollToVerticalOffset(Value);
        }

        public ScrollViewer Target
        {
            get => (ScrollViewer) GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollBar = (ScrollBarControl) d;
            if (e.OldValue is ScrollViewer oldTarget)
            {
                oldTarget.ScrollChanged -= scrollBar.OnTargetScrollChanged;
            }

            if (e.NewValue is ScrollViewer newTarget)
            {
                newTarget.ScrollChanged += scrollBar.OnTargetScrollChanged;
            }
        }

        private void OnTargetScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            Maximum = Target.ScrollableHeight;
            ViewportSize = Target.ViewportHeight;
            Value = Target.VerticalOffset;
            Visibility = Target.ScrollableHeight > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
