using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace SelroNor
{
    public partial class AutoForm
    {
        // The texts last entered per caption and descriptions, for asks that want them remembered.
        private static readonly Dictionary<string, List<string>> recentStrings = new Dictionary<string, List<string>>();

        /// <summary>
        /// Asks for one text per input (its description, its default) under an optional message.
        /// Returns them in order, or null on cancel. With remember, the texts entered last time for
        /// the same caption and descriptions are offered instead of the defaults.
        /// </summary>
        public static List<string> GetStringsFromUser(string message, string caption, List<EUtil.InputVar> inputs, bool remember)
        {
            var h = new StringsHost(message, inputs);
            string key = caption + "\n" + string.Join("\n", inputs.Select(k => k.sDescription));
            List<string> last;
            if (remember && recentStrings.TryGetValue(key, out last) && last.Count == h.values.Count)
                h.values = new List<string>(last);
            using (var f = new AutoForm(h, caption))
            {
                if (!f.ShowDialog())
                    return null;
            }
            if (remember)
                recentStrings[key] = new List<string>(h.values);
            return h.values;
        }

        private class StringsHost : Host
        {
            private readonly string message;
            private readonly List<string> names;
            public List<string> values;

            public StringsHost(string message, List<EUtil.InputVar> inputs)
            {
                this.message = message;
                names = inputs.Select(k => k.sDescription).ToList();
                values = inputs.Select(k => k.sDefaultValue ?? "").ToList();
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                if (message != null)
                    v.Label(message);
                for (int i = 0; i < names.Count; i++)
                {
                    string s = values[i];
                    v.String(names[i], ref s);
                    values[i] = s;
                }
            }
        }
    }
}
