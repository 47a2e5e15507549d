/*
 * Backs a dialog for choosing which measurements of one geodetic network observation are used.
 * Each measurement gets a numbered label and a check flag, seeded from a list of selected indices.
 * Minimum, maximum, average and median are computed both as range and as travel time: once for all
 * measurements, and again for the checked ones whenever the GUI reports changed values. UseRange
 * chooses which of the two is displayed. GetSelectedList turns the flags back into indices in the
 * form the constructor takes, and the measurement, flag and label lists share indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroNor;
using Alvetro.GeodeticNetworks.Readers;
using Alvetro.Utils;

namespace NaviModel.MOVE3
{
    public class NmSurveyObservationMeasurementDlg : SelroNor.AutoForm.Host
    {
        /// <summary>
        /// Number of decimal places passed as precision when travel-time statistics are shown.
        /// </summary>
        protected const int TravelTimeDecimalOffset = 4;

        protected StatContainer statSelectedRange = new StatContainer();
        protected StatContainer statAllRange = new StatContainer();
        protected StatContainer statSelectedOwt = new StatContainer();
        protected StatContainer statAllOwt = new StatContainer();

        /// <summary>
        /// Holds the four statistics of one value set. Every field starts as NaN, which is also
        /// what the update methods write when there is nothing to summarise.
        /// </summary>
        protected class StatContainer
        {
            public StatContainer() : this(double.NaN, double.NaN, double.NaN, double.NaN)
            {
            }

            protected double minVal = double.NaN;
            protected double maxVal = double.NaN;
            protected double avgVal = double.NaN;
            protected double medianVal = double.NaN;

            public StatContainer(double minVal, double maxVal, double avgVal, double medianVal)
            {
                this.minVal = minVal;
                this.maxVal = maxVal;
                this.avgVal = avgVal;
                this.medianVal = medianVal;
            }

            public double Min { get { return minVal; } set { minVal = value; } }
            public double Max { get { return maxVal; } set { maxVal = value; } }
            public double Avg { get { return avgVal; } set { avgVal = value; } }
            public double Median { get { return medianVal; } set { medianVal = value; } }
        }

        /// <summary>
        /// Set once in the constructor. The flag and label lists are built from it with matching
        /// indices, and the statistics loops index these lists together.
        /// </summary>
        protected readonly List<IGeodeticNetworkObservationMeasurement> measurementsList = null;
        protected List<bool> measurementsSelectedList = new List<bool>();
        protected List<string> measurementsToStringList = new List<string>();

        /// <summary>
        /// Rebuilt by the update methods on each non-empty recalculation, so they stay null until a
        /// non-empty set has been summarised.
        /// </summary>
        protected MovingFilter statBufferRange = null;
        protected MovingFilter statBufferAllRange = null;

        protected MovingFilter statBufferOWT = null;
        protected MovingFilter statBufferAllOWT = null;

        /// <summary>
        /// Labels are one-based: the first measurement becomes "#1 - " followed by its ToString().
        /// Every flag starts false, and each listed index is then set true. A repeated index is
        /// harmless, but an index outside the list makes the List indexer throw
        /// ArgumentOutOfRangeException. Both statistic sets are computed at the end.
        /// </summary>
        public NmSurveyObservationMeasurementDlg
        (List<IGeodeticNetworkObservationMeasurement> measurementsList, 
        List<int> measurementsSelected)
        {
            // Ranges are shown by default; setting UseRange to false shows travel times instead.
            UseRange = true;

            this.measurementsList = measurementsList;

            int i = 1;
            foreach (IGeodeticNetworkObservationMeasurement m in measurementsList)
            {
                string s = "#" + i++.ToString() + " - " + m.ToString();         // Much better to use consistent numbering for all DLG references than just a runing number
                measurementsToStringList.Add(s);
                measurementsSelectedList.Add(false);
            }

            foreach (int iSelected in measurementsSelected)
            {
                measurementsSelectedList[iSelected] = true;
            }

            UpdateStatistics();
            UpdateSelectedStatistics();
        }

        /// <summary>
        /// Takes the measurements and the selected indices from the container; the main constructor
        /// applies the same index rules.
        /// </summary>
        public NmSurveyObservationMeasurementDlg(GeodeticNetworkObservationContainer geodeticNetworkContainer)
            : this(geodeticNetworkContainer.GetObservationList(), geodeticNetworkContainer.GetSelectionList())
        {
        }

        public bool UseRange { get; set; }

        /// <summary>
        /// Summarises every measurement, checked or not, once as range in meters and once as
        /// TAT-corrected one-way time in seconds. An empty list resets both containers to NaN. A
        /// new filter sized to the measurement count is built on every call.
        /// </summary>
        protected void UpdateStatistics()
        {
            int sz = measurementsList.Count;

            if (sz <= 0)
            {
                statAllRange.Max = double.NaN;
                statAllRange.Min = double.NaN;
                statAllRange.Avg = double.NaN;
                statAllRange.Median = double.NaN;

                statAllOwt.Max = double.NaN;
                statAllOwt.Min = double.NaN;
                statAllOwt.Avg = double.NaN;
                statAllOwt.Median = double.NaN;

                return;
            }

            statBufferAllRange = new MovingFilter(sz);
            statBufferAllOWT = new MovingFilter(sz);

            foreach (IGeodeticNetworkObservationMeasurement m in measurementsList)
            {
                statBufferAllRange.Add(m.ObservationRange_m);
                statBufferAllOWT.Add(m.GetObservationTATCorrectedOwt_s());
            }

            statAllRange.Max = statBufferAllRange.Max;
            statAllRange.Min = statBufferAllRange.Min;
            statAllRange.Avg = statBufferAllRange.Average;
            statAllRange.Median = statBufferAllRange.Median;

            statAllOwt.Max = statBufferAllOWT.Max;
            statAllOwt.Min = statBufferAllOWT.Min;
            statAllOwt.Avg = statBufferAllOWT.Average;
            statAllOwt.Median = statBufferAllOWT.Median;
        }

        /// <summary>
        /// Works like UpdateStatistics but only over checked measurements, with the filter sized to
        /// the checked count. With nothing checked, both selected containers become NaN. It walks
        /// measurementsList by index and reads the flag at the same index, so the two lists must
        /// have equal length.
        /// </summary>
        protected void UpdateSelectedStatistics()
        {
            int sz = measurementsSelectedList.Count((x) => x);
            if (sz <= 0)
            {
                statSelectedRange.Max = double.NaN;
                statSelectedRange.Min = double.NaN;
                statSelectedRange.Avg = double.NaN;
                statSelectedRange.Median = double.NaN;

                statSelectedOwt.Max = double.NaN;
                statSelectedOwt.Min = double.NaN;
                statSelectedOwt.Avg = double.NaN;
                statSelectedOwt.Median = double.NaN;

                return;
            }

            statBufferRange = new MovingFilter(sz);
            statBufferOWT = new MovingFilter(sz);
            for (int i = 0; i < measurementsList.Count; i++)
            {
                if (measurementsSelectedList[i])
                {
                    statBufferRange.Add(measurementsList[i].ObservationRange_m);
                    statBufferOWT.Add(measurementsList[i].GetObservationTATCorrectedOwt_s());
                }
            }

            statSelectedRange.Max = statBufferRange.Max;
            statSelectedRange.Min = statBufferRange.Min;
            statSelectedRange.Avg = statBufferRange.Average;
            statSelectedRange.Median = statBufferRange.Median;

            statSelectedOwt.Max = statBufferOWT.Max;
            statSelectedOwt.Min = statBufferOWT.Min;
            statSelectedOwt.Avg = statBufferOWT.Average;
            statSelectedOwt.Median = statBufferOWT.Median;
        }

        /// <summary>
        /// Returns the checked indices in ascending order; for example, flags [false, true, true]
        /// give [1, 2].
        /// </summary>
        public List<int> GetSelectedList()
        {
            List<int> result = new List<int>();

            for (int i = 0; i < measurementsSelectedList.Count; i++)
            {
                if (measurementsSelectedList[i])
                    result.Add(i);
            }

            return result;
        }

        /// <summary>
        /// The checkboxes edit measurementsSelectedList by reference. When the handler reports
        /// changed values, the selected statistics are recomputed after this pass has already drawn
        /// them. The all-measurements statistics stay as computed in the constructor.
        /// </summary>
        public void ExposeGui(AutoControl.Handler v)
        {
            v.LabelHeader("Select Measurements and evaluate statistics");

            v.Section("Observation Measurements", false);
            v.CheckBoxes("Measurements", ref measurementsSelectedList, measurementsToStringList);
            v.Buttons("SelectDeselectAll", new []{"Select All", "Deselect All"}, OnClickAction);

            v.Section("Statistics Selected", false);
            DisplayMeasurementsStatistics(v, GetSelectedStatContainer());

            v.Section("Statistics All Measurements", false);
            DisplayMeasurementsStatistics(v, GetAllStatContainer());

            if (v.varsChanged())
                UpdateSelectedStatistics();
        }

        /// <summary>
        /// Button index 0 checks every measurement and 1 unchecks every measurement, while other
        /// indices do nothing. The flags change in place, and no statistics are recomputed here.
        /// </summary>
        private void OnClickAction(int btnIdx)
        {
            if (btnIdx == 0)
                SelectAllMeasurements();
            else if (btnIdx == 1)
                DeselctAllMeasurements();
        }

        private void DeselctAllMeasurements()
        {
            ToggleAllMeasurements(false);
        }

        /// <summary>
        /// Sets every flag to the same state and keeps the list length unchanged.
        /// </summary>
        private void ToggleAllMeasurements(bool checkState)
        {
            for (int i = 0; i < measurementsSelectedList.Count; i++)
            {
                measurementsSelectedList[i] = checkState;
            }
        }

        private void SelectAllMeasurements()
        {
            ToggleAllMeasurements(true);
        }

        /// <summary>
        /// Both container getters choose by UseRange, returning the range container when it is true
        /// and the travel-time container otherwise.
        /// </summary>
        private StatContainer GetAllStatContainer()
        {
            if (UseRange)
                return statAllRange;
            return statAllOwt;
        }

        private StatContainer GetSelectedStatContainer()
        {
            if (UseRange)
                return statSelectedRange;
            return statSelectedOwt;
        }

        private void DisplayMeasurementsStatistics(AutoControl.Handler v, StatContainer statContainer)
        {
            double min = statContainer.Min;
            double max = statContainer.Max;
            double avg = statContainer.Avg;
            double median = statContainer.Median;

            // The values are copies, so any edits made in these fields never reach the containers.
            // Ranges are shown in the project's XY unit, travel times in seconds.
            if (UseRange)
            {
                v.DoubleWithXYUnit("Min", ref min);
                v.DoubleWithXYUnit("Max", ref max);
                v.DoubleWithXYUnit("Avg", ref avg);
                v.DoubleWithXYUnit("Median", ref median);
                return;
            }

            // Travel times are shown with TravelTimeDecimalOffset (4) as precision, while the
            // range rows above pass no precision argument.
            v.DoubleWithTravelTimeUnit("Min", ref min, precision: TravelTimeDecimalOffset);
            v.DoubleWithTravelTimeUnit("Max", ref max, precision: TravelTimeDecimalOffset);
            v.DoubleWithTravelTimeUnit("Avg", ref avg, precision: TravelTimeDecimalOffset);
            v.DoubleWithTravelTimeUnit("Median", ref median, precision: TravelTimeDecimalOffset);
        }
    }
}
