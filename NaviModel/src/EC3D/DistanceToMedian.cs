/*
 * Configures a point-cloud cleaning step that scores points by their distance to a median value
 * and keeps scores between a minimum and a maximum distance. The user sets a sphere diameter in
 * centimetres through a slider or a property grid. DoCalc records that diameter in Recent,
 * converts it to a radius and passes it, with the node and point buffers, to the OpenCL engine.
 * Thresholds and diameter are stored in hundredths of a metre, so every display path multiplies
 * them by 0.01. Serialize saves and restores the thresholds, the diameter, the absolute flag and
 * both the left and right tail settings.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using EOpenCL.OpenCL;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class DistanceToMedian : CleaningMethod
    {
        /// <summary>
        /// Diameter in centimetres: the slider callback multiplies a metre value by 100, and DoCalc
        /// and the display strings divide by 100 again.
        /// </summary>
        public float Diameter_cm;

        /// <summary>
        /// All four tail settings are given values here, and Serialize only reads a tail setting on
        /// load when its property is already non-null, so these defaults also decide which settings
        /// a load restores.
        /// </summary>
        public DistanceToMedian()
        {
            Diameter_cm = 100;
            // allow 1% of points to get this filter after the noise removal is complete
            LeftPercent = 1;
            RightPercent = 1;
            // but not too few
            LeftInterSection = 10;
            RightInterSection = 10;
        }

        public override string ToString()
        {
            return "Distance to median value";
        }

        public override string OpenCLFunctionName()
        {
            return "DistanceToMedian";
        }

        /// <summary>
        /// The radius passed to the engine is Diameter_cm * 0.5 / 100, so the default 100 cm gives
        /// 0.5. IsSurface is passed as 1 or 0, followed by a flag telling whether a rejection array
        /// was supplied and then the array itself.
        /// </summary>
        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            Recent.setDouble("EC3D_LastUsedMedianDiameter", Diameter_cm);
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, Diameter_cm * 0.5f / 100.0f, IsSurface ? 1 : 0, rejectedArray != null, rejectedArray);
        }

        public override string GetMethodCleanInfo()
        {
            string s = "";
            s += $"Method name={this};";
            // MinThresshold is held in the same hundredths as Diameter_cm, so a stored value of
            // 250 is formatted as 2.5 in the Z unit.
            s += $"Minimum distance=" + EUtil.FormatWithZUnit(MinThresshold*0.01) + ";";
            s += $"Maximum distance=" + EUtil.FormatWithZUnit(MaxThresshold * 0.01) + ";";
            s += "Search diameter=" + EUtil.FormatWithZUnit(Diameter_cm * 0.01);
            return s;
        }

        public override Control GetPropertiesControl()
        {
            var ctrl = new SliderControl { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            // The slider works in the user's XY unit: the centimetre diameter goes to metres (100
            // becomes 1.0) and then to display units, and the slider runs up to twice that value.
            double currXYVal = GlobalUnitScheme.GetXYValue(Diameter_cm * 0.01);
            ctrl.init(0.0001, currXYVal * 2, currXYVal, 2, newvalue =>
            {
                // Reverses the conversion (display unit to metres, then times 100). ResetPreview
                // runs after every change so that the preview does not keep showing results for
                // the old diameter.
                Diameter_cm = (float)GlobalUnitScheme.GetXYValueInMeter(newvalue) * 100.0f;
                ResetPreview();
            });
            ctrl.setUnitName(" " + GlobalUnitScheme.GetXYUnitShortName() + " sphere diameter");
            ctrl.setValueQuestion("Select sphere diameter");

            return ctrl;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            // Label values are scaled into the current Z unit and divided by the shared histogram
            // multiplier.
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
            // If an edit makes Min reach or pass Max, Min is pulled to 100 below Max (1.0 in
            // display units). For example, with Max at 500, entering 600 leaves Min at 400.
            dynamicEntry d = ((dynamicEntry)dgc.addDoubleWithXYUnit("Min. distance", nameof(MinThresshold), 0.01, "Min. distance to median value")).setReadOnly(false);
            d.onChanged += () =>
            {
                if (MinThresshold >= MaxThresshold)
                {
                    MinThresshold = MaxThresshold - 100;
                }
            };

            // Mirrors the Min rule: with Min at 400, entering a Max of 300 sets Max to 500.
            dynamicEntry dm = ((dynamicEntry)dgc.addDoubleWithXYUnit("Max. distance", nameof(MaxThresshold), 0.01, "Max. distance to median value")).setReadOnly(false);
            dm.onChanged += () =>
            {
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 100;
                }
            };

            ((dynamicEntry)dgc.addDoubleWithXYUnit("Sphere diameter", nameof(Diameter_cm), 0.01, "Specify the sphere diameter")).setReadOnly(false);
        }

        public override void Serialize(ESerializer ser)
        {
            // Each value is passed under its member name through nameof, so renaming one of these
            // fields changes the name it is saved and loaded under.
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold), 0);
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), 0);
            ser.SerializeFloat(ref Diameter_cm, nameof(Diameter_cm));
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);
            // Nullable properties cannot be passed by ref as plain values, so each one is copied
            // to a local before it is serialized and, on load, written back afterwards.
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
                // A tail setting is read only if the property already holds a value. On a freshly
                // constructed instance all four hold one.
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
            return "DistanceToMedian";
        }

        /// <summary>
        /// Exposes the diameter as a boxed float. The setter ignores null and unboxes with a float
        /// cast, so a boxed double or int throws InvalidCastException.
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
        /// Plain auto-properties: this method keeps both left and right tail settings, unlike the
        /// other cleaning methods, which discard one side.
        /// </summary>
        public override float? LeftPercent { get; set; }
        public override float? RightPercent { get; set; }
        public override int? LeftInterSection { get; set; }
        public override int? RightInterSection { get; set; }
    }
}
