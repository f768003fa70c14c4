// Stand-in for Hardcodet.NotifyIcon.Wpf 1.0.8 (assembly Hardcodet.Wpf.TaskbarNotification), written
// from LorbeRel Teams' TrayIconView: the tray icon element that the view derives from in XAML. There is
// no notification area here, so a balloon tip shows as a plain popup with its title and message, and
// a left click on the element itself stands for a left click on the icon (TrayLeftMouseUp). The icon
// set from XAML (IconSource) is read from the application resource its image came from.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Icon = System.Drawing.Icon;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly Popup _balloon = new Popup {StaysOpen = true};
        private bool _isDisposed;

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon), new FrameworkPropertyMetadata(null, OnIconSourceChanged));

        public static readonly RoutedEvent TrayLeftMouseUpEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayLeftMouseUp), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public TaskbarIcon()
        {
            MouseLeftButtonUp += (sender, args) => RaiseEvent(new RoutedEventArgs(TrayLeftMouseUpEvent));
        }

        public event RoutedEventHandler TrayLeftMouseUp
        {
            add => AddHandler(TrayLeftMouseUpEvent, value);
            remove => RemoveHandler(TrayLeftMouseUpEvent, value);
        }

        public Icon Icon { get; set; }

        public ImageSource IconSource
        {
            get => (ImageSource) GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public Popup TrayPopupResolved { get; } = new Popup();

        /// <summary>
        /// Replaces a balloon still open. Does nothing once disposed.
        /// </summary>
        public void ShowBalloonTip(string title, string message, Icon customIcon, bool largeIcon)
        {
            if (_isDisposed)
            {
                return;
            }

            var text = new StackPanel();
            text.Children.Add(new TextBlock {Text = title, FontWeight = FontWeights.Bold});
            text.Children.Add(new TextBlock {Text = message});
            _balloon.Child = new Border
            {
                Background = SystemColors.InfoBrush,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8),
                Child = text
            };
            _balloon.IsOpen = true;
        }

        private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TaskbarIcon) d).Icon = e.NewValue is ImageSource source
                ? new Icon(Application.GetResourceStream(new Uri(source.ToString())).Stream)
                : null;
        }

        public void CloseBalloon()
        {
            _balloon.IsOpen = false;
        }

        public void Dispose()
        {
            _isDisposed = true;
            CloseBalloon();
            TrayPopupResolved.IsOpen = false;
        }
    }
}
