/*
 * Wraps one description string naming a data source; the description can be changed later.
 */
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public class Source : ISource
    {
        public Source(string inData)
        {
            Description = inData;
        }

        public string Description { get; set; }
    }
}
