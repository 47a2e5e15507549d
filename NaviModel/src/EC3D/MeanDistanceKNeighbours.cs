/*
 * Scores points by a distance to their k nearest neighbours (the displayed name says median)
 * through the "KMeanNoiseCleaning" OpenCL kernel, with k held in Neighbours. DoCalc records k as
 * the last-used neighbour count and passes it with the surface flag to the engine. Only an upper
 * threshold is exposed for editing; the lower one starts at double.MinValue and the left-side
 * percent and intersection properties ignore writes and read as null. Distances are shown in XY
 * units, and Serialize keeps a fixed field order for saving and loading.
 */
using AlvetroUtils = Alvetro.Utils;
using EOpenCL.OpenCL;
using System;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;

namespace NaviModel.EC3D
{
    public sealed class MeanDistanceKNeighbours : CleaningMethod
    {
        /// <summary>
        /// Neighbour count k; the slider keeps it within 1 to 15, but the dynamic grid entry and
        /// Value apply no such cap.
        /// </summary>
        public int Neighbours;

        public MeanDistanceKNeighbours()
        {
            Neighbours = 15;
            RightPercent = 1;
            RightInterSection = 10;
            // With the minimum at the lowest double, only MaxThresshold limits scores here, which
            // is why the grid shows just the max entry.
            MinThresshold = double.MinValue;
        }

        public override string ToString()
        {
            return "Distance to multiple points (median)";
        }

        public override string OpenCLFunctionName()
        {
            return "KMeanNoiseCleaning";
        }

        protected override float[] DoCalc(EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            Alvetro.Utils.Recent.setInt("EC3D_LastUsedNeighbours", Neighbours);
            // Neighbours takes the parameter slot that the diameter-based method uses for its
            // radius; the rejection flag tells the engine whether rejectedArray holds data.
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, Neighbours, IsSurface ? 1 : 0, rejectedArray != null, rejectedArray);
        }

        public override string GetMethodCleanInfo()
        {
            return
                "" +
                $"Method name={this};" +
                $"Minimum distance={EUtil.FormatWithXYUnit(MinThresshold * 0.01, true)};" +
                $"Maximum distance={EUtil.FormatWithXYUnit(MaxThresshold * 0.01, true)};" +
                $"Neighbours={Neighbours}";
        }


        public override Control GetPropertiesControl()
        {
            SliderControl sc = new SliderControl()
            {
                Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right),
            };
            // Slider from 1 to 15 starting at the current count, with 0 passed where the diameter
            // slider passes 2.
            sc.init(1, 15, Neighbours, 0, (double newvalue) =>
            {
                // Rounds, drops the sign and caps at 15, e.g. 7.6 gives 8 and 20 gives 15, then
                // clears the preview so it is recalculated.
                Neighbours = (int)Math.Min(Math.Abs(Math.Round(newvalue)), 15);
                ResetPreview();

                return;
            });
            sc.setUnitName(" neighbours");
            sc.setValueQuestion("Neighbour count");
            return sc;
        }

        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            // The histogram uses the XY unit scale, matching how this method formats its
            // thresholds.
            hw.labelScale = GlobalUnitScheme.GetXYUnitScale() * 1.0 / _histogramMultiplier;
            var (minThres, maxThres) = GetThresholdsForHist();
            hw.SetHistogram(PreviewHistogram, minThres, maxThres);
            hw.xUnits = GlobalUnitScheme.GetXYUnitShortName();
        }

        public override string GetDisplayString()
        {
            return
                "" +
                $"{this}: " +
                $"neighbours={Neighbours}";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dynamicEntry deMaxThres = ((dynamicEntry)dgc.addDoubleWithXYUnit(
                    "Max. distance",
                    nameof(MaxThresshold),
                    0.01,
                    "Max. distance to multiple points"
                )).setReadOnly(false);

            // The guard only acts once MaxThresshold falls to or below MinThresshold, which starts
            // at double.MinValue.
            deMaxThres.onChanged += () =>
            {
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 100.0;
                }
            };

            dynamicEntry deNeighbours = ((dynamicEntry)dgc.addInt("Neighbours", nameof(Neighbours), string.Empty, 1, "Specify the number of neighbours"))
                .setReadOnly(false);
        }

        public override void Serialize(ESerializer ser)
        {
            // Defaults here are double.MinValue for the minimum and 0 for the maximum and
            // Neighbours; both the saving and loading paths use this same order.
            ser.SerializeDouble(ref MinThresshold, nameof(MinThresshold), double.MinValue);
            ser.SerializeDouble(ref MaxThresshold, nameof(MaxThresshold), 0);
            ser.SerializeInt(ref Neighbours, nameof(Neighbours), 0);
            ser.SerializeBool(ref IsAbsoluteMethod, nameof(IsAbsoluteMethod), false);

            // Only the right-side values are stored, since the left-side properties always return
            // null.
            if (ser.IsSaving())
            {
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

            if (ser.IsLoading())
            {
                // Each nullable is copied to a local because a property cannot be passed by ref,
                // then assigned back after reading.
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
            return nameof(MeanDistanceKNeighbours);
        }

        /// <summary>
        /// The setter unboxes directly to int, so a boxed double or long throws instead of
        /// converting.
        /// </summary>
        public override object Value
        {
            get => Neighbours;
            set
            {
                if (value != null)
                {
                    Neighbours = (int)value;
                }
            }
        }

        /// <summary>
        /// Left-side settings do not apply: the getter returns null and the setter throws away the
        /// value.
        /// </summary>
        public override float? LeftPercent { get => default; set { return; } }
        public override float? RightPercent { get; set; }
        public override int? LeftInterSection { get => default; set { return; } }
        public override int? RightInterSection { get; set; }
    }
}
