/*
 * Shows a fixed-length string as a row of one-character boxes and keeps them in step with a single
 * Text value. Changing NumOfChars builds one CharHolder per position into SeparateChars, and each
 * holder reads and writes its own slot of the parent's Text, padding gaps with EmptyChar. Every
 * write to Text passes through OnTextChanged, which raises a TheChar change on every holder so all
 * boxes refresh. A successful edit then moves focus forward by the number of characters written.
 * Keyboard handlers move focus between neighbouring boxes and keep each box's text fully selected,
 * so typing replaces it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalnoTro.Utils;

namespace LorbeRel.Teams.Styles.Controls
{
    /// <summary>
    /// Interaction logic for SeparateCharsTextBox.xaml
    /// </summary>
    public partial class SeparateCharsTextBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Two-way by default, so edits made in the boxes flow back to whatever Text is bound to;
        /// each change runs OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(SeparateCharsTextBox),
                    new FrameworkPropertyMetadata("",
                        (d, e) => OnTextChanged(d, e)) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Changing the count rebuilds SeparateChars from scratch, so existing holders are replaced
        /// rather than resized.
        /// </summary>
        public static readonly DependencyProperty NumOfCharsProperty =
            DependencyProperty.Register("NumOfChars", typeof(int), typeof(SeparateCharsTextBox),
                new FrameworkPropertyMetadata(0,
                    (d, e) => OnNumOfCharsChanged(d, e)));

        /// <summary>
        /// Character stored in Text for a position that has no input; holders show it as an empty
        /// box.
        /// </summary>
        public static readonly DependencyProperty EmptyCharProperty =
            DependencyProperty.Register("EmptyChar", typeof(char), typeof(SeparateCharsTextBox));

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            // Null is read as empty, so holders can compare lengths and index into Text without a
            // null check.
            get { return (string)GetValue(TextProperty) ?? string.Empty; }
            set { SetValue(TextProperty, value); }
        }

        public int NumOfChars
        {
            get { return (int)GetValue(NumOfCharsProperty); }
            set { SetValue(NumOfCharsProperty, value); }
        }

        public char EmptyChar
        {
            get { return (char)GetValue(EmptyCharProperty); }
            set { SetValue(EmptyCharProperty, value); }
        }

        private CharHolder[] _separateChars;
        /// <summary>
        /// Plain property with change notification rather than a dependency property; the setter
        /// raises PropertyChanged only when a different array is assigned.
        /// </summary>
        public CharHolder[] SeparateChars
        {
            get { return _separateChars; }
            private set
            {
                if (_separateChars == value) return;
                _separateChars = value;
                OnPropertyChanged();
            }
        }

        public SeparateCharsTextBox()
        {
            InitializeComponent();
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An index past the last box is clamped to NumOfChars - 1, so filling the final box (index
        /// 4 with 4 boxes) keeps focus on the last box. If no container exists for the index,
        /// nothing gets focus.
        /// </summary>
        private void JumpToTextBoxIndex(int index)
        {
            var container = TheItemsControl.ItemContainerGenerator.ContainerFromIndex(index < NumOfChars ? index : NumOfChars - 1);
            GetFirstFocusableDescendant(container)?.Focus();
        }

        private void TextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Gives the first box initial focus as soon as it loads.
            if (sender is TextBox tb && tb.DataContext is CharHolder ch && ch.CharIndex == 0)
            {
                tb.Focus();
            }
        }

        private void TextBox_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectAll(sender);
        }

        private void TextBox_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void TextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is TextBox tb))
            {
                return;
            }

            // Right moves forward from any box but the last.
            if (!IsLast(tb) && e.Key == Key.Right)
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }

            // The first box has no previous box, so Left and Backspace are left to the TextBox
            // itself.
            if (IsFirst(tb))
            {
                return;
            }

            // && binds tighter than ||, so Left always moves back, while Backspace moves back only
            // when the box is already empty.
            if (e.Key == Key.Left || tb.Text.Length == 0 && e.Key == Key.Back)
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
        }

        private bool IsLast(TextBox tb)
        {
            return tb.DataContext is CharHolder ch && ch.CharIndex == NumOfChars - 1;
        }

        private static bool IsFirst(TextBox tb)
        {
            return tb.DataContext is CharHolder ch && ch.CharIndex == 0;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SeparateCharsTextBox theControl))
            {
                return;
            }

            // Any Text change can affect any position, for example a middle replacement or a new
            // value from a binding, so every holder raises a TheChar change.
            theControl.SeparateChars?.Apply(c => c.OnPropertyChanged(nameof(CharHolder.TheChar)));

            // Clearing the whole text sends focus back to the first box.
            if (string.IsNullOrEmpty((string)e.NewValue))
            {
                theControl.JumpToTextBoxIndex(0);
            }
        }

        private static void OnNumOfCharsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SeparateCharsTextBox theControl) ||
                !(e.NewValue is int numOfChars))
            {
                return;
            }

            // A count of 0 gives an empty array and therefore no boxes.
            var charsArray = new CharHolder[numOfChars];

            for (var i = 0; i < numOfChars; i++)
            {
                charsArray[i] = new CharHolder(i, theControl);
            }

            theControl.SeparateChars = charsArray;
        }

        private static UIElement GetFirstFocusableDescendant(DependencyObject parent)
        {
            if (parent == null)
            {
                return null;
            }

            // Depth-first pre-order search: a focusable child wins over its own descendants, and
            // an earlier child branch wins over later siblings.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is UIElement control && control.Focusable)
                {
                    return control;
                }

                var returnedControl = GetFirstFocusableDescendant(child);
                if (returnedControl != null)
                {
                    return returnedControl;
                }
            }

            return null;
        }

        private static void SelectAll(object sender)
        {
            // Selecting only when nothing is selected ends the loop, because SelectAll raises
            // SelectionChanged again but SelectionLength is then non-zero. Keeping the single
            // character selected makes a keystroke replace it.
            if (sender is TextBox tb && tb.SelectionLength == 0 && tb.Text.Length > 0)
            {
                tb.SelectAll();
            }
        }

        /// <summary>
        /// View model for one box; it stores no character of its own and reads and writes its slot
        /// in the parent's Text.
        /// </summary>
        public class CharHolder : INotifyPropertyChanged
        {
            private readonly SeparateCharsTextBox _parent;

            public CharHolder(int charIndex, SeparateCharsTextBox parent)
            {
                CharIndex = charIndex;
                _parent = parent;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public int CharIndex { get; }

            public string TheChar
            {
                get
                {
                    // Positions beyond the current Text, such as index 3 when Text is "ab", show
                    // as empty.
                    if (_parent.Text.Length <= CharIndex)
                    {
                        return "";
                    }

                    var value = _parent.Text[CharIndex];
                    // Padding characters also show as an empty box.
                    if (value == _parent.EmptyChar)
                    {
                        return "";
                    }

                    return value.ToString();
                }
                set
                {
                    // After FixValue the value is never empty, so each branch below writes at
                    // least one character.
                    value = FixValue(value);
                    if (CharIndex >= _parent.Text.Length)
                    {
                        AppendValue(value);
                    }
                    else if (CharIndex + value.Length < _parent.Text.Length)
                    {
                        ReplaceInTheMiddle(value);
                    }
                    else
                    {
                        ReplaceAtTheEnd(value);
                    }

                    // Clearing writes EmptyChar, which reads back as "", so focus stays in place;
                    // otherwise focus moves past the characters written.
                    if (HasValueSuccessfullyApplied(value))
                    {
                        _parent.JumpToTextBoxIndex(CharIndex + value.Length);
                    }
                }
            }

            private string FixValue(string value)
            {
                // Emptying a box stores EmptyChar, so the characters after it keep their
                // positions.
                if (string.IsNullOrEmpty(value))
                {
                    return _parent.EmptyChar.ToString();
                }

                // Text longer than the remaining boxes is cut: with NumOfChars 4 at index 2, "xyz"
                // becomes "xy".
                if (CharIndex + value.Length > _parent.NumOfChars)
                {
                    return value.Substring(0, _parent.NumOfChars - CharIndex);
                }

                return value;
            }

            private void AppendValue(string value)
            {
                // Fills the gap between the end of Text and this slot: Text "ab", index 3, value
                // "x", with EmptyChar '_', gives "ab_x".
                var spaces = new string(_parent.EmptyChar, CharIndex - _parent.Text.Length);
                _parent.Text += spaces + value;
            }

            private void ReplaceInTheMiddle(string value)
            {
                // Example: Text "abcd", index 1, value "x" gives "a" + "x" + "cd" = "axcd".
                _parent.Text =
                    _parent.Text.Substring(0, CharIndex) +
                    value +
                    _parent.Text.Substring(CharIndex + value.Length);
            }

            private void ReplaceAtTheEnd(string value)
            {
                // Reached when the value reaches or passes the end of Text: Text "abcd", index 2,
                // value "xy" gives "abxy".
                _parent.Text = _parent.Text.Substring(0, CharIndex) + value;
            }

            private bool HasValueSuccessfullyApplied(string value)
            {
                // Reads back through the getter after Text has changed and compares the first
                // character, ignoring case.
                return TheChar.Length == 1 && char.ToUpper(TheChar[0]) == char.ToUpper(value[0]);
            }
        }
    }
}
