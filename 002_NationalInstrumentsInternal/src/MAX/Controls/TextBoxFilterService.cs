using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Internal.Uixml.ObjectModel;

namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// This class houses attached properties to be used with <see cref="System.Windows.Controls.TextBox"/> controls.  
    /// This provides validation so that each type of text box will not have to add their own validation handling.
    /// </summary>
    public static class TextBoxFilterService
    {
        /// <summary>
        /// Attached filter: setting it on a TextBox hooks KeyDown, so a key whose resulting text
        /// would not parse for the chosen TextValidationType is marked handled.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.RegisterAttached("Filter", typeof(TextValidationType), typeof(TextBoxFilterService), new PropertyMetadata(OnFilterChanged));

        public static TextValidationType GetFilter(DependencyObject d)
        {
            return (TextValidationType)d.GetValue(FilterProperty);
        }

        public static void SetFilter(DependencyObject d, TextValidationType value)
        {
            d.SetValue(FilterProperty, value);
        }

        private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //Hook up events for the TextBox.
            TextBox textbox = d as TextBox;
            // Old and new values are always enum values, so the handler is removed and then added.
            // This keeps exactly one subscription however often the filter changes; removing a
            // handler that was never added does nothing.
            if (e.OldValue is TextValidationType)
                textbox.KeyDown -= textBox_KeyDown;
            if (e.NewValue is TextValidationType)
                textbox.KeyDown += textBox_KeyDown;
        }

        /// <summary>
        /// This will make sure that the key that was entered is valid for the textbox.
        /// </summary>
        private static void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextValidationType filter = GetFilter((DependencyObject)sender);
            TextBox t = sender as TextBox;
            if (t == null)
                t = e.OriginalSource as TextBox;
            // Handled is true exactly when the key is rejected.
            e.Handled = !TextValidation.IsValidCharacter(t, e.Key, filter);
        }
    }
}
