using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Alvetro.Common.AlertCenter;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    internal abstract class FrameXMLParser
    {
        #region Protected Methods
        /// <summary>
        /// Throws ArgumentException, after raising an alert, when the child text holds any letter
        /// or is not a number in invariant culture without thousands separators, so "1,5" style
        /// input is rejected.
        /// </summary>
        protected static double GetDouble(XmlNode node, string childNodeName)
        {
            var type = node.Name;
            var inputString = node.SelectSingleNode(childNodeName).InnerText;

            // Letters are rejected first because NumberStyles.Any would otherwise accept forms
            // such as exponents, currency or "Infinity".
            if (inputString.Any(letter => Char.IsLetter(letter)))
            {
                AlarmAndThrow(type, inputString, "Decimal number");
            }

            if (double.TryParse(inputString, NumberStyles.Any & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value))
            {
                return value;
            }

            AlarmAndThrow(type, inputString, "Decimal number");
            // Never reached, since AlarmAndThrow always throws; present only so every path returns
            // a value.
            return -1;
        }

        protected static void AlarmAndThrow(string type, string input, string expected)
        {
            AlertAbout.Alert(AlertAbout.AlertType.Error, "CFR", "Failed to parse " + type + ": " + input + ". Expected: " + expected);
            throw new ArgumentException("Unable to parse " + type + ": " + input);
        }
        #endregion
    }
}
