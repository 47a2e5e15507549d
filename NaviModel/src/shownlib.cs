/*
 * Keeps an on/off switch per name, created on first use as on, and flips one switch or all of them
 * together.
 */
using Alvetro.MGeodesy;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace NaviModel
{
    public class shownlib
    {
        /// <summary>
        /// Querying an unknown name adds it as on, so reads also grow the map.
        /// </summary>
        public bool enabled(string name)
        {
            return get(name).on;
        }

        public void toggle(string name)
        {
            get(name).toggle();
        }

        public void toggleall()
        {
            // Example: switches {on, off} give false, turning both off; with none on, all turn on;
            // an empty map is unchanged.
            var flag = !m.Any(k => k.Value.on);

            foreach (var kk in m)
                kk.Value.on = flag;
        }

        public void reset()
        {
            // After clearing, every name reads as on again until toggled.
            m.Clear();
        }

        Dictionary<string, entry> m = new Dictionary<string, entry>();

        class entry
        {
            public bool on;
            public void toggle()
            {
                on = ! on;
            }
        }

        entry get(string name)
        {
            entry ent;
            if (!m.TryGetValue(name, out ent))
            {
                ent = new entry();
                ent.on = true;
                m[name] = ent;
            }
            return ent;
        }
    }
}
