using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using EOpenCL.OpenCL;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static SelroNor.dynamicEntry;

namespace NaviModel.EC3D
{
    /// <summary>
    /// This class represents a cleaning method that can be performed on a 3D point cloud.
    /// It defines the necessary properties and methods that must be implemented by derived classes.
    /// </summary>
    public abstract class CleaningMethod : ESerializable, dynamicGridContent.IPropertyHost
    {
        public bool IsOpenCl = true;

        /// <summary>
        /// Using this constructor is not recommended, it is here because of the serialization
        /// </summary>
        public CleaningMethod()
        {
            var type = GetType().Name;
        }

        /// <summary>
        /// Gets the maximum threshold for the cleaning method.
        /// </summary>
        public double MaxThresshold;

        /// <summary>
        /// Gets the minimum threshold for the cleaning method.
        /// </summary>
        public double MinThresshold;

        /// <summary>
        /// Surface denotes that the method is used to detect surfaces.
        /// </summary>
        public bool IsSurface;
        public bool IsAbsoluteMethod;

        /// <summary>
        /// Gets or sets a value indicating whether the cleaning method should perform a delete operation.
        /// when false it means that there is still someone to run after me and we must wait to their scores before we delete
        /// when true it means that after me no further scores depend on the results and we can delete
        /// </summary>
        public bool DoDelete;

        public float[] NeighborScores;

        public bool[] IsFilteredPrevMethod;

        /// <summary>
        /// Gets the name of the OpenCL function used by this cleaning method.
        /// </summary>
        /// <returns>The OpenCL function name.</returns>
        public abstract string OpenCLFunctionName();

        /// <summary>
        /// Performs a calculation using the specified parameters received from the calculation engine.
        /// </summary>
        /// <param name="removeNoiseCL">The OpenCL engine used for noise removal.</param>
        /// <param name="inputNodeInformation">The array containing input node information.</param>
        /// <param name="inputPoints">The array containing input points.</param>
        /// <param name="inputGlobalPoints">
        /// MinX, MinY, MinZ, MaxX, MaxY, MaxZ.
        /// The array containing global input points. 
        /// Global only means that these are the limits of a given node and we pass these limits to our algorithm as limits.
        /// For instance, we can check the distance to a border of a node to see if we must call other points that exist around said border of a node.
        /// </param>
        /// <param name="nodelength">The length of the input node information array.</param>
        /// <param name="destinationIndex">The index of the destination in the output array.</param>
        /// <param name="nodeInformationCount">The count of node information.</param>
        /// <returns>The result of the calculation as an array of floats.</returns>
        internal float[] DoCalculation(EOpenCL.OpenCL.EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints
            , double[] inputGlobalPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray)
        {
            return DoCalc(removeNoiseCL, inputNodeInformation, inputPoints, inputGlobalPoints, nodelength, destinationIndex, nodeInformationCount, rejectedArray);
        }
        /// <summary>
        /// Scores are scaled by this factor before histogramming and thresholding, so a distance of
        /// 0.01 becomes 1; thresholds are in these scaled units.
        /// </summary>
        protected internal float _histogramMultiplier = 100.0f;

        /// <summary>
        /// Gets a Boolean-array that results from the filters. If any filter has already rejected a point it is also rejected here.
        /// </summary>
        /// <returns></returns>
        public bool[] ComputeFiltered()
        {
            // Returns null when there are no scores; IsFilteredPrevMethod must then be at least as
            // long as NeighborScores or indexing fails.
            if (NeighborScores == null || NeighborScores.Length < 1)
            {
                return null;
            }
            var count = NeighborScores.Length;
            var isSmaller = new bool[count];

            for (int i = 0; i < count; i++)
            {
                var val = NeighborScores[i];
                // A point is rejected when its score falls outside [MinThresshold, MaxThresshold]
                // or an earlier method already rejected it.
                var filtered = val < MinThresshold || val > MaxThresshold || IsFilteredPrevMethod[i];
                isSmaller[i] = filtered;
            }
            return isSmaller;
        }

        /// <summary>
        /// Occurs when the histogram is changed.
        /// </summary>
        public event EventHandler OnHistogramChanged;


        /// <summary>
        /// Retrieves the display information for the CleaningMethod instance.
        /// </summary>
        public string DisplayInfo
        {
            get
            {
                return GetDisplayString();
            }
        }

        /// <summary>
        /// Gets a method-specific parameter/property.
        /// :warning: : Try to avoid using this directly. Instead, use the specific property for the method you are interested
        /// </summary>
        /// <value>
        /// The value of the method property 
        /// </value>
        public abstract object Value { get; set; }

        /// <summary>
        /// Contains the Left percentage cutoff
        /// </summary>
        public abstract float? LeftPercent { get; set; }

        /// <summary>
        /// Contains the right percentage cutoff.
        /// </summary>
        public abstract float? RightPercent { get; set; }

        /// <summary>
        /// Contains the Left certain amount of points cutoff
        /// </summary>
        public abstract int? LeftInterSection { get; set; }

        /// <summary>
        /// Contains the right intersection amount of points cutoff.
        /// </summary>
        public abstract int? RightInterSection { get; set; }

        private float[] _previewValues = null;

        private Histogram _previewHistogram1 = null;

        /// <summary>
        /// Contains the histogram of the preview values, multiplied by the histogram multiplier
        /// so 0.01 becomes 1
        /// </summary>
        public Histogram PreviewHistogram
        {
            get
            {
                return _previewHistogram1;
            }
            set
            {
                _previewHistogram1 = value;
                OnHistogramChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Contains the calculated preview values (not the histogram)
        /// </summary>
        public float[] PreviewValues
        {
            get
            {
                return _previewValues;
            }
            set
            {
                if (value != null)
                {
                    Histogram h = new Histogram();
                    // Histogram bins are the scores truncated toward zero, e.g. 12.7 and 12.2 both
                    // land in bin 12.
                    int[] array = value.Select(x => (int)(x)).ToArray();
                    h.addRange(array);
                    PreviewHistogram = h;
                }
                // Assigning null clears the values but leaves the previous histogram in place;
                // ResetPreview clears the histogram separately.
                _previewValues = value;
            }
        }

       
        /// <summary>
        /// Contains GL ready 4 color bytes for each point, so the histogram view can color the points accordingly
        /// </summary>
        public byte[] GlColorBytes { get; set; }

        /// <summary>
        /// Resets the preview values to the default value.
        /// </summary>
        /// <returns>None</returns>
        public void ResetPreview()
        {
            PreviewHistogram = null;
            PreviewValues = null;
        }


        /// <summary>
        /// Returns a threshHold that fulfills the percentages/interceps settings
        /// </summary>
        /// <param name="left">true = min value, false = max value</param>
        /// <returns>a threshold that fulfills the percentages/interceps settings, NaN if Preview-values are invalid</returns>
        public float GetThreshold(bool left)
        {
            if (_previewValues != null && _previewValues.Length > 1) // we need minimum two points to calc
            {
                float percentInv = 100.0f;
                int interceptsInv = 0;
                // Values are floored before sorting so that runs of equal integers form the
                // histogram bins used below.
                var sorted = _previewValues.Select(x => (float)Math.Floor(x)).OrderBy(y => y).ToArray();

                if (left)
                {
                    if (!LeftPercent.HasValue && !LeftInterSection.HasValue)
                    {
                        // With no left cut-off set, the threshold lies just below the smallest
                        // value, so nothing is cut on that side.
                        return (sorted[0] - 1.01f);
                    }
                    if (LeftPercent.HasValue)
                    {
                        percentInv = (float)LeftPercent.Value;
                    }

                    if (LeftInterSection.HasValue)
                    {
                        interceptsInv = LeftInterSection.Value;
                    }
                }
                else
                {
                    // Reversing makes the right side work from the largest value down, so the same
                    // index logic serves both sides.
                    Array.Reverse(sorted);
                    if (!RightPercent.HasValue && !RightInterSection.HasValue)
                    {
                        // With no right cut-off set, the threshold lies just above the largest
                        // value, so nothing is cut on that side.
                        return (sorted[0] + 1.01f);
                    }
                    if (RightPercent.HasValue)
                    {
                        percentInv = (float)RightPercent.Value;
                    }
                    if (RightInterSection.HasValue)
                    {
                        interceptsInv = RightInterSection.Value;
                    }
                }

                // ignore int interceptions at this point
                var startPos = (int)((_previewValues.Length * percentInv) * 0.01f) - 1;

                // Each entry is (first index, last index, count minus one) of a run of equal
                // integer values in sorted.
                List<(int, int, int)> interceptions = new List<(int, int, int)>();
                int startIndex = 0;
                int stp = 0;
                for (int i = 0; i < sorted.Length - 1; i++)
                {
                    stp++;
                    // The final run never gets an entry because the loop only closes a run when
                    // the next value differs.
                    if ((int)sorted[i] != (int)sorted[i + 1])
                    {
                        interceptions.Add((startIndex, i, stp));
                        startIndex = i + 1;
                        stp = 0;
                    }
                }

                for (int i = 0; i < interceptions.Count; i++)
                {
                    (int, int, int) interception = interceptions[i];
                    // Picks the first run reaching the percentage position whose length meets the
                    // required point count.
                    if (startPos <= interception.Item2 && interception.Item3 >= interceptsInv)
                    {
                        if (interception.Item2 >= sorted.Length)
                        {
                            // value is saying if sth was not found just cut where you are and round up
                            break;
                        }
                        if (left && i >= interceptions.Count - 1)
                        {
                            i = interceptions.Count - 2;
                        }
                        // Left takes the start of the following run; right takes the start of the
                        // current run in the reversed order.
                        startPos = left ? interceptions[i + 1].Item1 : interception.Item1;
                        break;
                    }
                }

                // Clamps so that a zero percentage (startPos -1) still indexes the first sorted
                // value.
                if (startPos < 0)
                {
                    startPos = 0;
                }
                if (startPos > _previewValues.Length)
                {
                    startPos = _previewValues.Length - 1;
                }

                return sorted[startPos];
            }

            return float.NaN;
        }
        /// <summary> 
        /// Gets the percentage cut of for given threshold
        /// </summary>
        /// <param name="threshHold">the threshold you want percentages for</param>
        /// <param name="left">true=lower values than threshhold, false=higher than threshhold</param>
        /// <returns>the percentage cutoff or 0 if _previewValues is invalid</returns>
        public double GetPercentage(double threshHold, bool left)
        {
            if (_previewValues == null)
            {
                return 0;
            }

            var orderedValues = _previewValues.OrderBy(x => x).ToArray();
            // Counts values strictly below the threshold for the left side and at or above it for
            // the right side, as a share of 100.
            return (left ? orderedValues.Count(f => f < threshHold) : orderedValues.Count(f => f >= threshHold)) / (float)_previewValues.Length * 100;
        }

        protected abstract float[] DoCalc(EOpenCL.OpenCL.EOpenCLEC3DEngine removeNoiseCL, int[] inputNodeInformation, float[] inputPoints, double[] globalInputPoints, int nodelength, int destinationIndex, int nodeInformationCount, bool[] rejectedArray);

        /// <summary>
        /// Converts the information from cleaning method into a text.
        /// </summary>
        /// <returns>Returns a text containing the information of the cleaning method.</returns>
        public abstract string GetMethodCleanInfo();

        /// <summary>
        /// Returns a windows form element to input the cleaning method parameters.
        /// This element contains graphical controls to input the parameters for the cleaning method.
        /// This means that this element can be null.
        /// </summary>
        /// <returns>A windows form control to specify the method parameters in graphical manner. </returns>
        public abstract Control GetPropertiesControl();

        /// <summary>
        /// Updates the histogram and the output format for this method.
        /// </summary>
        /// <param name="form"> Displays the histogram </param>
        /// All properties should be set in the form before calling this function.
        public abstract void UpdateHistogram(UserControlHistogramView form);

        /// <summary>
        /// Gets the string representation to the graphical interface.
        /// </summary>
        /// <returns>The string that is sent and displayed in the graphical interface to the user. </returns>
        public abstract string GetDisplayString();

        /// <summary>
        /// Gets the grid that will contain the properties wrapped in a dynamic grid.
        /// </summary>
        /// <param name="dgc">The dynamic grid content to get the dynamic grid from.</param>
        public abstract void GetDynamicGrid(dynamicGridContent dgc);

        /// <summary>
        /// Serializes the data using the provided serializer.
        /// </summary>
        /// <param name="ser">The serializer used to serialize the data.</param>
        public abstract void Serialize(ESerializer ser);

        /// <summary>
        /// Returns the type name of the object.
        /// </summary>
        /// <returns>The type name of the object as a string.</returns>
        public abstract string GetTypeName();

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Retrieves the threshold values for histogram display.
        /// 1. Left item -> min value for the histogram X axis.
        /// 2. Right item -> max value for the histogram X axis.
        /// Left and Right depend on the method logic, which means that for smaller numbers first item or bigger numbers second item.
        /// </summary>
        /// <returns>Item1: min value, Item2: max value for the histogram</returns>
        public (double, double) GetThresholdsForHist()
        {
            // NaN marks a side with no cut-off configured so the histogram shows no limit there.
            double min = double.NaN;
            double max = double.NaN;
            if (LeftPercent.HasValue || LeftInterSection.HasValue)
            {
                min = MinThresshold;
            }
            if (RightPercent.HasValue || RightInterSection.HasValue)
            {
                max = MaxThresshold;
            }
            return (min, max);
        }
    }
}
