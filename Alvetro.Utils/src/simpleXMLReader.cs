/*
 * Builds a tree of simpleXMLTag nodes from XML text, with the reader itself as the root tag. Each
 * constructor only obtains the text, from a file, UTF-8 bytes or a stream, and passes it to
 * commonConstruct. That method scans tags with a regular expression and tracks the current tag:
 * opening tags add a child and descend, while closing tags set leaf content and climb back to the
 * parent.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Alvetro.Utils
{
    public class simpleXMLReader : simpleXMLTag
    {
        public simpleXMLReader(string fn)
            : base(null)
        {
            var fd = EFile.ReadAllText(fn, true, null);
            commonConstruct(fd);
        }

        public simpleXMLReader(string fn, bool expextXMLHDR = true)
            : base(null)
        {
            var fd = EFile.ReadAllText(fn, true, null);
            commonConstruct(fd, expextXMLHDR);
        }

        public simpleXMLReader(byte[] data, int offset, int count)
            : base(null)
        {
            // Bytes are decoded as UTF-8, and this overload always expects the XML header.
            string fd = Encoding.UTF8.GetString(data, offset, count);
            commonConstruct(fd);
        }

        public simpleXMLReader(Stream sr, bool expextXMLHDR = true)
            : base(null)
        {
            StreamReader str = new StreamReader(sr);
            var fd = str.ReadToEnd();
            commonConstruct(fd, expextXMLHDR);
        }

        private void commonConstruct(string s, bool expextXMLHDR = true)
        {
            if (s == null)
                return;
            // Group 1 is the text before a tag, group 2 the tag name with an optional leading "/",
            // and group 3 the rest of the tag, such as attributes.
            Regex r = new Regex("([^<]*)<(/?[^>\\s/]+)([^>]*)>");
            Regex p = new Regex("(([^=\\s]+)=(([^=\"]*)|(\"[^\"]*\"))(?:\\s+|$))+");
            Match m = null;
            simpleXMLTag ct = null;
            if (expextXMLHDR)
            {
                // When a header is expected, the first tag must be "?xml" or nothing is parsed;
                // the loop then continues from the next match, so the header never becomes a tag.
                m = r.Match(s);
                if (!m.Success)
                    return;
                if (m.Groups[2].Value != "?xml")
                    return;
            }
            while ((m = ((m == null) ? (r.Match(s)) : (m.NextMatch()))).Success)
            {
                if (m.Groups[2].Value[0] == '/')    // closing tag
                {
                    // A closing tag while no tag is open ends the scan.
                    if (ct == null)
                        break;
                    m.Groups[2].Value.TrimStart('/');
                    // Only leaf tags get content: "<a>hi</a>" gives a "hi", but in "<a><b/>x</a>"
                    // the "x" is dropped because a has a child.
                    if (ct.subTags.Count == 0)
                        ct.setContent(m.Groups[1].Value);
                    ct = ct.parent;
                }
                else
                {
                    if (ct == null)
                    {
                        // The first opening tag names the reader itself instead of adding a child.
                        ct = this;
                        this.setName(m.Groups[2].Value);
                    }
                    else
                    {
                        ct = ct.addTag(m.Groups[2].Value);
                    }
                    // A self-closing tag's "/" is left out, so its last attribute ends the text.
                    var prms = p.Match(m.Groups[3].Value.TrimEnd('/'));
                    if (prms.Success)
                    {
                        var pNames = prms.Groups[2].Captures;
                        var pPairs = prms.Groups[3].Captures;
                        for (int i = 0; i < pNames.Count; i++)
                        {
                            string sv = pPairs[i].Value;
                            // Quoted values lose their surrounding quotes, so x="1 2" stores 1 2;
                            // unquoted values are kept as matched.
                            if (sv.Length > 1 && sv[0] == '"' && sv[sv.Length - 1] == '"')
                                sv = sv.Substring(1, sv.Length - 2);
                            ct.setParam(pNames[i].Value, sv);
                        }
                    }
                    // A tag not ending in "/" stays current so later tags nest inside it; a
                    // self-closing tag such as <br/> returns to its parent at once.
                    if (!m.Groups[2].Value.EndsWith("/") && !m.Groups[3].Value.EndsWith("/"))
                        continue;
                    ct = ct.parent;
                }
            }
        }
    }
}
