/*
 * Checks that getSurfaceFn maps the stock constants, bare names, filenames, extra aliases and
 * mixed-case spellings to the expected filenames, and returns true only if every case matches.
 * Because && short-circuits, evaluation stops at the first mismatch, and the result does not say
 * which case failed.
 */
using System;
using System.Linq;

namespace Alvetro.Common.DTM.Maps
{
    public class StockSurfaceQuickTest
    {
        public static bool getSurfaceFn_GetCorrectFilename()
        {
            var ok = true;
            // "Density" and "Stddev" exercise the extra aliases and "Count.map" the lowercasing of
            // input, while the expected names also fix what the indexers' s_MapFileName methods
            // must return.
            return ok
                && StockSurface.getSurfaceFn(StockSurface.Average) == "depth.map"
                && StockSurface.getSurfaceFn("depth") == "depth.map"
                && StockSurface.getSurfaceFn("depth.map") == "depth.map"
                && StockSurface.getSurfaceFn(StockSurface.Count) == "count.map"
                && StockSurface.getSurfaceFn("Density") == "count.map"
                && StockSurface.getSurfaceFn("count.map") == "count.map"
                && StockSurface.getSurfaceFn("Count.map") == "count.map"
                && StockSurface.getSurfaceFn(StockSurface.Minimum) == "min.map"
                && StockSurface.getSurfaceFn("min") == "min.map"
                && StockSurface.getSurfaceFn("min.map") == "min.map"
                && StockSurface.getSurfaceFn(StockSurface.Maximum) == "max.map"
                && StockSurface.getSurfaceFn("max") == "max.map"
                && StockSurface.getSurfaceFn("max.map") == "max.map"
                && StockSurface.getSurfaceFn(StockSurface.Std) == "std.map"
                && StockSurface.getSurfaceFn("Stddev") == "std.map"
                && StockSurface.getSurfaceFn("stdev") == "std.map"
                && StockSurface.getSurfaceFn("std") == "std.map"
                && StockSurface.getSurfaceFn("std.map") == "std.map"
                && StockSurface.getSurfaceFn(StockSurface.Backscatter) == "Backscatter.map"
                && StockSurface.getSurfaceFn(StockSurface.Quality) == "Quality.map";
        }

    }

}
