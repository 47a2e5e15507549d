/*
 * Configures a point-cloud cleaning step that counts the points inside a sphere of a chosen
 * diameter and keeps counts between a minimum and a maximum. The diameter flows in the same way as
 * in the other cleaning methods: the slider or grid sets centimetres, and DoCalc stores the value
 * in Recent and passes the halved, metre-scaled radius to the OpenCL engine. Because the scores
 * are plain counts, the histogram and info strings show thresholds unscaled, in points. Only the
 * left tail settings are kept; the right-side properties always read null and discard writes.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using EOpenCL.OpenCL;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class NeighboursInSphere : CleaningMethod
    {
        public float Diameter_cm;

        public NeighboursInSphere()
        {
            // A multiplier of 1 makes UpdateHistogram's labelScale exactly 1, so histogram labels
            // are raw counts.
            _histogramMultiplier = 1;
            Diameter_cm = 100;
            // allow 1% of points to get this filter after the noise removal is complete
            LeftPercent = 1;
            // but not too few
            LeftInterSection = 10;

            // The grid exposes only the minimum, so this unbounded maximum changes only through
            // Serialize or direct assignment.
            MaxThresshold = double.MaxValue; // count
        }

        public override string ToString()
        {
            return "Number of points in sphere";
        }

        public override string OpenCLFunctionName()
        {
            return "PointCloudNoiseCleanSimple";
        }

        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            Recent.setDouble("EC3D_LastUsedNeighbourDiameter", Diameter_cm);
            // The radius is Diameter_cm * 0.5 / 100, so the default 100 cm becomes 0.5. IsSurface
            // is passed as 1 or 0, followed by whether a rejection array is present and the array
            // itself.
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, Diameter_cm * 0.5f / 100.0f, IsSurface ? 1 : 0, rejectedArray != null, rejectedArray);
        }

        public override string GetMethodCleanInfo()
        {
            string s = "";
            s += $"Method name={this};";
            // Thresholds are counts, so they are printed without the 0.01 scaling that the
            // distance-based methods use.
            s += $"Minimum neighbours={MinThresshold};";
            s += $"Maximum neighbours={MaxThresshold};";
            s += "Search diameter=" + EUtil.FormatWithXYUnit(Diameter_cm * 0.01, true);
            return s;
        }

        public override Control GetPropertiesControl()
        {
            var ctrl = new SliderControl { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            double currXYVal = GlobalUnitScheme.GetXYValue(Diameter_cm * 0.01);
            // The slider starts at the current diameter in XY display units (default 100 cm
            // becomes 1 m) and reaches up to twice that value.
            ctrl.init(0.0001, currXYVal * 2, currXYVal, 2, newvalue =>
            {
                // Display value to metres, then times 100 back to centimetres. ResetPreview
                // follows so the preview is recomputed with the new sphere.
                Diameter_cm = (float)GlobalUnitScheme.GetXYValueInMeter(newvalue) * 100.0f;
                ResetPreview();
            });
            ctrl.setUnitName(" " + GlobalUnitScheme.GetXYUnitShortName() + " sphere diameter");
            ctrl.setValueQuestion("Select sphere diameter");

            return ctrl;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            hw.labelScale = 1.0f / _histogramMultiplier;
            var thresholds = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, thresholds.Item1, thresholds.Item2);
            hw.xUnits = "pts";
        }

        public override string GetDisplayString()
        {
            string s = "";
            s += $"{this}: ";
            s += "diameter=" + EUtil.FormatWithXYUnit(Diameter_cm * 0.01, true);
            return s;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The minimum count is edited as an integer with no unit scaling.
            dynamicEntry dentry = ((dynamicEntry)dgc.addInt("Min. neighbours", nameof(MinThresshold), "", 1, "Min. number of neighbours in the sphere")).setReadOnly(false);
            dentry.onChanged += () =>
            {
                // Min is kept below Max and not negative: with Max at 5, entering 7 gives 4, and
                // entering -3 gives 0.
                if (MinThresshold >= MaxThresshold)
                {
                    MinThresshold = MaxThresshold - 1;
                }
                if (MinThresshold < 0)
                {
                    MinThresshold = 0;
                }
            };

            ((dynamicEntry)dgc.addDoubleWithXYUnit("Sphere diameter", nameof(Diameter_cm), 0.01, "Specify the sphere diameter")).setReadOnly(false);
        }

        public override void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold), 0);
            // double.MaxValue is passed here, matching the constructor's unbounded maximum.
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), double.MaxValue);
            ser.SerializeFloat(ref Diameter_cm, nameof(Diameter_cm));
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);
            // Only the left tail settings are written, because the right-side properties never
            // hold a value.
            if (ser.IsSaving())
            {
                if (LeftPercent.HasValue)
                {
                    float _leftPercent = LeftPercent.Value;
                    ser.SerializeFloat(ref _leftPercent, nameof(LeftPercent));
                }

                if (LeftInterSection.HasValue)
                {
                    int _leftInterSection = LeftInterSection.Value;
                    ser.SerializeInt(ref _leftInterSection, nameof(LeftInterSection));
                }
            }
            if (ser.IsLoading())
            {
                // A left tail value is read back only when the property is already non-null, which
                // the constructor guarantees for a new instance.
                if (LeftPercent != null)
                {
                    float _leftPercent = LeftPercent.Value;
                    ser.SerializeFloat(ref _leftPercent, nameof(LeftPercent));
                    LeftPercent = _leftPercent;
                }

                if (LeftInterSection.HasValue)
                {
                    int _leftInterSection = LeftInterSection.Value;
                    ser.SerializeInt(ref _leftInterSection, nameof(LeftInterSection));
                    LeftInterSection = _leftInterSection;
                }
            }
        }

        public override string GetTypeName()
        {
            return "NeighboursInSphere";
        }

        /// <summary>
        /// Gets or sets the diameter as a boxed float. A null value is ignored, and any non-float
        /// box fails the unboxing cast.
        /// </summary>
        public override object Value
        {
            get => Diameter_cm;
            set
            {
                if (value != null)
                {
                    Diameter_cm = (float)value;
                }
            }
        }

        public override float? LeftPercent { get; set; }
        /// <summary>
        /// The right tail always reads null and swallows assignments, so the HasValue checks in
        /// Serialize never save or load it.
        /// </summary>
        public override float? RightPercent { get => null; set { } }
        public override int? LeftInterSection { get; set; }
        public override int? RightInterSection { get => null; set { } }
    }
}
