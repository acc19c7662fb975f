using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Internal.Uixml.ObjectModel;

namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// This class is responsible for validating text input based on <see cref="TextValidationType"/>.
    /// </summary>
    public static class TextValidation
    {
        /// <summary>
        /// This method determines if a character is valid to be entered based on the passed in validation method.
        /// </summary>
        /// <param name="existingText">The existing <see cref="TextBox"/> contents.</param>
        /// <param name="hitKey">The key that was hit.</param>
        /// <param name="validationMode">The type of text that the <see cref="TextBox"/> allows.</param>
        /// <returns>Flag representing whether the key is valid or not.</returns>
        public static bool IsValidCharacter(TextBox existingText, Key hitKey, TextValidationType validationMode)
        {
            // Control-modified keys, editing and navigation keys, and function keys pass before
            // any parsing, whatever the mode.
            if (IsValidOtherKey(hitKey))
                return true;

            switch(validationMode)
            {
                case TextValidationType.UnsignedInteger:
                    return IsValidUnsignedInteger(existingText, hitKey);
                case TextValidationType.Integer:
                    return IsValidInteger(existingText, hitKey);
                case TextValidationType.Double:
                    return IsValidDouble(existingText, hitKey);

            }

            // Any other mode falls back to unsigned-integer rules.
            return IsValidUnsignedInteger(existingText, hitKey);
        }

        /// <summary>
        /// Determines if a double is valid.
        /// </summary>
        private static bool IsValidDouble(TextBox textBox, Key key)
        {
            // The candidate text is the current text with the selection replaced by the pressed
            // key's character.
            String test = GetRequestedString(textBox, key);
            //This edge makes it OK if the user only enters a period... that's often used "as is"
            if (!ContainsDigit(test))
                test = test + "0";
            // double.TryParse uses the current culture, so which of ',' and '.' is accepted, and
            // as what, depends on it.
            return double.TryParse(test, out _);
        }

        /// <summary>
        /// Determines if a signed integer is valid or not.
        /// </summary>
        private static bool IsValidInteger(TextBox textBox, Key key)
        {
            String test = GetRequestedString(textBox, key);
            //This edge makes it OK if the user only enters a minus sign
            if (!ContainsDigit(test))
                test = test + "0";
            // The parse fails on overflow, so entry stops at the int range; typing a digit after
            // 2147483647 is rejected.
            return int.TryParse(test, out _);
        }

        /// <summary>
        /// Determines if an unsigned integer is valid or not.
        /// </summary>
        private static bool IsValidUnsignedInteger(TextBox textBox, Key key)
        {
            // No "0" is padded here, so a lone "-" or "." fails. Values above 4294967295 fail as
            // well.
            String test = GetRequestedString(textBox, key);
            return uint.TryParse(test, out _);
        }

        /// <summary>
        /// Determines if a string contains a digit or not.
        /// </summary>
        private static bool ContainsDigit(string s)
        {
            // Only ASCII 0-9 count; other Unicode digits do not.
            foreach (char c in s)
                if ('0' <= c && c <= '9')
                    return true;
            return false;
        }

        /// <summary>
        /// This method will retrieve a string based off of the <see cref="TextBox"/> state along with the next key that would be added to it.
        /// </summary>
        /// <param name="textBox">The textbox being queried.</param>
        /// <param name="key">The next key that would be added.</param>
        /// <returns>A string representing the <see cref="TextBox"/> contents with the added key.</returns>
        private static String GetRequestedString(TextBox textBox, Key key)
        {
            // The selection is removed before the insert, so SelectionStart marks the caret
            // position. Example: "123" with "2" selected, pressing 9, gives "193".
            String ret = textBox.Text;
            ret = ret.Remove(textBox.SelectionStart, textBox.SelectionLength);
            // With Shift, a top-row or punctuation key types a symbol, so it counts as a letter.
            // The keypad keys keep their characters.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && (key < Key.NumPad0 || key > Key.Divide))
                ret = ret.Insert(textBox.SelectionStart, "a");
            else if (key == Key.OemComma)
                ret = ret.Insert(textBox.SelectionStart, ",");
            else if (key == Key.Decimal || key == Key.OemPeriod)
                ret = ret.Insert(textBox.SelectionStart, ".");
            else if (key == Key.Subtract || key == Key.OemMinus)
                ret = ret.Insert(textBox.SelectionStart, "-");
            else if (key >= Key.D0 && key <= Key.D9)
            {
                // D0 through D9 are consecutive Key values, so the offset is the digit; the same
                // holds for NumPad0 through NumPad9.
                int digit = key - Key.D0;
                ret = ret.Insert(textBox.SelectionStart, digit.ToString());
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                int digit = key - Key.NumPad0;
                ret = ret.Insert(textBox.SelectionStart, digit.ToString());
            }
            else
            {
                // Any other key inserts a letter, which none of the numeric parses accept, so that
                // key is rejected.
                ret = ret.Insert(textBox.SelectionStart, "a");
            }
            return ret;
        }

        /// <summary>
        /// This function determines if a key that is not part of the standard alphanumeric a-z and 0-9 category is valid.
        /// </summary>
        /// <param name="key">The key to check the validity of.</param>
        /// <returns>A flag representing whether the key is valid.</returns>
        private static bool IsValidOtherKey(Key key)
        {
            // Check to see if the user is pressing the Control key.  The Control key 
            // allows us to check for Copy, Paste, etc.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                return true;

            // allow editing and navigation keys below the digits (except Space) and the function keys
            if ((key < Key.D0 && key != Key.Space) || (Key.F1 <= key && key <= Key.F24))
                return true;

            // Digits, letters, Space and OEM punctuation fall through to the parse checks.
            return false;
        }
    }
}
