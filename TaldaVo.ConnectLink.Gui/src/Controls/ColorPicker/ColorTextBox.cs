/*
 * A hex color text box that accepts only '#', digits and a to f, and strips anything else while
 * the user types. It pushes its binding source only once the text reaches nine characters, such as
 * #80FF0000. Leaving the box without such a commit restores the text it had when focus arrived.
 */
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Gui.Controls.ColorPicker
{
    public class ColorTextBox : TextBox
    {
        private string mFocusText = string.Empty;

        private bool mTextSet;

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Remembers the text on entry; mTextSet records whether a full value was committed
            // during this focus.
            mTextSet = false;
            mFocusText = Text;
            base.OnGotKeyboardFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!mTextSet)
            {
                Text = mFocusText;
            }

            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Only the first character of each input is checked. A '#' is also refused when the
            // event's ControlText already holds one.
            var keyChar = e.Text.ToLowerInvariant()[0];
            if (keyChar != '#' && !char.IsDigit(keyChar) &&
                keyChar != 'a' && keyChar != 'b' && keyChar != 'c' && keyChar != 'd' && keyChar != 'e' && keyChar != 'f')
            {
                e.Handled = true;
            }
            else if (keyChar == '#' && e.ControlText.Contains("#"))
            {
                e.Handled = true;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Filters and commits only while the user is editing, so text set by the binding is
            // left alone.
            if (!IsKeyboardFocusWithin) return;

            var loweredText = Text.ToLowerInvariant();
            var sb = new StringBuilder(9);

            var correctionNeeded = false;
            var checkOffset = 0;

            foreach (var currentChar in loweredText)
            {
                // A character is dropped if it is a '#' after the first position or is not a hex
                // digit, and kept characters are uppercased; '#1a2z' becomes '#1A2'.
                if ((checkOffset > 0 && currentChar == '#') ||
                    (currentChar != '#' && !char.IsDigit(currentChar) &&
                    currentChar != 'a' && currentChar != 'b' && currentChar != 'c' && currentChar != 'd' && currentChar != 'e' && currentChar != 'f'))
                {
                    correctionNeeded = true;
                }
                else
                {
                    sb.Append(char.ToUpperInvariant(currentChar));
                }

                checkOffset++;
            }

            if (correctionNeeded)
            {
                // Assigning Text raises TextChanged again, and that pass sees only valid
                // characters.
                Text = sb.ToString();
            }
            else if (Text.Length == 9)
            {
                // Marks the value as committed so losing focus keeps it, then pushes the text to
                // the bound source explicitly.
                mTextSet = true;
                var bindingExpression = BindingOperations.GetBindingExpression(this, TextProperty);
                bindingExpression?.UpdateSource();
            }
        }
    }
}
