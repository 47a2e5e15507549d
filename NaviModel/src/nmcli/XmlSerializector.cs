/*
 * Defines DTM filter settings as plain classes and reads or writes a list of them as XML. Each
 * filter type derives from FilterBase and holds only its threshold or step values. DTMFilters maps
 * each concrete type to its own element name inside a "Filters" array, so the serializer can write
 * and later recreate the right subclass. CliDTMScanFilter covers both directions in one method,
 * chosen by a load flag, attaching the list to or reading it from a larger XML tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace NaviModel.nmcli
{
    /// <summary>
    /// The empty base lets one list hold every filter kind. Every filter keeps a public
    /// parameterless constructor, which XmlSerializer needs to create it.
    /// </summary>
    public class FilterBase
    {
        public FilterBase()
        {
        }
    }

    public class AverageDepth : FilterBase
    {
        public int MinThreshold_cm { get; set; }
        public int MaxThreshold_cm { get; set; }
        public AverageDepth()
        {
        }
    }
    public class DepthFilter : FilterBase
    {
        public int MinThreshold_cm { get; set; }
        public int MaxThreshold_cm { get; set; }
        public DepthFilter()
        {
        }
    }
    public class MinMaxDepth : FilterBase
    {
        public int MinThreshold_cm { get; set; }
        public int MaxThreshold_cm { get; set; }
        public MinMaxDepth()
        {
        }
    }
    public class FlipZFilter : FilterBase
    {
        public FlipZFilter()
        {
        }
    }
    public class MedianDepth : FilterBase
    {
        public int MinThreshold_cm { get; set; }
        public int MaxThreshold_cm { get; set; }
        public MedianDepth()
        {            
        }
    }

    public class RemoveEveryNthPoint : FilterBase
    {
        public int NthPoint { get; set; }
        public RemoveEveryNthPoint()
        {            
        }
    }
    public class KeepOnlyEveryNthPoint : FilterBase
    {
        public int NthPoint { get; set; }
        public KeepOnlyEveryNthPoint()
        {            
        }
    }
    public class RemoveEveryNthScan : FilterBase
    {
        public int NthScan { get; set; }
        public RemoveEveryNthScan()
        {            
        }
    }
    public class KeepOnlyEveryNthScan : FilterBase
    {
        public int NthScan { get; set; }
        public KeepOnlyEveryNthScan()
        {            
        }
    }
    public class ScaleFilter : FilterBase
    {
        public int EastingScale { get; set; }
        public int NorthingScale { get; set; }
        public int DepthScale { get; set; }
        public ScaleFilter()
        {
        }
    }
    public class DTMFilters
    {
        /// <summary>
        /// Each XmlArrayItem pairs an element name with a concrete type. A new FilterBase subclass
        /// must be listed here, or serializing a list that contains it fails.
        /// </summary>
        [XmlArray("Filters")]
        [XmlArrayItem("AverageDepth", typeof(AverageDepth))]
        [XmlArrayItem("DepthFilter", typeof(DepthFilter))]
        [XmlArrayItem("MinMaxDepth", typeof(MinMaxDepth))]
        [XmlArrayItem("FlipZFilter", typeof(FlipZFilter))]
        [XmlArrayItem("MedianDepth", typeof(MedianDepth))]
        [XmlArrayItem("RemoveEveryNthPoint", typeof(RemoveEveryNthPoint))]
        [XmlArrayItem("KeepOnlyEveryNthPoint", typeof(KeepOnlyEveryNthPoint))]
        [XmlArrayItem("RemoveEveryNthScan", typeof(RemoveEveryNthScan))]
        [XmlArrayItem("KeepOnlyEveryNthScan", typeof(KeepOnlyEveryNthScan))]
        [XmlArrayItem("ScaleFilter", typeof(ScaleFilter))]
        public List<FilterBase> Filters { get; set; }
        
        /// <summary>
        /// Serializes this object into a memory stream through an indenting XmlWriter, then parses
        /// that stream back as an XElement.
        /// </summary>
        public XElement SerializeToXElement()
        {
            var xser = new XmlSerializer(typeof(DTMFilters));
            using (var memStream = new MemoryStream())
            {
                using (var xtw = XmlWriter.Create(memStream, new XmlWriterSettings() { Indent = true }))
                {                    
                    xser.Serialize(xtw, this);
                    // Rewinds the stream so XElement.Load reads the document from its start.
                    memStream.Position = 0;
                    return XElement.Load(memStream);
                }
            }
        }
        /// <summary>
        /// A null element gives a null result, so a missing tag leaves the caller with no filters
        /// rather than an empty list.
        /// </summary>
        public static DTMFilters DeserializeFromXElement(XElement element)
        {
            if (element == null)
                return null;
            var xser = new XmlSerializer(typeof(DTMFilters));
            using (var xReader = element.CreateReader())
            {
                return (DTMFilters)xser.Deserialize(xReader);
            }
        }
    }

    public static class CliDTMScanFilter
    {
        /// <summary>
        /// Reads when load is true, and writes otherwise. filters is passed by ref so that loading
        /// can replace the caller's object.
        /// </summary>
        public static void SerializeFilters(
            XElement root,
            bool load,
            string tag,
            ref DTMFilters filters
            )
        {
            if (load)
            {
                // Descendants searches the whole tree, and only the first element with a matching
                // tag is read. If none exists, filters is set to null.
                var filterelement = root.Descendants(tag).FirstOrDefault();
                filters = DTMFilters.DeserializeFromXElement(filterelement);
                return;
            }
            // Serialize
            if (filters != null)
            {
                // The appended element takes the serializer's root name, DTMFilters. The tag
                // argument is used only when loading.
                var filterElement = filters.SerializeToXElement();
                root.Add(filterElement);
            }
        }
    }
}
