using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using EOpenCL.OpenCL;
using System;
using System.Windows.Forms;
using static SelroNor.dynamicEntry;
namespace NaviModel.EC3D
{
    /// <summary>
    /// Represents a method for cleaning a given geometry considering a neighbour.
    /// </summary>
    public sealed class DistanceToNeighbour : CleaningMethod
    {
        /// <summary>
        /// Initializes a new instance of the DistanceToNeighbour class.
        /// </summary>
        public DistanceToNeighbour() : base()
        {
            // Defaults: cut the highest 1% of distances, and the lower side is effectively
            // unbounded.
            this.RightPercent = 1;
            this.RightInterSection = 10;
            this.MinThresshold = Double.MinValue;
        }


        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            return "Distance to nearest point";
        }

        public override string OpenCLFunctionName()
        {
            return "ClosestNeighbourDistance";
        }

        protected override float[] DoCalc(EOpenCL.OpenCL.EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints,
            double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            // Passes the rejected array only when present, letting the kernel skip points earlier
            // methods removed.
            return removeNoiseCL.EC3DNoiseCalc(inputNodeInformation, inputPoints, nodelength, destinationIndex, nodeInformationCount, 0, IsSurface ? 1:0
                , rejectedArray != null, rejectedArray);
        }

        /// <summary>
        /// Returns a string representation of the method calculation information.
        /// </summary>
        /// <returns>Returns a string containing the method calculation information.</returns>
        public override string GetMethodCleanInfo()
        {
            // Thresholds are in histogram units, so 0.01 converts back to distance before
            // formatting.
            string convertedUnitsMaxThreshold = ((MaxThresshold * 0.01).FormatWithXYUnit(true));
            string convertedUnitsMinThreshold = ((MinThresshold * 0.01).FormatWithXYUnit(true));
            string strMethodCleanInfo = "";
            strMethodCleanInfo += $"Method name={this};";
            strMethodCleanInfo += "Minimum distance=" + convertedUnitsMinThreshold + ";";
            strMethodCleanInfo += "Maximum distance=" + convertedUnitsMaxThreshold + ";";
            return strMethodCleanInfo;
        }

        /// <summary>
        /// Gets the properties control for DistanceToNeighbour class.
        /// </summary>
        /// <returns>Always null.</returns>
        public override Control GetPropertiesControl()
        {
            return null;
        }

        /// <summary>
        /// Updates the histogram based on the specified method to calculate the values for the histogram. Preview values are also used for the calculation.
        /// </summary>
        /// <param name="hw">Form used to update the histogram.</param>
        public override void UpdateHistogram(UserControlHistogramView hw)
        {
            // Update scaling conditions
            hw.labelScale = GlobalUnitScheme.GetXYUnitScale() * 1.0 / _histogramMultiplier;
            (double minValue, double maxValue) = GetThresholdsForHist();
            hw.SetHistogram(this.PreviewHistogram, minValue, maxValue); 
            hw.xUnits = GlobalUnitScheme.GetXYUnitShortName();
        }

        /// <summary>
        /// Gets the display string for the object.
        /// </summary>
        /// <returns>The display string for the object.</returns>
        public override string GetDisplayString()
        {
            string str = "";
            str += $"{this}";
            return str;
        }

        /// <summary>
        /// Gets the dynamic grid for DistanceToNeigbour properties.
        /// </summary>
        /// <param name="dgc">The reference to the dynamic grid content where the DistanceToNeigbour properties will be added.</param>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The 0.01 factor matches the histogram multiplier, so the grid shows real distances
            // for the scaled threshold.
            dynamicEntry max_de = dgc.addDoubleWithXYUnit(
                "Max. distance",
                nameof(this.MaxThresshold),
                0.01,
                "Max. distance to a point")
                .setReadOnly(false);
            max_de.onChanged += delegate
            {
                // We must make sure the max is larger than the min or zero, it cannot be smaller.
                if (MaxThresshold <= MinThresshold)
                {
                    MaxThresshold = MinThresshold + 100;
                }
                // With the default min of Double.MinValue, the step above leaves max unchanged, so
                // this clamp supplies the non-negative floor.
                if (MaxThresshold < 0)
                {
                    MaxThresshold = 0;
                }
                return;
            };

        }

        /// <summary>
        /// Serializes the DistanceToNeigbour object using the specified ESerializer.
        /// </summary>
        /// <param name="ser">The ESerializer used for serialization.</param>
        public override void Serialize(ESerializer ser)
        {
            // The minimum defaults to Double.MinValue so a saved file lacking it keeps the lower
            // side unbounded.
            ser.SerializeDouble(ref this.MinThresshold, nameof(this.MinThresshold), Double.MinValue);
            ser.SerializeDouble(ref this.MaxThresshold, nameof(this.MaxThresshold), 0.0);
            ser.SerializeBool(ref this.IsAbsoluteMethod, nameof(this.IsAbsoluteMethod), false);


            // Each right-side cut-off is written only when set, and a missing entry loads as 1% or
            // 10 points.
            if (ser.IsSaving())
            {
                if (RightPercent.HasValue)
                {
                    var val = (float)RightPercent.Value;
                    ser.SerializeFloat(ref val, nameof(RightPercent), 1);
                }
                if (RightInterSection.HasValue)
                {
                    var val = RightInterSection.Value;
                    ser.SerializeInt(ref val, nameof(RightInterSection), 10);
                }
            }
            else if (ser.IsLoading())
            {
                // Loading reads a value only when the field already has one; the constructor
                // defaults make that hold for new instances.
                if (RightPercent.HasValue)
                {
                    var data = (float)RightPercent.Value;
                    ser.SerializeFloat(ref data, nameof(RightPercent), 1);
                    RightPercent = data;
                }
                if (RightInterSection.HasValue)
                {
                    var data = RightInterSection.Value;
                    ser.SerializeInt(ref data, nameof(RightInterSection), 10);
                    RightInterSection = data;
                }
            }
        }

        /// <summary>
        /// Gets the type name of the DistanceToNeigbour object.
        /// </summary>
        /// <returns>The type name of the DistanceToNeigbour object.</returns>
        public override string GetTypeName()
        {
            return "DistanceToNeighbour";
        }

        /// <summary>
        /// Gets or sets the value of the DistanceToNeigbour object.
        /// </summary>
        /// <remarks>
        /// This method has no generic value; the getter always returns null.
        /// </remarks>
        public override object Value { get => null; set { } } // Nothing here

        /// <summary>
        /// Gets or sets the left percentage used to clean the neigbour.
        /// </summary>
        /// <value>
        /// Always null for this method.
        /// </value>
        public override float? LeftPercent { get => null; set { } } // Nothing here to do

        /// <summary>
        /// Gets or sets the right percentage of the distance to the neighbor.
        /// </summary>
        /// <value>
        /// <c>RightPercent</c> is of type <c>float?</c>
        /// </value>
        public override float? RightPercent { get; set; }


        /// <summary>
        /// Gets or sets the left mean value used for intersection.
        /// </summary>
        /// <value>
        /// Nothing to do in this method.
        /// </value>
        public override int? LeftInterSection { get => null; set { } }

        /// <summary>
        /// Gets or sets the right inter section value.
        /// </summary>
        /// <value>
        /// An integer value or null.
        /// </value>
        public override int? RightInterSection { get; set; }
    }
}
