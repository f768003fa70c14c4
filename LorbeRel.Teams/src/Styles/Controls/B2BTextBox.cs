/*
 * Extends TextBox with four dependency properties that a control template can bind to: a watermark
 * string, a style for it, extra content and an error-visibility flag. It also clears the text when
 * Escape is pressed. The properties only store values, and nothing in this class reads them, so
 * their effect comes from the default style picked up through the overridden style key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorbeRel.Teams.Styles.Controls
{
    public class B2BTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty;
        public static readonly DependencyProperty WatermarkStyleProperty;
        public static readonly DependencyProperty AdditionalContentProperty;
        public static readonly DependencyProperty IsSingleControlErrorVisibleProperty;

        static B2BTextBox()
        {
            WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(B2BTextBox),
                new PropertyMetadata(string.Empty));

            WatermarkStyleProperty = DependencyProperty.Register("WatermarkStyle", typeof(Style), typeof(B2BTextBox));

            AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(B2BTextBox));

            IsSingleControlErrorVisibleProperty = DependencyProperty.Register("IsSingleControlErrorVisible", typeof(bool), typeof(B2BTextBox), new PropertyMetadata(false));

            // Makes WPF look up a default style keyed by this type rather than the plain TextBox
            // style, so the control can carry its own template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(B2BTextBox), new FrameworkPropertyMetadata(typeof(B2BTextBox)));
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public Style WatermarkStyle
        {
            get { return (Style)GetValue(WatermarkStyleProperty); }
            set { SetValue(WatermarkStyleProperty, value); }
        }

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }

        public bool IsSingleControlErrorVisible
        {
            get { return (bool)GetValue(IsSingleControlErrorVisibleProperty); }
            set { SetValue(IsSingleControlErrorVisibleProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys that an earlier handler already consumed are left alone. Marking Escape handled
            // stops the routed event from reaching handlers further up the tree, and the base
            // handler still runs.
            if (!e.Handled && e.Key == Key.Escape)
            {
                e.Handled = true;
                // Setting Text to empty raises TextChanged and pushes the empty value through any
                // binding on Text.
                Text = string.Empty;
            }
            base.OnKeyDown(e);
        }
    }
}
