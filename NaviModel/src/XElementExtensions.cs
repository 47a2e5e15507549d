/*
 * Extension helpers that read typed values from XML configuration elements by a slash-separated
 * path. Each segment before the last selects the first child element whose local name matches,
 * ignoring case. The last segment is looked up first as a child element's text and then as an
 * attribute, so an element wins over an attribute of the same name. The typed readers all use the
 * same private string lookup. getElement walks the path the same way but returns the element
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NaviModel
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Any failure ends in the same "not found" exception, whether the value is missing (a null
        /// reaching Parse) or malformed. NumberStyles.Any with the invariant culture accepts
        /// surrounding spaces, a sign and thousands separators such as "1,000".
        /// </summary>
        public static int getAttributeInt(this XElement e, string path)
        {
            try
            {
                return int.Parse(getStringFromPath(e, path), NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            throw new Exception("Error in xml. " + path + " was not found in " + e.Name + ".");
        }

        public static double getAttributeDouble(this XElement e, string path)
        {
            try
            {
                return double.Parse(getStringFromPath(e, path), NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            throw new Exception("Error in xml. " + path + " was not found in " + e.Name + ".");
        }

        public static string getAttributeString(this XElement e, string path)
        {
            return getStringFromPath(e, path);
        }

        /// <summary>
        /// Only "yes" or "true", in any letter case, give true; any other text, such as "1", gives
        /// false. A missing value reaches ToLower as null.
        /// </summary>
        public static bool getAttributeBool(this XElement e, string path)
        {
            string boolstr = getStringFromPath(e, path).ToLower();
            if (boolstr == "yes")
                return true;
            if (boolstr == "true")
                return true;
            return false;
        }

        /// <summary>
        /// Newlines and tabs become spaces, and empty pieces are dropped, so "1  2\n3" yields 1, 2,
        /// 3. The result is a lazy sequence, so Int32.Parse runs only when the caller enumerates
        /// it.
        /// </summary>
        public static IEnumerable<int> getIntegerList(this XElement e, string path)
        {
            string removedspace = getStringFromPath(e, path);

            try
            {
                return removedspace
                    .Replace('\n', ' ')
                    .Replace('\t', ' ')
                    .Split(' ')
                    .Where(x => x.Trim() != "")
                    .Select(x => Int32.Parse(x));
            }
            catch (Exception)
            {
            }
            throw new Exception("Could not extract list of integers from element " + e.Name);
        }

        /// <summary>
        /// Recurses on the text after the first slash, so "Shape/path" reads path inside the Shape
        /// child. A slash at index 0 is not treated as a separator. Returns null when nothing
        /// matches.
        /// </summary>
        static string getStringFromPath(XElement e, string path)
        {
            int indslash = path.IndexOf('/');
            if (indslash > 0)
            {
                string firstpart = path.Substring(0, indslash);
                // The intermediate element is resolved with required set to true, so a missing
                // middle segment throws rather than returning null.
                return getStringFromPath(e.getElement(firstpart), path.Substring(indslash + 1));
            }

            var i = e.Elements().FirstOrDefault(x => x.Name.LocalName.Equals(path, StringComparison.CurrentCultureIgnoreCase));
            if (i != null)
                return i.Value;

            var f = e.Attributes().FirstOrDefault(x => x.Name.LocalName.Equals(path, StringComparison.CurrentCultureIgnoreCase));
            if (f != null)
                return f.Value;
            return null;
        }

        /// <summary>
        /// With required set to false, a missing element gives null. The null-conditional call then
        /// lets deeper segments pass that null along instead of searching.
        /// </summary>
        public static XElement getElement(this XElement e, string path, bool required = true)
        {
            int indslash = path.IndexOf('/');
            if (indslash > 0)
            {
                string firstpart = path.Substring(0, indslash);
                return getElement(getElement(e, firstpart, required), path.Substring(indslash + 1), required);
            }
            var elem = e?.Elements().FirstOrDefault(x => x.Name.LocalName.Equals(path, StringComparison.CurrentCultureIgnoreCase));
            if (elem == null & required)
                throw new Exception(path + " element not found in element " + e.Name);
            return elem;
        }

        /// <summary>
        /// Unlike the other lookups, this one uses XElement.Attribute, which matches the name
        /// exactly and case-sensitively.
        /// </summary>
        static XAttribute getAttribute(XElement e, string name)
        {
            var a = e.Attribute(name);
            if (a == null)
                throw new Exception(name + " attibute not found on element " + e.Name);
            return a;
        }

        /// <summary>
        /// Streams the element through an XmlReader into xmlDoc, so the returned node belongs to
        /// xmlDoc but is not inserted into it.
        /// </summary>
        public static XmlElement ToXmlElement(this XElement element, XmlDocument xmlDoc)
        {
            using (var reader = element.CreateReader())
                return xmlDoc.ReadNode(reader) as XmlElement;
        }

    }
}
