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
    /// Holds the survey observations built from one set of reader measurements, one per selected
    /// measurement, with their one-way travel times, the reader indices behind them and their
    /// labels, plus an optional filtered observation that stands in for all of them.
    /// </summary>
    [Serializable()]
    public class SurveyObservationContainer : ESerializable
    {

        /// <summary>
        /// Single observation made by UpdateFilteredObservationFrom; returned instead of the list
        /// entries whenever filterApplied is not IndividualMeasurements.
        /// </summary>
        protected SurveyObservation m3ObsFiltered;
        /// <summary>
        /// Travel time paired with m3ObsFiltered and used under the same condition.
        /// </summary>
        protected double m3ObsTravelTimeOwtFiltered;

        protected NmSurveyObservation.MeasurementsFilterTypes  filterApplied;

        /// <summary>
        /// Observations in processing order; m3ObsTraveltimeOwtList holds one entry at the same
        /// position for each, and Add, AdjustObservationMeasurementsFromSelected and
        /// DeleteSelectedMeasurementFromIndex change both lists together.
        /// </summary>
        protected List<SurveyObservation> m3ObsList;
        /// <summary>
        /// Position in m3ObsList of the selected observation; -1 until the first Add.
        /// </summary>
        protected int m3ObsSelectedIndex;
        /// <summary>
        /// Position whose settings and measurement new observations copy; 0 once anything is added,
        /// and every getter that uses it needs a non-empty list.
        /// </summary>
        protected int m3ObsReferenceIndex;
        /// <summary>
        /// Set only by the first Add; observations created later through the factory use this type.
        /// </summary>
        protected SurveyObservation.ObservationType m3ObsType;
        protected List<double> m3ObsTraveltimeOwtList;
        /// <summary>
        /// For each position in m3ObsList, the index of the reader measurement it came from; this
        /// value plus one is what the labels show.
        /// </summary>
        protected List<int> m3ObsSelectedIndexesUsedForProcessing;
        protected List<string> selectedMeasurementNamesList;
        protected string selectedMeasurementName;

        /// <summary>
        /// Prefix of labels such as "#2"; GeodeticNetworkObservationContainer copies it when
        /// constructed.
        /// </summary>
        public static string prefixMeasurementIndex = "#";

        public SurveyObservationContainer() : base()
        {
            m3ObsList = new List<SurveyObservation>();
            m3ObsSelectedIndex = -1;
            m3ObsReferenceIndex = -1;
            m3ObsTraveltimeOwtList = new List<double>();
            m3ObsSelectedIndexesUsedForProcessing = new List<int>();
            selectedMeasurementNamesList = new List<string>();
            selectedMeasurementName = String.Empty;
            filterApplied = NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements;
            m3ObsFiltered = null;
            m3ObsTravelTimeOwtFiltered = Double.NaN;
   }

        public Boolean HasObservations
        {
            get
            {
                return m3ObsList.Count > 0;
            }
        }

        #region "Serialization"

        /// <summary>
        /// The scalar fields and lists are written or read first, in the same fixed order for both
        /// directions, before any observation item.
        /// </summary>
        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            ser.SerializeInt(ref m3ObsSelectedIndex, "m3ObsSelectedIndex", -1);
            ser.SerializeInt(ref m3ObsReferenceIndex, "m3ObsReferenceIndex", -1);
            ser.SerializeListBinary(ref m3ObsTraveltimeOwtList, "m3ObsTraveltimeOwtList");
            ser.SerializeListBinary(ref m3ObsSelectedIndexesUsedForProcessing, "m3ObsSelectedIndexesUsedForProcessing");
            ser.SerializeListBinary(ref selectedMeasurementNamesList, "selectedMeasurementNamesList");
            ser.SerializeString(ref selectedMeasurementName, "selectedMeasurementName", String.Empty);
            ser.SerializeEnum(ref filterApplied, "filterApplied", NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements);
            ser.SerializeDouble(ref m3ObsTravelTimeOwtFiltered, "m3ObsTravelTimeOwtFiltered", Double.NaN);

            // Items are written only when there is at least one observation: the first one's type
            // name, the items under ObsDataItem0, ObsDataItem1 and so on, then their count.
            if (ser.IsSaving() && this.HasObservations)
            {
                // Enumerate all addressable items
                int idxCount = 0;
                String obsDataType = String.Empty;
                foreach (SurveyObservation obsItem in m3ObsList)
                {
                    if (idxCount == 0)
                    {
                        // Write the type of the data
                        obsDataType = obsItem.GetType().FullName;
                        ser.SerializeString(ref obsDataType, "ObsDataType", String.Empty);
                    }
                    // Write the address data content
                    ser.SerializeClass(obsItem, "ObsDataItem" + idxCount.ToString(), false);
                    idxCount++;
                }
                // Write the count of files
                ser.SerializeInt(ref idxCount, "ObsDataItemCount", 0);    

                // Serialize the filtered measurement if any
                ser.SerializeClass(m3ObsFiltered, "m3ObsFiltered", false);   
            }

            if (ser.IsLoading())
            {
                int addrCount = 0;
                // Loading always starts from a new empty list, so a stored count of zero leaves no
                // observations.
                m3ObsList = new List<SurveyObservation>();
                String obsDataType = String.Empty;
                ser.SerializeInt(ref addrCount, "ObsDataItemCount", 0);
                if (addrCount > 0)
                {
                    ser.SerializeString(ref obsDataType, "ObsDataType", String.Empty);
                    // Every item is recreated with the type of the first stored item; if no type
                    // is found for the name, none of them is loaded.
                    Type typeObsItem = obsDataType.GetTypeFrom();
                    for (int idxCount = 0; idxCount < addrCount; idxCount++)
                    {
                        if(typeObsItem != null)
                        {             
                            Object obsDataObj = Activator.CreateInstance(typeObsItem);
                            ser.SerializeClass(obsDataObj, "ObsDataItem" + idxCount.ToString(), false);
                            SurveyObservation obsDataItem = obsDataObj as SurveyObservation;
                            if (obsDataItem != null)
                                m3ObsList.Add(obsDataItem);
                        }
                    }
                }

                m3ObsFiltered = null;
                // The filtered observation is read only when items were stored and a filter other
                // than IndividualMeasurements was saved, and it is created with the same type name
                // as the items.
                if (addrCount > 0 && filterApplied != NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements)
                {
                    // Reuses the item type name, which is only stored with stored items.
                    Object obsFilteredObj = Activator.CreateInstance(obsDataType.GetTypeFrom());
                    ser.SerializeClass(obsFilteredObj, "m3ObsFiltered", false);
                    m3ObsFiltered = (SurveyObservation)obsFilteredObj;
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
            return "SurveyObservationContainer";
        }

        #endregion

        #region "Observations"

        /// <summary>
        /// The first observation fixes the container's type and becomes the reference; each later
        /// one takes its settings and measurement from the reference before being stored.
        /// </summary>
        public void Add(SurveyObservation observation, SurveyObservation.ObservationType observationType)
        {

            if (m3ObsList.Count <= 0)
            {
                m3ObsType = observationType;
                m3ObsReferenceIndex = 0;
            }

            // Copy all settings from reference index
            if ((m3ObsReferenceIndex >= 0) && (m3ObsReferenceIndex <= m3ObsList.Count - 1))
            {
                // On the first Add the list is still empty, so the range check above fails and the
                // observation is kept as given.
                observation.CopySettingsFrom(this.GetReferenceObservation());
                observation.CopyMeasurementFrom(this.GetReferenceObservation());
            }

            m3ObsList.Add(observation);
            // NaN placeholder that keeps the travel-time list aligned; the real value comes from
            // SetSelectedObservationTravelTimeOwt or the update methods.
            m3ObsTraveltimeOwtList.Add(Double.NaN);

            // The new observation becomes selected, and its processing index is its own position:
            // the third Add records 2 and the label "#3".
            this.m3ObsSelectedIndex = m3ObsList.Count - 1;

            this.m3ObsSelectedIndexesUsedForProcessing.Add(this.m3ObsSelectedIndex);
            var measurementLabel = CreateMeasurementLabel();
            this.selectedMeasurementNamesList.Add(measurementLabel);
            this.selectedMeasurementName = measurementLabel;
        }

        /// <summary>
        /// Uses the count after the observation has been added, so labels start at "#1".
        /// </summary>
        private string CreateMeasurementLabel()
        {
            return prefixMeasurementIndex + m3ObsList.Count.ToString();
        }

        public List<string> GetMeasurementNamesList()
        {
            return this.selectedMeasurementNamesList;
        }

        public string GetSelectedMeasurementName()
        {
            return this.selectedMeasurementName;
        }

        /// <summary>
        /// Before the first Add the index is -1 and the list lookup throws; under a filter the
        /// result is null until UpdateFilteredObservationFrom has run.
        /// </summary>
        public SurveyObservation GetSelectedObservation()
        {
            if (filterApplied == NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements)
                return m3ObsList[m3ObsSelectedIndex];
            else
                return m3ObsFiltered;
        }

        public double GetSelectedObservationTravelTimeOwt()
        {
            if (filterApplied == NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements)
                return m3ObsTraveltimeOwtList[m3ObsSelectedIndex];
            else
                return m3ObsTravelTimeOwtFiltered;
        }

        /// <summary>
        /// Always writes the individual entry, even while a filter is applied.
        /// </summary>
        public void SetSelectedObservationTravelTimeOwt(double travelTimeOwt)
        {
            m3ObsTraveltimeOwtList[m3ObsSelectedIndex] = travelTimeOwt;
        }

        public SurveyObservation GetReferenceObservation()
        {
            return m3ObsList[m3ObsReferenceIndex];
        }

        public int SelectedObservationIndex
        {
            get
            {
                return m3ObsSelectedIndex;
            }
            set
            {
                // Out-of-range values are ignored without error, leaving the previous selection in
                // place.
                if ((value >= 0) && (value <= m3ObsList.Count - 1))
                {
                    m3ObsSelectedIndex = value;
                }
            }
        }

        public int Count
        {
            get
            {
                return m3ObsList.Count;
            }
        }

        public void SetObservationName(string newName)
        {

            // A null name throws on Trim; empty or whitespace-only names change nothing. The
            // trimmed name goes to every observation in the list.
            if (String.IsNullOrEmpty(newName.Trim()))
                return;

            String useName = newName.Trim();
            foreach (var m3Obs in m3ObsList)
            {
                m3Obs.ObservationName = useName;
            }
        }

        public string GetObservationName()
        {
            return m3ObsList[m3ObsReferenceIndex].ObservationName;
        }

        /// <summary>
        /// Needs at least one observation for the reference. The filtered observation is a new one
        /// of the container's type, carrying the reference's settings and the filtered measurement;
        /// the individual observations are left unchanged.
        /// </summary>
        public void UpdateFilteredObservationFrom(IGeodeticNetworkObservationMeasurement filteredMeasurement, NmSurveyObservation.MeasurementsFilterTypes filter, Move3Project project)
        {
            this.filterApplied = filter;
            this.m3ObsFiltered = project.GetMove3Factory().CreateMove3Observation(this.m3ObsType);
            SurveyObservation referencedObs = this.GetReferenceObservation();
            this.m3ObsFiltered.CopySettingsFrom(referencedObs);
            this.m3ObsFiltered.CopyMeasurementFrom(referencedObs, filteredMeasurement);
            this.m3ObsTravelTimeOwtFiltered = filteredMeasurement.GetObservationTATCorrectedOwt_s();
        }

        /// <summary>
        /// Makes the observation list mirror the reader selection: one observation per selected
        /// index, in selection order.
        /// </summary>
        public void AdjustObservationMeasurementsFromSelected(NmSurveyObservation.MeasurementsFilterTypes filterSelected, GeodeticNetworkObservationContainer observationContainer, Move3Project project)
        {
            // Update the filtering method
            this.filterApplied = filterSelected;

            // Check if we need to remove excess
            if (m3ObsList.Count > observationContainer.CountSelected)
            {
                // Surplus entries are cut from the end of both parallel lists, and the selected
                // index is moved back into the shortened range; with four observations and two
                // selected, positions 2 and 3 are removed.
                if (this.m3ObsSelectedIndex > (observationContainer.CountSelected - 1))
                {
                    this.m3ObsSelectedIndex = observationContainer.CountSelected - 1;
                }
                Int32 removeCount = (this.m3ObsList.Count - observationContainer.CountSelected);
                this.m3ObsList.RemoveRange(observationContainer.CountSelected, removeCount);
                this.m3ObsTraveltimeOwtList.RemoveRange(observationContainer.CountSelected, removeCount);
            }

            Int32 idxCount = 0;
            this.m3ObsSelectedIndexesUsedForProcessing.Clear();
            foreach (Int32 selIdx in observationContainer.GetSelectionList())
            {
                IGeodeticNetworkObservationMeasurement observationMeasurement = observationContainer.GetObservationAt(selIdx);
                // Missing positions get a new observation from the factory and a NaN travel time,
                // which is overwritten below.
                if (m3ObsList.Count <= idxCount)
                {
                    SurveyObservation newM3Obs = project.GetMove3Factory().CreateMove3Observation(this.m3ObsType);
                    this.m3ObsList.Add(newM3Obs);
                    this.m3ObsTraveltimeOwtList.Add(Double.NaN);
                }

                // The reference sits at position 0, so the first pass copies the reference onto
                // itself before it serves the later positions.
                var refObs = this.m3ObsList[this.m3ObsReferenceIndex];


                m3ObsList[idxCount].CopySettingsFrom(refObs);
                m3ObsList[idxCount].CopyMeasurementFrom(refObs, observationMeasurement);

                this.m3ObsTraveltimeOwtList[idxCount] = observationMeasurement.GetObservationTATCorrectedOwt_s();
                // Records which reader measurement fed each position; selection [1, 3] gives
                // processing indices [1, 3] for positions 0 and 1.
                this.m3ObsSelectedIndexesUsedForProcessing.Add(selIdx);
                idxCount++;
            }
        }

        /// <summary>
        /// Adds each list observation to the project; the filtered observation is not in the list
        /// and is not added here.
        /// </summary>
        public void AddToProject(Move3Project m3Project)
        {
            foreach (SurveyObservation obs in m3ObsList)
            {
                obs.AddToProject(m3Project);
            }
        }

        public void UpdateObservationTravelTimeOwtFromSelected(List<IGeodeticNetworkObservationMeasurement> observationDataList, List<int> observationDataSelectedList)
        {
            // The list is rebuilt from the selection; a null measurement gets NaN, so the list
            // keeps one entry per selected measurement.
            this.m3ObsTraveltimeOwtList.Clear();
            // Selected indices address observationDataList directly, so an index outside it
            // throws.
            foreach (Int32 selIdx in observationDataSelectedList)
            {
                IGeodeticNetworkObservationMeasurement observationMeasurement = observationDataList[selIdx];
                if (observationMeasurement != null)
                {
                    this.m3ObsTraveltimeOwtList.Add(observationMeasurement.GetObservationTATCorrectedOwt_s());
                }
                else
                {
                    this.m3ObsTraveltimeOwtList.Add(Double.NaN);
                }
            }
        }

        /// <summary>
        /// Applies to the list observations only, not to the filtered observation.
        /// </summary>
        public void SetDimensionAll(Int32 dimension)
        {
            foreach (SurveyObservation observation in m3ObsList)
            {                
                observation.SetDimension(dimension);
            }
        }

        /// <summary>
        /// Like SetDimensionAll, this reaches only the list observations.
        /// </summary>
        public void SetDeselectionDistanceAll(move3DeselectionType deselectionType)
        { 
             foreach(SurveyObservation observation in m3ObsList)
            {
                observation.SetDeselectionDistance(deselectionType);
            }
        }
        #endregion

        #region Selected Observation pointing to measurement

        /// <summary>
        /// The label must be the prefix plus a one-based number: "#3" removes the observation whose
        /// processing index is 2. A label that is not found gives -1, and RemoveAt then throws.
        /// </summary>
        public void DeleteSelectedMeasurementFromIndex(String selectedMeasurementLabel)
        {
            // "#3" becomes 2, which is then looked up among the processing indices to find the
            // list position.
            Int32 selectedIndex = MeasurementLabelToIndex(prefixMeasurementIndex, selectedMeasurementLabel);

            Int32 listPosition = this.m3ObsSelectedIndexesUsedForProcessing.IndexOf(selectedIndex);

            // The same position is removed from the travel-time list and the observation list,
            // keeping them aligned.
            this.m3ObsTraveltimeOwtList.RemoveAt(listPosition);
            this.m3ObsList.RemoveAt(listPosition);
            this.m3ObsSelectedIndexesUsedForProcessing.RemoveAll(x => x == selectedIndex);

            // Update the index on the new elements having positions below the removed items
            for (int idx = 0; idx < this.m3ObsSelectedIndexesUsedForProcessing.Count; idx++)
            {
                // Reader indices above the deleted one move down by one: processing indices [0, 2,
                // 3], deleting "#3", lose position 1, and [0, 3] becomes [0, 2].
                Int32 oldValue = this.m3ObsSelectedIndexesUsedForProcessing[idx];
                if (oldValue > selectedIndex)
                {
                    this.m3ObsSelectedIndexesUsedForProcessing[idx] = oldValue - 1;
                }
            }

            // The selection moves to the last remaining observation, or -1 when none is left; with
            // individual measurements the labels are rebuilt from the renumbered indices, so the
            // example gives "#1" and "#3".
            this.m3ObsSelectedIndex = this.Count - 1;
            this.selectedMeasurementNamesList = this.GetSelectedMeasurementNamesList(this.filterApplied);
        }
        #endregion

        #region Measurement methods

        /// <summary>
        /// Labels follow the processing indices, one-based, for individual measurements; for any
        /// other filter the list holds only the filter's name.
        /// </summary>
        public List<string> GetSelectedMeasurementNamesList(NmSurveyObservation.MeasurementsFilterTypes measurementsFilter)
        {
            List<String> items = new List<String>();
            if (measurementsFilter == NmSurveyObservation.MeasurementsFilterTypes.IndividualMeasurements)
            {
                foreach (int selected in this.m3ObsSelectedIndexesUsedForProcessing)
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
        /// "#3" gives 2; text after the prefix that is not an integer gives -1, and a label shorter
        /// than the prefix makes Substring throw.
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
        /// Uses the sound velocity of the reader measurement behind this container's selected
        /// observation. The positions are not used.
        /// </summary>
        public double CalcRangeFromOwt(EVector3D posFrom, EVector3D posTo, double owt_s, GeodeticNetworkObservationContainer geodeticNetworkObservationContainer)
        {
            // The selected position is mapped to its reader index, whose sound velocity scales the
            // time: 0.01 s at 1500 m/s gives 15 m. A selection of -1 throws on the list lookup.
            Int32 selectedIndex = this.SelectedObservationIndex;
            Double svUsed = geodeticNetworkObservationContainer.GetObservationAt(this.m3ObsSelectedIndexesUsedForProcessing[selectedIndex]).SoundVelocity_mps;
            return owt_s * svUsed;
        }

        /// <summary>
        /// Same lookup as CalcRangeFromOwt, but divides: 15 m at 1500 m/s gives 0.01 s. A zero or
        /// negative velocity returns NaN, and a NaN velocity also gives NaN through the division.
        /// </summary>
        public double CalcOwtFromRange(EVector3D posFrom, EVector3D posTo, double range_m, GeodeticNetworkObservationContainer geodeticNetworkObservationContainer)
        {
            Int32 selectedIndex = this.SelectedObservationIndex;
            Double svUsed = geodeticNetworkObservationContainer.GetObservationAt(this.m3ObsSelectedIndexesUsedForProcessing[selectedIndex]).SoundVelocity_mps;
            if (svUsed <= 0.0) return Double.NaN;
            return range_m / svUsed;
        }
        #endregion
    }
}
