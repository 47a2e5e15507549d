/*
 * StageWeightKeeper turns a list of per-stage weights into cumulative fractions of the range 0 to
 * 1 and reports each stage's start and end fraction to a ConsoleProgress.
 * NmCliCommandUtilQuickTest runs CommandUtil.translateSurfaceName against a fixed list of five map
 * names. Every check runs, and the test returns true only if each resolves to the expected list
 * entry.
 */
using System;
using System.Collections.Generic;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// The call order is addStage for every stage, then begin once, then next once per stage.
    /// </summary>
    class StageWeightKeeper
    {
        ConsoleProgress progress;
        int stage = 0; //current stage
        List<double> stageweights = new List<double>();

        public StageWeightKeeper(ConsoleProgress progress)
        {
            this.progress = progress;
            // The leading zero is the start point, so after begin the entry at index stage-1 is
            // where the current stage starts.
            stageweights.Add(0);// start weight
        }

        internal void addStage(double weight)
        {
            stageweights.Add(weight);
        }

        /// <summary>
        /// This makes the weights cumulative and divides them by the total. For example, weights 0,
        /// 1, 3 become 0, 1, 4 and then 0, 0.25, 1. If all weights are zero, each entry becomes
        /// 0/0, which is NaN. Calling begin a second time would accumulate the values again.
        /// </summary>
        public void begin()
        {
            double total = 0;
            for (int i = 0; i < stageweights.Count; i++)
            {
                total += stageweights[i];
                stageweights[i] = total;
            }
            for (int i = 0; i < stageweights.Count; i++)
            {
                stageweights[i] /= total;
            }
        }

        /// <summary>
        /// The stage with this name covers the fraction from stageweights[stage-1] to
        /// stageweights[stage]. Calling next more times than stages were added indexes past the
        /// list and throws.
        /// </summary>
        public void next(string name)
        {
            stage++;
            var s = stageweights[stage - 1];
            var f = stageweights[stage];
            progress.setStage(name, s, f);
        }
    }

    public class NmCliCommandUtilQuickTest
    {
        public static bool translateSurfaceName()
        {
            bool pass = true;
            List<String> v = new List<string>();
            v.Add("depth.map");
            v.Add("min.map");
            v.Add("max.map");
            v.Add("std.map");
            v.Add("Intensity.map");
            // These aliases resolve only in the second pass, which strips ".map" and maps
            // "average" to "depth".
            pass &= CommandUtil.translateSurfaceName("Average", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("average", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("Average.map", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("average.map", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("Depth", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("depth", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("Depth.map", v) == "depth.map";
            pass &= CommandUtil.translateSurfaceName("depth.map", v) == "depth.map";


            pass &= CommandUtil.translateSurfaceName("Minimum", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("minimum", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("Minimum.map", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("minimum.map", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("Min", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("min", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("Min.map", v) == "min.map";
            pass &= CommandUtil.translateSurfaceName("min.map", v) == "min.map";

            pass &= CommandUtil.translateSurfaceName("Std", v) == "std.map";
            pass &= CommandUtil.translateSurfaceName("std", v) == "std.map";
            pass &= CommandUtil.translateSurfaceName("Std.map", v) == "std.map";
            pass &= CommandUtil.translateSurfaceName("std.map", v) == "std.map";

            pass &= CommandUtil.translateSurfaceName("Intensity", v) == "Intensity.map";
            pass &= CommandUtil.translateSurfaceName("intensity", v) == "Intensity.map";
            pass &= CommandUtil.translateSurfaceName("intensity.map", v) == "Intensity.map";
            pass &= CommandUtil.translateSurfaceName("Intensity.map", v) == "Intensity.map";

            return pass;
        }
    }
}
