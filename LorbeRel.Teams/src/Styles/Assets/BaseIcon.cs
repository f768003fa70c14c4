/*
 * Gives derived user controls a bindable ForegroundFill brush that defaults to white.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace LorbeRel.Teams.Styles.Assets
{
    public class BaseIcon : UserControl
    {
        /// <summary>
        /// The default brush is created once in the metadata and is shared by every instance that
        /// sets no brush of its own.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ForegroundFillProperty =
            System.Windows.DependencyProperty.Register("ForegroundFill", typeof(SolidColorBrush), typeof(BaseIcon),
                new System.Windows.PropertyMetadata(new SolidColorBrush(Colors.White)));
        public SolidColorBrush ForegroundFill
        {
            get => (SolidColorBrush) GetValue(ForegroundFillProperty);
            set => SetValue(ForegroundFillProperty, value);
        }
    }
}
