/*
 * Here we are going to define a container for surveys obsservation
 */

using Alvetro.Common.ESerializer;
using Alvetro.GeneralObject;
using Alvetro.GeodeticNetworks.Readers;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using MOVE3COMLib;
using NaviModel.MOVE3.SoundVelocity;
using System;
using System.Collections.Generic;
using NaviModel.MOVE3.Helper;


namespace NaviModel.MOVE3
{
    /// <summary>
    /// Holds the reader measurements for one observation together with the indices chosen for
    /// processing, and reduces the chosen ranges to a single measurement with a filter.
    /// </summary>
    [Serializable()]
    public class GeodeticNetworkObservationContainer : ESerializable
    {
        /// <summary>
        /// Every stored reader measurement, selected or not; the selection and the reference index
        /// both address positions in this list.
        /// </summary>
        protected List<IGeodeticNetworkObservationMeasurement> readerObsList;
        /// <summary>
        /// Indices into readerObsList chosen for processing, in the caller's order; nothing here
        /// checks that they are in range or unique.
        /// </summary>
        protected List<Int32> readerSelectedObsList;
        /// <summary>
        /// Position of the measurement whose time stamp, turnaround time, sound velocity and error
        /// are copied into filtered results; -1 while there is no measurement, 0 otherwise.
        /// </summary>
        protected Int32 referenceIndex;
        /// <summary>
        /// Prefix of labels such as "#3"; it is copied once from the static field of
        /// SurveyObservationContainer, so a later change to that field does not reach this
        /// instance.
        /// </summary>
        protected readonly String prefixMeasurementIndex;

        public GeodeticNetworkObservationContainer() : base()
        {
            this.readerObsList = new List<IGeodeticNetworkObservationMeasurement>();
            this.readerSelectedObsList = new List<int>();
            this.referenceIndex = -1;
            this.prefixMeasurementIndex = SurveyObservationContainer.prefixMeasurementIndex;
        }

        /// <summary>
        /// Both lists are kept as given, not copied, so later changes by the caller show up here;
        /// the first measurement becomes the reference when the list is not empty.
        /// </summary>
        public GeodeticNetworkObservationContainer(List<IGeodeticNetworkObservationMeasurement> obsList, List<int> obsSelectedList) : this()
        {
            this.readerSelectedObsList = obsSelectedList;
            this.readerObsList = obsList;
            if (this.readerObsList.Count > 0)
            {
                this.referenceIndex = 0;
            }
        }

        /// <summary>
        /// Number of selected indices, which can be smaller than CountTotal.
        /// </summary>
        public Int32 CountSelected
        {
            get
            {
                return readerSelectedObsList.Count;
            }
        }
        public Int32 CountTotal
        {
            get
            {
                return this.readerObsList.Count;
            }
        }

        public Boolean HasObservations
        {
            get
            {
                return this.readerObsList.Count > 0;
            }
        }

        #region "Observations"

        /// <summary>
        /// A selection longer than the full list is ignored without error; otherwise it is copied,
        /// so the caller can reuse its list. The index values themselves are not checked.
        /// </summary>
        public void SetSelectionList(List<Int32> newObservationSelected)
        {
            if (newObservationSelected.Count > readerObsList.Count)
                return;

            this.readerSelectedObsList = new List<Int32>(newObservationSelected);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so edits by the caller change the selection.
        /// </summary>
        public List<Int32> GetSelectionList()
        {
            return this.readerSelectedObsList;
        }

        public List<IGeodeticNetworkObservationMeasurement> GetObservationList()
        {
            return this.readerObsList;
        }

        /// <summary>
        /// One corrected one-way travel time per stored measurement, in list order, whether
        /// selected or not.
        /// </summary>
        public List<Double> GetObservationTravelTimeOwtList()
        {
            List<Double> items = new List<double>();
            foreach(IGeodeticNetworkObservationMeasurement observartion in readerObsList)
            {
                items.Add(observartion.GetObservationTATCorrectedOwt_s());
            }
            return items;
        }
        #endregion

        #region "Serialization"

        /// <summary>
        /// Saving and loading share this method; on save nothing is written when the container is
        /// empty.
        /// </summary>
        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {

            if (ser.IsSaving() && this.HasObservations)
            {
                // Counts only measurements that are ESerializable, so the stored count and the
                // item keys skip any others and stay contiguous: ObservationDataItem0,
                // ObservationDataItem1, and so on.
                int obsDataCount = 0;
                foreach(IGeodeticNetworkObservationMeasurement observation in this.readerObsList)
                {
                    var observationItem = observation as Alvetro.Common.ESerializer.ESerializable;
                    if(observationItem != null)
                    {
                        if ( obsDataCount == 0)
                        {
                            // Only the first stored item's type name is written; on load every
                            // item is recreated with that one type.
                            String obsDataType = observation.GetType().FullName;
                            ser.SerializeString(ref obsDataType, "ObservationDataType", String.Empty);
                        }
                        ser.SerializeSerializable(observationItem, "ObservationDataItem" + obsDataCount.ToString(), null);
                        obsDataCount++;
                    }
                }
                // The count is written after the items; the loader asks for it by key before
                // reading any item.
                ser.SerializeInt(ref obsDataCount, "ObservationDataCount", 0);
                ser.SerializeListBinary(ref this.readerSelectedObsList, "ReaderSelectedObsList");
            }

            if(ser.IsLoading())
            {
                int obsDataCount = 0;
                // Loading replaces the content; with a stored count of zero the list ends empty
                // and the selection list is left as it was.
                this.readerObsList.Clear();
                ser.SerializeInt(ref obsDataCount, "ObservationDataCount", 0 );
                if (obsDataCount > 0)
                {
                    String obsDataType = String.Empty;
                    ser.SerializeString(ref obsDataType, "ObservationDataType", String.Empty);
                    // If no type is found for the stored name, the loop below adds nothing and the
                    // list stays empty.
                    Type typeObsItem = obsDataType.GetTypeFrom();
                    for (int idxCount = 0; idxCount < obsDataCount; idxCount++)
                    {
                        if (typeObsItem != null)
                        {
                            // The stored type needs a public parameterless constructor for
                            // Activator.CreateInstance.
                            Object obsDataObj = Activator.CreateInstance(typeObsItem);
                            ser.SerializeSerializable(obsDataObj as Alvetro.Common.ESerializer.ESerializable, "ObservationDataItem" + idxCount.ToString(), null);
                            IGeodeticNetworkObservationMeasurement obsDataItem = obsDataObj as IGeodeticNetworkObservationMeasurement;
                            // Objects that do not implement the measurement interface are read but
                            // dropped.
                            if (obsDataItem != null)
                                this.readerObsList.Add(obsDataItem);
                        }
                    }
                    this.referenceIndex = this.readerObsList.Count > 0 ? 0 : -1;
                    ser.SerializeListBinary(ref this.readerSelectedObsList, "ReaderSelectedObsList");
                }
            }

        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {

        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "GeodeticNetworkObservationContainer";
        }

        #endregion

        #region "Measurement functions"

        /// <summary>
        /// Returns null when empty; otherwise a new Measurement copied from the reference, so the
        /// stored measurements are never changed.
        /// </summary>
        public IGeodeticNetworkObservationMeasurement GetFilteredMeasurement(NmSurveyObservation.MeasurementsFilterTypes filter)
        {

            if (!this.HasObservations) return null;

            // Take first element
            var measurement = new Measurement(this.readerObsList[this.referenceIndex]);

            // Collects the range of each selected measurement in selection order; unselected
            // measurements play no part.
            MovingFilter movingFilter = new MovingFilter(this.readerSelectedObsList.Count);
            foreach (var selIdx in this.readerSelectedObsList)
            {
                Double range_m = this.readerObsList[selIdx].ObservationRange_m;
                movingFilter.Add(range_m);
            }
            // Only the range is replaced; SetRange then recomputes the travel times with the
            // reference's sound velocity and turnaround time, e.g. 12 m at 1500 m/s gives a
            // corrected one-way time of 0.008 s, and 5 ms turnaround makes the raw time 0.013 s.
            // Any other filter value keeps the reference's own range.
            switch (filter)
            {
                case NmSurveyObservation.MeasurementsFilterTypes.Minimum:
                    measurement.SetRange(movingFilter.Min);
                    break;
                case NmSurveyObservation.MeasurementsFilterTypes.Maximum:
                    measurement.SetRange(movingFilter.Max);
                    break;
                case NmSurveyObservation.MeasurementsFilterTypes.Average:
                    measurement.SetRange(movingFilter.Average);
                    break;
                case NmSurveyObservation.MeasurementsFilterTypes.Median:
                    measurement.SetRange(movingFilter.Median);
                    break;
            }

            return measurement;
        }
        #endregion

        #region Measurement methods

        /// <summary>
        /// For individual measurements, gives one one-based label per selected index, e.g.
        /// selection [0, 2] gives "#1" and "#3"; for any other filter, a single entry holding the
        /// filter's name.
        /// </summary>
        public List<string> GetSelectedMeasurementNamesList(NmSurveyObservation.MeasurementsFilterTypes measurementsFilter)
        {
            List<String> items = new List<String>();
            if (measurementsFilter == NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements)
            {
                foreach (int selected in this.readerSelectedObsList)
                {
                    var nmeasurementLabel = CreateMeasurementLabel(prefixMeasurementIndex, selected);
                    items.Add(nmeasurementLabel);
                }
            }
            else
            {
                var filter = measurementsFilter.ToString();
                items.Add(filter);
            }
            return items;
        }

        private String CreateMeasurementLabel(String measurementPrefix, Int32 measurementCount)
        {
            return measurementPrefix + (measurementCount + 1).ToString();
        }

        /// <summary>
        /// Reverses CreateMeasurementLabel: "#3" gives 2, and text after the prefix that is not an
        /// integer gives -1. Only the prefix's length is skipped, its text is not compared, and a
        /// label shorter than the prefix makes Substring throw.
        /// </summary>
        private int MeasurementLabelToIndex(String measurementPrefix, String measurementLabel)
        {
            if (Int32.TryParse(measurementLabel.Substring(measurementPrefix.Length, measurementLabel.Length - measurementPrefix.Length), out Int32 index))
            {
                return index - 1;
            }

            return -1;
        }

        /// <summary>
        /// Both checks throw ArgumentOutOfRangeException; with three measurements the message names
        /// the valid range [0..2].
        /// </summary>
        public IGeodeticNetworkObservationMeasurement GetObservationAt(int index)
        {
            if (this.readerObsList.Count <= 0)
                throw new ArgumentOutOfRangeException("index", "No reader observations exists");
            if ((index < 0) || (index >= readerObsList.Count))
                throw new ArgumentOutOfRangeException("index", "Index out of range, must be [0.." + (readerObsList.Count - 1).ToString() + "]");
            return readerObsList[index];
        }

        /// <summary>
        /// Same checks as GetObservationAt, then returns that measurement's corrected one-way time.
        /// </summary>
        public Double GetObservationTravelTimeOwtAt(int index)
        {
            return GetObservationAt(index).GetObservationTATCorrectedOwt_s();
        }

        #endregion
    }
}
