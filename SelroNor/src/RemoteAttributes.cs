namespace SelroNor
{
    /// <summary>
    /// A remote (live) string value may carry attributes after its first '{' ("on{state=good}": value
    /// "on", attributes "{state=good}"), as the program's project states read them.
    /// </summary>
    public static class RemoteAttributes
    {
        public static string getValueString(string raw)
        {
            int p = raw.IndexOf('{');
            return p >= 0 ? raw.Substring(0, p) : raw;
        }

        public static string getAttributesOfRawString(string raw)
        {
            int p = raw.IndexOf('{');
            return p >= 0 ? raw.Substring(p) : "";
        }
    }
}
