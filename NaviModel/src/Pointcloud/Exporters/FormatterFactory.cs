/*
 * Turns the text tokens of an export format string into formatters that each write one piece of an
 * output line. A token in angle brackets, such as "<comma>", becomes a fixed separator string. A
 * token in braces, such as "{Depth,3}", becomes a formatter that prints one attribute of a point
 * array with a set number of decimals. A token that cannot be read becomes a formatter that writes
 * nothing. PointWriterAscii calls the factory methods once per token and joins their outputs into
 * each line.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.Pointcloud.Exporters
{
    public class FormatterFactory
    {
        /// <summary>
        /// Angle brackets wrap a separator token. PointWriterAscii splits format strings on the
        /// start characters and puts them back before calling the factory.
        /// </summary>
        public static string SeperatorStartChar { get { return "<"; } }
        public static string SeperatorEndChar { get { return ">"; } }

        /// <summary>
        /// Braces wrap an attribute token of the form "{name,decimals}".
        /// </summary>
        public static string AttributteStartChar { get { return "{"; } }
        public static string AttributteEndChar { get { return "}"; } }

        /// <summary>
        /// Keys keep their brackets and are lowercase. CreateSeparator lowercases its input before
        /// the lookup, so "&lt;TAB&gt;" also finds the tab.
        /// </summary>
        public static Dictionary<string, string> SeparatorSelectionDictionary = new Dictionary<string, string>()
        {
            {"<comma>",","},
            {"<semicolon>",";" },
            {"<space>"," " },
            {"<tab>","\t" }
        };

        public static IFormatter CreateSeparator(string identifierString)
        {
            // Removes every space, not just the outer ones, so "< comma >" becomes "<comma>"
            // before the bracket checks and the lookup.
            var cleanedString = identifierString.Trim().Replace(" ", "");
            string separatorValue;
            if (cleanedString.StartsWith(SeperatorStartChar)
                && cleanedString.EndsWith(SeperatorEndChar)
                && SeparatorSelectionDictionary.TryGetValue(cleanedString.ToLowerInvariant(), out separatorValue))
            {
                return new StringSeparator(separatorValue);
            }

            // An unknown or unbracketed token gets a formatter that writes an empty string, so it
            // simply drops out of the line without raising an error.
            return new NullFormatter();
        }

        public static IFormatter CreateAttributeFormatter(string identifierString, IPointProvider pointProvider)
        {
            // Only outer whitespace is removed here; AttributeFormatter splits and trims the inner
            // parts.
            var trimmedString = identifierString.Trim();
            if (trimmedString.StartsWith(AttributteStartChar) && trimmedString.EndsWith(AttributteEndChar))
            {
                return new AttributeFormatter(trimmedString, pointProvider);
            }

            return new NullFormatter();
        }

        /// <summary>
        /// Placeholder in a formatter chain that contributes an empty string for any point.
        /// </summary>
        public class NullFormatter : IFormatter
        {
            public string WriteElement(double[] attributeArray)
            {
                return string.Empty;
            }
        }

        public class StringSeparator : IFormatter
        {
            private readonly string _separatorString;
            public StringSeparator(string separatorString)
            {
                // Whitespace-only separators are kept unchanged because trimming would turn " "
                // and "\t" into empty strings.
                _separatorString = string.IsNullOrWhiteSpace(separatorString) ? separatorString : separatorString.Trim();
            }            
            public string WriteElement(double[] attributeArray)
            {
                return _separatorString;
            }
        }

        public class AttributeFormatter : IFormatter
        {
            #region VARIABLES

            private string _attributeName;
            private int _attributeIndex;
            private string _decimalFormatter;

            #endregion

            #region FUNCTIONS

            public AttributeFormatter(string identifierString, IPointProvider pointProvider)
            {
                if(!identifierString.StartsWith(AttributteStartChar))
                {
                    return;
                }

                if (!identifierString.EndsWith(AttributteEndChar))
                {
                    return;
                }

                // Strips every brace and splits on commas, dropping empty pieces, so "{Depth,3}"
                // gives ["Depth", "3"].
                var strSplittedElements = identifierString.Trim().
                    Replace(AttributteStartChar, "").
                    Replace(AttributteEndChar, "").
                    Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // Any other shape, such as "{Depth}" or "{Depth,3,x}", leaves the index at -1, so
                // WriteElement returns an empty string for every point.
                if (strSplittedElements.Length != 2)
                {
                    _attributeIndex = -1;
                    _attributeName = string.Empty;
                    _decimalFormatter = "F2";
                    return;
                }

                _attributeName = strSplittedElements[0].Trim();
                // The decimal count is appended to "F", so "3" becomes the fixed-point format
                // "F3".
                _decimalFormatter = "F" + strSplittedElements[1].Trim();

                var attribArray = pointProvider.AttributeNameList;
                var attribCount = attribArray.Count;

                // The first case-insensitive match wins, so "depth" finds "Depth". If the name is
                // not in the provider's list, the index stays -1 and nothing is written.
                _attributeIndex = -1;
                //Case-Insensitive Search for attribute index
                for (int i = 0; i < attribCount; i++)
                {
                    if (string.Equals(attribArray[i], _attributeName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _attributeIndex = i;
                        break;
                    }
                }
            }

            public string WriteElement(double[] attributeArray)
            {
                if(_attributeIndex < 0)
                {
                    return string.Empty;
                }

                // The index points into the provider's attribute order, so the point array must
                // follow AttributeNameList. Invariant culture always prints '.' as the decimal
                // mark, so 12.3456 with "F2" gives "12.35".
                return attributeArray[_attributeIndex].ToString(_decimalFormatter, System.Globalization.CultureInfo.InvariantCulture);
            }

            #endregion
        }
    }

    public class AttributeFormatter : IFormatter
    {
        #region VARIABLES

        private string _formatStr = "F2";

        private string _attributeName = string.Empty;
        private int _attributeIndex = -1;

        #endregion

        #region FUNCTIONS

        private AttributeFormatter(string formatString, List<string> attributeNames)
        {
        }
        
        #endregion

        #region PUBLICS
        public string WriteElement(double[] attributeArray)
        {
            return attributeArray[_attributeIndex].ToString(_formatStr, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
    
    public class SeparatorFormatter : IFormatter
    {
        #region VARIABLES

        private string _formatString = ";";

        #endregion

        #region FUNCTIONS

        private SeparatorFormatter(string formatString)
        {
        }
        
        #endregion

        #region PUBLICS

        public string WriteElement(double[] attributeArray)
        {
            return _formatString;
        }

        #endregion
    }
}
