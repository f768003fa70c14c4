using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LorbeRel.Teams.General.Converters
{
    /// <summary>
    /// True shows the element; anything else collapses it.
    /// </summary>
    public class SwitchVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The converter keeps no state, so every binding can share this one instance.
        /// </summary>
        public static readonly SwitchVisibilityConverter Instance = new SwitchVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible converts back to true; Collapsed, Hidden or a value that is not a
            // Visibility gives false.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
