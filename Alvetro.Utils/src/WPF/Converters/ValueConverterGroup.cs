using System;
using System.Globalization;
using System.Windows.Data;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils.WPF.Converters
{
    /// <summary>
    /// List of IValueConverters as single IValueConverter
    /// </summary>
    public class ValueConverterGroup : List<IValueConverter>, IValueConverter
    {
        /// <summary>
        /// Runs value through a list of converters
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converters run in list order, each output feeding the next, and all receive the same
            // targetType and parameter. An empty group returns the value unchanged.
            return this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        /// <summary>
        /// Convert Back is not supported and raises a NotImplementedException
        /// </summary>
        /// <param name="value">value (not used)</param>
        /// <param name="targetType">target type (not used)</param>
        /// <param name="parameter">parameter (not used)</param>
        /// <param name="culture">culture (not used)</param>
        /// <returns>none, it raises an exception</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that pushes a value back through this group will throw.
            throw new NotImplementedException();
        }
    }
}
