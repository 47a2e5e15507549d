using System.Collections.Generic;

namespace SelroNor.Forms.AlvetroIO
{
    /// <summary>
    /// Named server sources registered while a server selection is open (for example a video
    /// monitor that serves frames); the selection window lists their names.
    /// </summary>
    public static class ServerSourcesManager
    {
        private static readonly Dictionary<string, object> sources = new Dictionary<string, object>();

        public static IEnumerable<string> SourceNames
        {
            get { lock (sources) return new List<string>(sources.Keys); }
        }

        public static void addSource(string name, object source)
        {
            lock (sources) sources[name] = source;
        }

        public static void removeSource(string name)
        {
            lock (sources) sources.Remove(name);
        }
    }
}
