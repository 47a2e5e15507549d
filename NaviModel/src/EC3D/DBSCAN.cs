/*
 * Density-based clustering cleaning method. Each point's score is its neighbour count from
 * EDbScanParallel, computed with the user's Eps and MinPts. The method also keeps the colour bytes
 * the clustering returns. Histogram display, the property grid and serialization follow the
 * CleaningMethod overrides. The four optional histogram bounds are stored only when they have
 * values.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel;
using NaviModel.Clustering;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.EC3D
{
    public sealed class DBSCAN : CleaningMethod
    {
        public int MinPts = 10;
        /// <summary>
        /// Eps is multiplied by 100 before it reaches EDbScanParallel, so 0.1 becomes 10.
        /// </summary>
        public double Eps = 0.1;


        /// <summary>
        /// Every histogram bound gets a value here. Serialize relies on that, since it only loads
        /// bounds that already have one.
        /// </summary>
        public DBSCAN() 
        {
            LeftPercent = 1;
            RightPercent = 1;
            LeftInterSection = 10;
            RightInterSection = 10;
            _histogramMultiplier = 1;
        }
        public override string OpenCLFunctionName()
        {
            return "DBSCAN";
        }
        public override string ToString()
        {
            return "(EXPERIMENTAL) Density based clustering";
        }

        /// <summary>
        /// Global double coordinates are narrowed to float for the clustering. The score array
        /// holds one NumNeighbors value per node the fit returns.
        /// </summary>
        protected override float[] DoCalc(EOpenCL.OpenCL.EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rectectedArray)
        {
            var calc = new EDbScanParallel(inputNodeInformation, inputPoints, globalInputPoints.Select(x => (float)x).ToArray(), nodelength, destinationIndex, nodeInformationCount, Eps*100, (uint)MinPts, null);
            var r = calc.Fit();
            this.GlColorBytes = r.GlColorBytes;
            return r.Nodes.Select(x => (float)x.NumNeighbors).ToArray();
        }

        public override string GetMethodCleanInfo()
        {
            return string.Empty;
        }

        public override System.Windows.Forms.Control GetPropertiesControl()
        {
            return null;
        }

        public override void UpdateHistogram(SelroNor.UserControlHistogramView hw)
        {
            hw.labelScale = 1;
            // The histogram range comes from the base class thresholds, and its x axis is labelled
            // in points.
            var (min, max) = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, min, max);
            hw.xUnits = "pts";
        }

        public override string GetDisplayString()
        {
            return string.Empty;
        }

        /// <summary>
        /// The grid entries bind by member name to MinPts and Eps. Editing Eps to a negative value
        /// resets it to 0.01.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            ((dynamicEntry)dgc.addInt("Min. pts", "MinPts", "", 10.0, "Specify the number of minimum points for a core point")).setReadOnly(false);
            ((dynamicEntry)dgc.addDoubleWithXYUnit("Epsilon", "Eps", 0.1, "Distance between points")).setReadOnly(false).onChanged += () => { if (Eps < 0) Eps = 0.01; };
        }


        public override void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref MinThresshold, "MinThresshold", 0);
            ser.SerializeDouble(ref MaxThresshold, "MaxThresshold", 0);
            ser.SerializeBool(ref IsAbsoluteMethod, "IsAbsoluteMethod", false);

            // Eps is stored under the key "Epsilon", not under its field name.
            ser.SerializeDouble(ref Eps, "Epsilon", 0.1);
            ser.SerializeInt(ref MinPts, "MinPts", 10);

            // The nullable properties cannot be passed by ref, so each is copied to a local,
            // written, and on load copied back.
            if (ser.IsSaving())
            {
                if (LeftPercent.HasValue)
                {
                    var lp = (float)LeftPercent.Value;
                    ser.SerializeFloat(ref lp, "LeftPercent", 1);
                }

                if (LeftInterSection.HasValue)
                {
                    var l = LeftInterSection.Value;
                    ser.SerializeInt(ref l, "LeftInterSection", 10);
                }

                if (RightPercent.HasValue)
                {
                    var rp = (float)RightPercent.Value;
                    ser.SerializeFloat(ref rp, "RightPercent", 1);
                }

                if (RightInterSection.HasValue)
                {
                    var rr = RightInterSection.Value;
                    ser.SerializeInt(ref rr, "RightInterSection", 10);
                }
            }

            if (ser.IsLoading())
            {
                var v = string.Empty;
                ser.SerializeString(ref v, "Value", "Median");
                this.Value = v;
                // A bound that is null is neither read nor assigned, so it stays null after
                // loading.
                if (LeftPercent.HasValue)
                {
                    var lp = (float)LeftPercent.Value;
                    ser.SerializeFloat(ref lp, "LeftPercent", 1);
                    LeftPercent = lp;
                }

                if (LeftInterSection.HasValue)
                {
                    var l = LeftInterSection.Value;
                    ser.SerializeInt(ref l, "LeftInterSection", 10);
                    LeftInterSection = l;
                }

                if (RightPercent.HasValue)
                {
                    var rp = (float)RightPercent.Value;
                    ser.SerializeFloat(ref rp, "RightPercent", 1);
                    RightPercent = rp;
                }

                if (RightInterSection.HasValue)
                {
                    var rr = RightInterSection.Value;
                    ser.SerializeInt(ref rr, "RightInterSection", 10);
                    RightInterSection = rr;
                }
            }
        }

        public override string GetTypeName()
        {
            return "DBSCAN";
        }

        public override object Value { get; set; }
        public override float? LeftPercent { get; set; }

        public override float? RightPercent { get; set; }

        public override int? LeftInterSection { get; set; }

        public override int? RightInterSection { get; set; }
    }
}
