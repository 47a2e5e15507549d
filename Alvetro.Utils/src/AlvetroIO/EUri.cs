using System;
using System.Collections.Generic;

namespace Alvetro.Utils.AlvetroIO
{
    /// <summary>
    /// Address of a port as AlvetroIO.CreatePort reads it: scheme://host:port/file?key=val&amp;...
    /// (com://COM3:115200/?Parity=Even, tcp://10.0.0.1:4001/, file:///C:/log.txt, http://host/page?x=1).
    /// </summary>
    public partial class EUri
    {
        public string Scheme;
        public string Host = "";
        /// <summary>-1 when the address names no port.</summary>
        public int Port = -1;
        /// <summary>The path after the host, without the leading '/' and without the parameters.</summary>
        public string File = "";
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        private string query = "";

        public EUri() { }

        public EUri(string scheme, string host)
        {
            Scheme = scheme;
            Host = host;
        }

        public EUri(string s)
        {
            int i = s.IndexOf("://", StringComparison.Ordinal);
            if (i < 0) throw new FormatException("No scheme in address: " + s);
            Scheme = s.Substring(0, i);
            string rest = s.Substring(i + 3);
            int q = rest.IndexOf('?');
            if (q >= 0)
            {
                query = rest.Substring(q + 1);
                rest = rest.Substring(0, q);
                foreach (string kv in query.Split('&'))
                {
                    if (kv.Length == 0) continue;
                    int e = kv.IndexOf('=');
                    if (e < 0) Parameters[Uri.UnescapeDataString(kv)] = "";
                    else Parameters[Uri.UnescapeDataString(kv.Substring(0, e))] = Uri.UnescapeDataString(kv.Substring(e + 1));
                }
            }
            int slash = rest.IndexOf('/');
            string authority = slash >= 0 ? rest.Substring(0, slash) : rest;
            File = slash >= 0 ? rest.Substring(slash + 1) : "";
            int colon = authority.LastIndexOf(':');
            if (colon >= 0 && int.TryParse(authority.Substring(colon + 1), out int p))
            {
                Port = p;
                authority = authority.Substring(0, colon);
            }
            Host = authority;
        }

        /// <summary>The port, or def when the address names none.</summary>
        public int port(int def)
        {
            return Port >= 0 ? Port : def;
        }

        public string FileAndParameters
        {
            get { return query.Length > 0 ? File + "?" + query : File; }
        }

        /// <summary>
        /// The local path of a file address: file:///C:/data/x.txt gives C:/data/x.txt,
        /// file://server/share/x.txt gives //server/share/x.txt.
        /// </summary>
        public static string UriToPath(EUri ur)
        {
            if (string.IsNullOrEmpty(ur.Host))
                return ur.File.Length > 1 && ur.File[1] == ':' ? ur.File : "/" + ur.File;
            return "//" + ur.Host + "/" + ur.File;
        }

        public override string ToString()
        {
            return Scheme + "://" + Host + (Port >= 0 ? ":" + Port : "") + "/" + FileAndParameters;
        }
    }
}
