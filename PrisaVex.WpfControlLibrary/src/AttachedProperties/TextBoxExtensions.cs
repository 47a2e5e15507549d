/*
 * Mirrors a TextBox's text into the TextboxTextChanged attached property on every edit. Setting
 * the property to a non-null string hooks TextChanged, and each change then writes Text back into
 * the property. That write re-runs the callback, which unhooks and rehooks the same handler, so
 * only one subscription remains.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrisaVex.WpfControlLibrary.AttachedProperties
{
    public static class TextBoxExtensions
    {
        public static readonly DependencyProperty TextboxTextChangedProperty =


        DependencyProperty.RegisterAttached("TextboxTextChanged", typeof(string), typeof(TextBoxExtensions),
            new FrameworkPropertyMetadata(TextboxTextChanged));

        public static object GetTextboxTextChanged(DependencyObject obj)
        {
            return obj.GetValue(TextboxTextChangedProperty);
        }

        public static void SetTextboxTextChanged(DependencyObject obj, string value)
        {
            obj.SetValue(TextboxTextChangedProperty, value);
        }

        static void TextboxTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                if (e.OldValue != null)
                {
                    textBox.TextChanged -= TextBox_TextChanged;
                }

                // Setting null stops the mirroring. An empty string is still non-null, so
                // mirroring keeps running.
                if (e.NewValue != null)
                {

                    textBox.TextChanged += TextBox_TextChanged;
                }
            }
        }

        private static void TextBox_TextChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            if (sender is TextBox textBox)
            {
                SetTextboxTextChanged(textBox, textBox.Text);
            }
        }
    }
}
