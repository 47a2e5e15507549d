/*
 * Stores integers through Recent's string store, written and parsed in the invariant culture; a
 * missing or unparsable value yields defaultValue.
 */
using System.Globalization;

namespace Alvetro.Utils
{
    public static partial class Recent
    {
        public static int getInt(string key, int defaultValue)
        {
            string s = getString(key, null);
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public static void setInt(string key, int value)
        {
            setString(key, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
