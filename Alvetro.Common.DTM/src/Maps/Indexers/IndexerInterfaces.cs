using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    /// <summary>
    /// The points of one tile handed to every indexer: the cell index and depth (cm) of each of
    /// the first count non-rejected points, and all points of the tile.
    /// </summary>
    public class MapIndexerData
    {
        public DatabaseRecord[] points;
        public int[] indexes;
        public int[] depths;
        public int count;
    }

    /// <summary>
    /// Maps a slant range (m) to a ring number of the backscatter angle/range map and back.
    /// </summary>
    public interface IRingFinder
    {
        double range2ring(double range_m);
        double ring2range_m(double ring);
    }

    /// <summary>
    /// Corrects the raw backscatter value of one point.
    /// </summary>
    public interface IBackscatterFilter
    {
        float getCorrectedValue(DatabaseRecord p);
    }
}
