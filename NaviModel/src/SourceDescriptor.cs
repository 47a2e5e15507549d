/*
 * Defines the export source contract: a typed, named and categorised source that can feed its
 * points to a consumer. CustomArgs carries the rgb and intensity choices from the export settings
 * into createPointIterator.
 */
using System.Collections.Generic;

namespace NaviModel
{
    public class CustomArgs
    {
        public string rgboption;
        public string iiioption;
    }

    public abstract class SourceDescriptor
    {
        public enum PointArrangement
        {
            Grid,
            Cloud,
            Line
        }
        public string type;
        public string name;
        public string category;
        public PointArrangement arrangement;
        protected SourceDescriptor(string type, string name, string category, PointArrangement arrangement)
        {
            this.type = type;
            this.name = name;
            this.category = category;
            this.arrangement = arrangement;
        }
        /// <summary>
        /// In ExportCustom the point consumer is the BufferedWriter of that source.
        /// </summary>
        public abstract IPointIterator createPointIterator(IPointEater bw, SourceSettings ss, CustomArgs ca);

        /// <summary>
        /// By default a source has no settings, so null is returned.
        /// </summary>
        public virtual SourceSettings createSettings()
        {
            return null;
        }

        /// <summary>
        /// Implementations add the names of their available colour and intensity options to v.
        /// </summary>
        public abstract void getRgbOptions(List<string> v);
        public abstract void getIntensityOptions(List<string> v);
    }
}
