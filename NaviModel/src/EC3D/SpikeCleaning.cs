/*
 * Configures a point-cloud cleaning step that computes a unitless vertical-cluster score per point
 * and rejects high scores above a maximum threshold. The minimum is fixed at double.MinValue, and
 * the grid exposes only the maximum and the sphere diameter. As in the other cleaning methods, the
 * slider or grid sets the diameter in centimetres, and DoCalc stores it in Recent and hands the
 * engine a radius of diameter times 0.5 divided by 100. Only the right tail settings are kept; the
 * left-side properties always read null and discard writes.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using EOpenCL.OpenCL;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class SpikeCleaning : CleaningMethod
    {
        public float Diameter_cm;

        public SpikeCleaning()
        {
            // Only the right tail gets defaults here, because the left-side properties discard
            // anything assigned to them.
            Diameter_cm = 100;
            // allow 1% of points to get this filter after the noise removal is complete
            RightPercent = 1;
            // but not too few
            RightInterSection = 10;

            // The lowest double leaves no lower bound on the score.
            MinThresshold = double.MinValue; // meter
        }

        public override string ToString()
        {
            return "Vertical cluster";
        }

        public override string OpenCLFunctionName()
        {
            return "SpikeCleaning";
        }

        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            Recent.setDouble("EC3D_LastUsedSpikeDiameter", Diameter_cm);
            // The default 100 cm becomes a radius of 0.5, which is passed with IsSurface as 1 or 0
            // and with the rejection-array flag and the array itself.
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, Diameter_cm * 0.5f / 100.0f, IsSurface ? 1 : 0, rejectedArray != null, rejectedArray);
        }

        public override string GetMethodCleanInfo()
        {
            string s = "";
            s += $"{this}: ";
            // The score has no unit, so thresholds are formatted without a unit, while the
            // diameter still uses the Z unit.
            s += "min=" + EUtil.Format(MinThresshold * 0.01) + ", ";
            s += "max=" + EUtil.Format(MaxThresshold * 0.01) + ", ";
            s += "diameter=" + EUtil.FormatWithZUnit(Diameter_cm * 0.01);
            return s;
        }

        public override Control GetPropertiesControl()
        {
            var ctrl = new SliderControl { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            double currXYVal = GlobalUnitScheme.GetXYValue(Diameter_cm * 0.01);
            // The slider starts at the current diameter in XY display units and reaches up to
            // twice that value. Its callback converts the value back to centimetres and resets the
            // preview.
            ctrl.init(0.0001, currXYVal * 2, currXYVal, 2, newvalue =>
            {
                Diameter_cm = (float)GlobalUnitScheme.GetXYValueInMeter(newvalue) * 100.0f;
                ResetPreview();
            });
            ctrl.setUnitName(" " + GlobalUnitScheme.GetXYUnitShortName() + " sphere diameter");
            ctrl.setValueQuestion("Select sphere diameter");

            return ctrl;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            hw.labelScale = GlobalUnitScheme.GetZUnitScale() * 1.0f / _histogramMultiplier;
            var thresholds = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, thresholds.Item1, thresholds.Item2);
            // The score is unitless, so the histogram axis gets an empty unit name.
            hw.xUnits = "";
        }

        public override string GetDisplayString()
        {
            string s = "";
            s += $"{this}: ";
            s += "diameter=" + EUtil.FormatWithZUnit(Diameter_cm * 0.01);
            return s;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The maximum is edited as a plain number, because the score carries no length unit.
            dynamicEntry dentry = ((dynamicEntry)dgc.addDouble("Max. threshold", nameof(MaxThresshold), "", 1, 3, "High value indicates a vertical cluster")).setReadOnly(false);
            dentry.onChanged += () =>
            {
                // When Max is at or below Min, Max is moved to 100 above Min.
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 100;
                }
            };

            ((dynamicEntry)dgc.addDoubleWithXYUnit("Sphere diameter", nameof(Diameter_cm), 0.01, "Specify the sphere diameter")).setReadOnly(false);
        }

        public override void Serialize(ESerializer ser)
        {
            // The minimum is passed double.MinValue, matching the constructor's unbounded lower
            // limit.
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold), double.MinValue);
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), 0);
            ser.SerializeFloat(ref Diameter_cm, nameof(Diameter_cm));
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);
            // Only the right tail settings are written, because the left side never holds a value.
            if (ser.IsSaving())
            {
                if (RightPercent.HasValue)
                {
                    float _rightPercent = RightPercent.Value;
                    ser.SerializeFloat(ref _rightPercent, nameof(RightPercent));
                }

                if (RightInterSection.HasValue)
                {
                    int _rightInterSection = RightInterSection.Value;
                    ser.SerializeInt(ref _rightInterSection, nameof(RightInterSection));
                }
            }
            if (ser.IsLoading())
            {
                // A right tail value is read only if the property already has one; the constructor
                // sets both for a new instance.
                if (RightPercent != null)
                {
                    float _rightPercent = RightPercent.Value;
                    ser.SerializeFloat(ref _rightPercent, nameof(RightPercent));
                    RightPercent = _rightPercent;
                }

                if (RightInterSection.HasValue)
                {
                    int _rightInterSection = RightInterSection.Value;
                    ser.SerializeInt(ref _rightInterSection, nameof(RightInterSection));
                    RightInterSection = _rightInterSection;
                }
            }
        }

        public override string GetTypeName()
        {
            return "SpikeCleaning";
        }

        /// <summary>
        /// Gets or sets the diameter as a boxed float. Null is ignored, and other boxed numeric
        /// types fail the unboxing cast.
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

        /// <summary>
        /// The left tail always reads null and ignores writes, so Serialize skips it.
        /// </summary>
        public override float? LeftPercent { get => null; set { } }
        public override float? RightPercent { get; set; }
        public override int? LeftInterSection { get => null; set { } }
        public override int? RightInterSection { get; set; }
    }
}
