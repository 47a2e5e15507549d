/*
 * Configures a point-cloud cleaning step that scores each point by the fraction of points inside a
 * cylinder of a chosen diameter. The grid edits only the maximum fraction, which is clamped to the
 * range 0.001 to 1.0. The diameter path matches the other cleaning methods: centimetres from the
 * slider or grid, recorded in Recent, and halved and divided by 100 in DoCalc for the OpenCL
 * engine. Only the left tail settings exist; the right-side properties read null and discard
 * writes.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using EOpenCL.OpenCL;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class PointsInCylinder : CleaningMethod
    {
        public float Diameter_cm;

        public PointsInCylinder()
        {
            Diameter_cm = 100;
            // Left tail defaults: 1 percent with a floor of 10. Serialize reads these settings on
            // load only because they are non-null here.
            LeftPercent = 1;
            LeftInterSection = 10;

            // Starts unbounded; the first grid edit of the maximum clamps it into the range 0.001
            // to 1.0.
            MaxThresshold = double.MaxValue; // count
        }

        public override string ToString()
        {
            return "Fraction of points in cylinder";
        }

        public override string OpenCLFunctionName()
        {
            return "PointsInCylinder";
        }

        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            Recent.setDouble("EC3D_LastUsedCylinderDiameter", Diameter_cm);
            // Radius = Diameter_cm * 0.5 / 100, so 100 cm gives 0.5. The surface flag is passed as
            // 1 or 0, and the engine is told whether a rejection array was supplied.
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, Diameter_cm * 0.5f / 100.0f, IsSurface ? 1 : 0, rejectedArray != null, rejectedArray);
        }

        public override string GetMethodCleanInfo()
        {
            string s = "";
            s += $"Method name={this};";
            // Thresholds and diameter are printed with the same 0.01 scaling and Z-unit
            // formatting.
            s += $"Minimum distance=" + EUtil.FormatWithZUnit(MinThresshold * 0.01) + ";";
            s += $"Maximum distance=" + EUtil.FormatWithZUnit(MaxThresshold * 0.01) + ";";
            s += "Search diameter=" + EUtil.FormatWithZUnit(Diameter_cm * 0.01);
            return s;
        }

        public override Control GetPropertiesControl()
        {
            var ctrl = new SliderControl { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            double currXYVal = GlobalUnitScheme.GetXYValue(Diameter_cm * 0.01);
            // The slider starts at the current diameter in XY display units and reaches up to
            // twice that value. The callback converts the result back to centimetres and resets
            // the preview.
            ctrl.init(0.0001, currXYVal * 2, currXYVal, 2, newvalue =>
            {
                Diameter_cm = (float)GlobalUnitScheme.GetXYValueInMeter(newvalue) * 100.0f;
                ResetPreview();
            });
            ctrl.setUnitName(" " + GlobalUnitScheme.GetXYUnitShortName() + " Circle diameter");
            ctrl.setValueQuestion("Select circle diameter");

            return ctrl;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            hw.labelScale = GlobalUnitScheme.GetZUnitScale() * 1.0f / _histogramMultiplier;
            var thresholds = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, thresholds.Item1, thresholds.Item2);
            hw.xUnits = GlobalUnitScheme.GetZUnitShortName();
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
            // The maximum is entered as a plain number with no unit scaling, because it is a
            // fraction.
            dynamicEntry dentry = ((dynamicEntry)dgc.addDouble("Max.", nameof(MaxThresshold), "", 1, 3, "Specify max. threshold value")).setReadOnly(false);
            dentry.onChanged += () =>
            {
                // Max is first pushed to 0.1 above Min, and only then clamped into the range 0.001
                // to 1.0, so the clamps have the last word. With Min at 0.95, entering 0.9 gives
                // 1.05 and then 1.0.
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 0.1;
                }
                if (MaxThresshold < 0.001)
                {
                    MaxThresshold = 0.001;
                }
                if (MaxThresshold > 1.0)
                {
                    MaxThresshold = 1.0;
                }
            };

            ((dynamicEntry)dgc.addDoubleWithXYUnit("Sphere diameter", nameof(Diameter_cm), 0.01, "Specify the sphere diameter")).setReadOnly(false);
        }

        public override void Serialize(ESerializer ser)
        {
            // double.MinValue is passed for the minimum, and 0 for the maximum.
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold), double.MinValue);
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), 0);
            ser.SerializeFloat(ref Diameter_cm, nameof(Diameter_cm));
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);
            // Only the left tail settings are written, because the right side never holds a value.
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
                // A left tail value is read only if the property already has one, then copied back
                // from the local variable.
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
            return "PointsInCylinder";
        }

        /// <summary>
        /// Gets or sets the diameter as a boxed float. Null is ignored, and any boxed type other
        /// than float makes the cast throw.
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
        /// The right tail always reads null and ignores assignments, so Serialize never touches it.
        /// </summary>
        public override float? RightPercent { get => null; set { } }
        public override int? LeftInterSection { get; set; }
        public override int? RightInterSection { get => null; set { } }
    }
}
