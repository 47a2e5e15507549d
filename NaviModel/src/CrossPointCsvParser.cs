/*
 * Plain data holders for cross-point records: each record carries position, heading, pipe and
 * seabed measurements, a list of 2D profile points, and named flags placed at x, y positions.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
    public class XPFlag
    {
        public string name;
        public double x, y;
    }
    public class XPRecord
    {
        public string VWTimestamp;
        public string ID;
        public double KP;
        public double E, N;
        public double ReferenceDepth;
        public double GridHeading;
        public double PipeDiameter;
        public double PipeTopX, PipeTopZ;
        public double MeanSeabedLevel;
        public double DepthOfBurial;
        public List<EVector2D> points;
        public List<XPFlag> flags;
    }    
}
