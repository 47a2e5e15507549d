/*
 * Sets up a noise-cleaning method that scores each point by its distance to an average value found
 * within a search circle, and runs the scoring on the GPU through an OpenCL kernel. DoCalc records
 * the diameter as the last-used value, turns it into a radius and passes it with the surface flag
 * to the engine. The diameter is edited by a slider and by a dynamic grid, and the min/max
 * distance thresholds by the grid. Changes from the slider clear the preview. Serialize writes and
 * reads the same fields in the same fixed order, so a saved file only loads back if that order
 * holds.
 */
using AlvetroUtils = Alvetro.Utils;
using EOpenCL.OpenCL;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class DistanceToAverageSurface : CleaningMethod
    {
        /// <summary>
        /// Search diameter in centimetres: it is multiplied by 0.01 for display and divided by 200
        /// to get the kernel radius, and the slider stores metres times 100 back into it.
        /// </summary>
        public float Diameter_cm;

        /// <summary>
        /// Defaults are a 100 cm diameter, 1 for both percent values and 10 for both intersection
        /// values, so the HasValue checks in Serialize pass on a new instance.
        /// </summary>
        public DistanceToAverageSurface()
        {
            Diameter_cm = 100;
            LeftPercent = 1;
            RightPercent = 1;
            LeftInterSection = 10;
            RightInterSection = 10;
        }

        public override string ToString()
        {
            return "Distance to average value";
        }

        public override string OpenCLFunctionName()
        {
            return "DistanceToAverageValue";
        }

        /// <summary>
        /// Scores are computed on the GPU and globalInputPoints is not used; a non-null
        /// rejectedArray is passed along with a flag that says it exists.
        /// </summary>
        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            Alvetro.Utils.Recent.setDouble("EC3D_LastUsedAvgDiameter", Diameter_cm);
            // Diameter_cm * 0.5 / 100 gives the radius in metres, e.g. 100 cm becomes 0.5;
            // IsSurface is passed to the kernel as 1 or 0.
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, Diameter_cm * 0.5f / 100, IsSurface ? 1 : 0, rejectedArray != null, rejectedArray);
        }

        public override string GetMethodCleanInfo()
        {
            // Builds semicolon-separated key=value pairs; the thresholds and the diameter are
            // stored in centimetres and scaled by 0.01 before unit formatting.
            return
                "" +
                $"Method name={this};" +
                $"Minimum distance={EUtil.FormatWithZUnit(MinThresshold * 0.01)};" +
                $"Maximum distance={EUtil.FormatWithZUnit(MaxThresshold * 0.01)};" +
                $"Search diameter={EUtil.FormatWithZUnit(Diameter_cm * 0.01)}";
        }


        public override Control GetPropertiesControl()
        {
            SliderControl sc = new SliderControl()
            {
                Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right),
            };
            // The current diameter in XY display units sets both the slider's start value and its
            // upper bound of twice that value, so a 100 cm diameter shown in metres gives a range
            // of 0.0001 to 2.
            double maxThres = GlobalUnitScheme.GetXYValue(Diameter_cm * 0.01);
            sc.init(0.0001, maxThres * 2, maxThres, 2, (double newvalue) =>
            {
                // Converts the slider value from display units back to metres and then to
                // centimetres, then clears the preview so it is computed again with the new
                // radius.
                Diameter_cm = (float)GlobalUnitScheme.GetXYValueInMeter(newvalue) * 100;
                ResetPreview();

                return;
            });
            sc.setUnitName(" " + GlobalUnitScheme.GetXYUnitShortName() + " Circle diameter");
            sc.setValueQuestion("Select circle diameter");
            return sc;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            // Distances are heights, so the histogram is labelled with the Z unit and its scale is
            // divided by the shared histogram multiplier.
            hw.labelScale = GlobalUnitScheme.GetZUnitScale() * 1.0 / _histogramMultiplier;
            var (minThres, maxThres) = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, minThres, maxThres);
            hw.xUnits = GlobalUnitScheme.GetZUnitShortName();
        }

        public override string GetDisplayString()
        {
            return
                "" +
                $"{this}: " +
                $"diameter={EUtil.FormatWithZUnit(Diameter_cm * 0.01)}";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dynamicEntry deMinThres = ((dynamicEntry)dgc.addDoubleWithXYUnit(
                    "Min. distance", //displayName
                    nameof(MinThresshold), //ObjectName:must be identical to object property or variable name
                    0.01, //scale
                    "Min. distance to average value" //description
                )).setReadOnly(false);
            // Keeps the minimum below the maximum: if the new minimum reaches the maximum, it is
            // set 100 stored units (1 metre at the 0.01 scale) below it, e.g. max 50 and min 80
            // gives min -50.
            deMinThres.onChanged += () =>
            {
                if (MinThresshold >= MaxThresshold)
                {
                    MinThresshold = MaxThresshold - 100.0;
                }
            };

            dynamicEntry deMaxThres = ((dynamicEntry)dgc.addDoubleWithXYUnit(
                    "Max. distance",
                    nameof(MaxThresshold),
                    0.01,
                    "Max. distance to average value"
                )).setReadOnly(false);
            deMaxThres.onChanged += () =>
            {
                // Mirror of the minimum guard: a maximum at or below the minimum is pushed 100
                // units above it.
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 100.0;
                }
            };

            // The diameter entry has no change handler, so editing it here does not clear the
            // preview the way the slider does.
            dynamicEntry deDiameter = ((dynamicEntry)dgc.addDoubleWithXYUnit("Sphere diameter", nameof(Diameter_cm), 0.01, "Specify the sphere diameter"))
                .setReadOnly(false);
        }

        public override void Serialize(ESerializer ser)
        {
            // Saving and loading call the serializer in the same sequence; adding or reordering a
            // field changes where the later values are read from.
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold));
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), 0);
            ser.SerializeFloat(ref Diameter_cm, "Diameter_cm", 0);
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);

            // A nullable property cannot be passed by ref, so each value is copied into a local,
            // and only values that are set are written.
            if (ser.IsSaving())
            {
                if (LeftPercent.HasValue)
                {
                    float leftPercent = (float)LeftPercent;
                    ser.SerializeFloat(ref leftPercent, nameof(LeftPercent));
                }

                if (LeftInterSection.HasValue)
                {
                    int leftInterSection = LeftInterSection.Value;
                    ser.SerializeInt(ref leftInterSection, nameof(LeftInterSection), 10);
                }

                if (RightPercent.HasValue)
                {
                    float rightPercent = (float)RightPercent;
                    ser.SerializeFloat(ref rightPercent, nameof(RightPercent));
                }

                if (RightInterSection.HasValue)
                {
                    int rightInterSection = RightInterSection.Value;
                    ser.SerializeInt(ref rightInterSection, nameof(RightInterSection), 10);
                }
            }

            // On load a value is read only if the property already has one, which the constructor
            // makes sure of, and the local is then assigned back.
            if (ser.IsLoading())
            {
                if (LeftPercent.HasValue)
                {
                    float leftPercent = (float)LeftPercent;
                    ser.SerializeFloat(ref leftPercent, nameof(LeftPercent));
                    LeftPercent = leftPercent;
                }

                if (LeftInterSection.HasValue)
                {
                    int leftInterSection = LeftInterSection.Value;
                    ser.SerializeInt(ref leftInterSection, nameof(LeftInterSection), 10);
                    LeftInterSection = leftInterSection;
                }

                if (RightPercent.HasValue)
                {
                    float rightPercent = (float)RightPercent;
                    ser.SerializeFloat(ref rightPercent, nameof(RightPercent));
                    RightPercent = rightPercent;
                }

                if (RightInterSection.HasValue)
                {
                    int rightInterSection = RightInterSection.Value;
                    ser.SerializeInt(ref rightInterSection, nameof(RightInterSection), 10);
                    RightInterSection = rightInterSection;
                }
            }
        }

        public override string GetTypeName()
        {
            return nameof(DistanceToAverageSurface);
        }

        /// <summary>
        /// Exposes the diameter as a boxed float; the setter unboxes with a direct cast, so it
        /// needs a float and throws on other boxed numeric types.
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
        public override float? RightPercent { get; set; }
        public override int? LeftInterSection { get; set; }
        public override int? RightInterSection { get; set; }
    }
}
