using System;
using System.Globalization;
using System.Windows.Data;

namespace Alvetro.Utils.WPF.Converters
{
    /// <summary>
    /// Converts a string value: Value to uppercase, Convert Back to lowercase
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class UpperCaseConverter : IValueConverter  
    {
        /// <summary>
        /// Converts a string value to uppercase
        /// </summary>
        /// <param name="value">input value</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture info</param>
        /// <returns>string representation of the value in uppercase</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws here. Casing follows the current thread culture, not the culture
            // argument.
            return value.ToString().ToUpper();
        }

        /// <summary>
        /// Converts back from uppercase to lowercase
        /// </summary>
        /// <param name="value">input value (string with uppercase)</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture info</param>
        /// <returns>string representation of the value in lowercase</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Lowercases everything, so a round trip does not restore the original mixed casing.
            return value.ToString().ToLower();
        }   
    }
}
