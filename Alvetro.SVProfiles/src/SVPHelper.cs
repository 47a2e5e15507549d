/*
 * Static helpers that turn data source lists and timestamps into text and back. Timestamp parsing
 * tries the current culture first, and only then two fixed invariant formats whose time fields are
 * separated by dots.
 */
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System;

namespace Alvetro.SVProfiles
{
    public static class SVPHelper
    {
        public static string GetDataSourceNames(List<ISVPDataSource> dataSourceList)
        {
            StringBuilder dataSourceString = new StringBuilder();
            foreach(ISVPDataSource dataSource in dataSourceList)
            {
                dataSourceString.Append(dataSource.SourceName).Append(";");
            }
            // TrimEnd drops the separator after the last name; an empty list yields an empty
            // string.
            return dataSourceString.ToString().TrimEnd(';');
        }

        public static string GetDateTimeFormatString()
        {
            // In a .NET custom format the slash is the date separator and is replaced by the
            // culture's own separator when formatting.
            return "yyyy/MM/dd HH:mm:ss";
        }

        public static bool TryParseDtmDateTimeString(string dateTimeString, out DateTime dateTime)
        {
            bool success = DateTime.TryParse(dateTimeString, out dateTime);
            if(success)
            {
                // We could parse to a datetime with the current CultureInfo
                return true;
            }

            string[] dtmFormats = {
                "yyyy-MM-dd HH.mm.ss.fff",
                "yyyy-MM-dd HH.mm.ss"
            };

            
            // Reached only when culture parsing fails; the result is treated as local time, and
            // the milliseconds part is optional.
            success = DateTime.TryParseExact(dateTimeString, dtmFormats, CultureInfo.InvariantCulture, 
                DateTimeStyles.AssumeLocal, out dateTime);

            if(success)
            {
                return true;
            }

            return false;
        }
    }
}
