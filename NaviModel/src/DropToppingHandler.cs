/*
 * Builds the actions offered when files are dropped on the program: each existing file is matched
 * by extension to one loader. ASCII files are checked against the chart, five-point, display-line,
 * polyline, contour and ckr extensions, other files against image extensions. Every loader except
 * ckr goes through load, which checks a program feature before creating and loading the topping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    class DropToppingHandler
    {
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            foreach (EFileInfo tfn in di.Files)
            {
                if (tfn.Exists)
                {
                    if (tfn.IsAscii)
                    {
                        if (tfn.FileExtension == ".cdf")
                            da.Add(tfn, "Load cdf", (v) => load(v, () => new ChartSeries(), DataModel.programFeatures.LoadChartSerie));
                        if (tfn.FileExtension == ".5pt")
                            da.Add(tfn, "Load 5pt", (v) => load(v, () => new EFivePointsFile(), DataModel.programFeatures.LoadFivePointFile));
                        if (tfn.FileExtension == ".dis")
                            da.Add(tfn, "Load dis", (v) => load(v, () => new EDisplayline(), DataModel.programFeatures.LoadDisplayLine));
                        // .pol files are gated by the same LoadDisplayLine feature as .dis files.
                        if (tfn.FileExtension == ".pol")
                            da.Add(tfn, "Load pol", (v) => load(v, () => new GeneralPolyline(), DataModel.programFeatures.LoadDisplayLine));
                        if (tfn.FileExtension == ".nmc")
                            da.Add(tfn, "Load nmc", (v) => load(v, () => new NMContours(), DataModel.programFeatures.LoadContour));

                        if (tfn.FileExtension == ".ckr")
                            da.Add(tfn, "Load ckr", (v) => KpAxis.loadckr(v));
                    }
                    else
                    {
                        // The extension must equal one of these spellings exactly; an unlisted
                        // extension gets no action.
                        if (".tif|.bmp|.png|.jpg|.tiff".Split('|').Contains(tfn.FileExtension))
                            da.Add(tfn, "Load image", (v) => load(v, () => new NMGeoTif(), DataModel.programFeatures.LoadGeoImage));
                    }
                }
            }
        }

        private static void load(IEnumerable<EFileInfo> v, Func<ETopping> getInstance, DataModel.programFeatures pf)
        {
            if (!DataModel.CheckProgramFeature(true, pf))
                return;

            ETopping t = getInstance();
            // Only the first file handed to the action is loaded, and the topping joins the
            // project only when LoadNow returns true.
            if (t.LoadNow(v.First().fn))
                t.addToProject();
        }
    }
}
