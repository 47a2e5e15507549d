using System.IO;
using System.Text;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    public partial class DataModel
    {
        /// <summary>
        /// Makes a selectable from its project element (as the master's project file holds it): the element's
        /// name picks the type from the factory (this data model when null) and the selectable reads itself,
        /// its children included, from the element. An element longer than maxByteArrayLength bytes (UTF-8) is
        /// refused. DisableSyncBoth turns master-following of the visibility off for the loaded subtree.
        /// </summary>
        public ENMSelectable LoadSelectable(XElement xElement, IObjectFactory factory, int maxByteArrayLength, bool DisableSyncBoth)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(xElement.ToString());
            if (bytes.Length > maxByteArrayLength)
                throw new InvalidDataException(xElement.Name + " is " + bytes.Length + " bytes, more than the " + maxByteArrayLength + " a selectable may take");
            var sel = (ENMSelectable)new ESerializer(new MemoryStream(bytes)).Load(factory ?? this);
            if (DisableSyncBoth)
                sel.DisableSyncVisibility();
            return sel;
        }
    }
}
