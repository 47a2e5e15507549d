using System;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.CrossCheckCalculator;

namespace NaviModel.SVToolbox
{
    /// <summary>
    /// Wrapper class for overlap filters
    /// </summary>
    public class NMFilterSettings : IOverlapFilterUI, ICloneable
    {
        /// <summary>
        /// Internal GUI-implementation
        /// </summary>
        private IOverlapFilterUI _filterUI;
        /// <summary>
        /// Constructor to create GUI-class containing method to avail of the correct GUI.
        /// </summary>
        /// <param name="filter">object</param>
        /// <returns>NMFilterSettings-object containing overlap-filter</returns>
        public NMFilterSettings(IOverlapFilter filter)
        {
            _filterUI = FilterSettingsUIFactory.CreateFilterUI(filter);
        }

        /// <summary>
        /// Accessor-method to get the overlap-filter related to the GUI.
        /// </summary>
        public IOverlapFilter Filter
        {
            get { return _filterUI.Filter; }
            // Setting a filter builds a new UI, so values typed into the old UI and not yet read
            // back are dropped.
            set { _filterUI = FilterSettingsUIFactory.CreateFilterUI(value); }
        }

        /// <summary>
        /// Method to call the method in F2 for the underlying GUI-class 
        /// With readOnly = true, GUI is only used to show information and overlap-filters are not editable
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc, bool readOnly = false)
        {
            // The grid binds field names against this client object; the inner UI sets itself as
            // client before adding its own fields.
            dgc.currentClientObject = this;
            _filterUI.GetDynamicGrid(dgc, readOnly);
        }

        /// <summary>
        /// Method to call the method in the file-dialogue for the underlying GUI-class
        /// </summary>
        /// <param name="v">an open Alvetro.ctrls-instance</param>
        /// <param name="readOnly">optional parameter (default = false)</param>
        public void ExposeGui(Handler v, bool readOnly = false)
        {
            _filterUI.ExposeGui(v, readOnly);
        }

        /// <summary>
        /// Clone method
        /// </summary>
        /// <returns>a clone of the object</returns>
        public object Clone()
        {
            // Reading Filter first writes the UI values into the filter, so the clone carries what
            // is shown; a filter that is not ICloneable fails here.
            return new NMFilterSettings((_filterUI.Filter as ICloneable).Clone() as IOverlapFilter);
        }
    }

    /// <summary>
    /// Factory class to pass correct GUI to related underlying overlap-filter
    /// </summary>
    public class FilterSettingsUIFactory
    {
        /// <summary>
        /// Method to create correct GUI
        /// Using a switch pattern fitting reflection-type of overlap-filter.
        /// </summary>
        /// <param name="filter">overlap-filter with possible angleAccepted and uncertainties</param>
        /// <returns>the correct GUI for the specified type of overlap-filter</returns>
        public static IOverlapFilterUI CreateFilterUI(IOverlapFilter filter)
        {
            // Every filter type needs its own case here; any other type throws, which also stops
            // NMFilterSettings from being built.
            switch (filter )
            {
                case OverlapAngleFilter angle: return new OverlapAngleFilterUI(angle);
                case OverlapNULLFilter _: return new OverlapNullFilterUI(filter as OverlapNULLFilter);
                default: throw new ArgumentException("UI Wrapper is not implemented for the filter type specified", nameof(filter));
            }
        }
    }

    /// <summary>
    /// Control which has angle-input and overlap-filter
    /// </summary>
    public class OverlapAngleFilterUI : IOverlapFilterUI
    {
        private OverlapAngleFilter _filter;
        /// <summary>
        /// Edits go to these copies and reach the filter only when Filter is read.
        /// </summary>
        private double _angle;
        private double _angleUncert;

        /// <summary>
        /// Constructor of GUI-class
        /// </summary>
        /// <param name="filter">an angle filter</param>
        public OverlapAngleFilterUI(OverlapAngleFilter filter)
        {
            _filter = filter;
            _angle = _filter.OverlapAngle_deg;
            _angleUncert = _filter.AcceptedUncertainty_deg;
        }

        /// <summary>
        /// Method to put the GUI from here to the F3 tab "Filter"-settings
        /// </summary>
        /// <param name="v">an open Alvetro.ctrls-instance</param>
        /// <param name="readOnly">true => only information is shown in the GUI, false => filter-parameters are editable</param>
        public void ExposeGui(Handler v , bool readOnly = false)
        {
            // Only the third argument differs between modes; in read-only mode the controls are
            // shown but not editable.
            v.DoubleWithDirectionUnit("Overlap Angle", ref _angle, 1.0, "", !readOnly);
            v.DoubleWithDirectionUnit("Angle uncertainty", ref _angleUncert, 1.0, "", !readOnly);
        }

        /// <summary>
        /// Method to pass information from angle-input from GUI to filter
        /// </summary>
        public IOverlapFilter Filter                                      
        {
            get
            {
                // The getter has a side effect: every read copies the edited angles into the
                // shared filter.
                _filter.OverlapAngle_deg = _angle;
                _filter.AcceptedUncertainty_deg = _angleUncert;
                return _filter;
            }
        }

        /// <summary>
        /// Method to gather information from filter to angle-input from GUI
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc, bool readOnly = false)
        {
            dgc.currentClientObject = this;
            // The string names must match the private fields, because the grid binds by field
            // name.
            dgc.addDoubleWithDirectionUnit("Angle", "_angle", "Overlap incident angle accepted [deg].").setReadOnly(readOnly);
            dgc.addDoubleWithDirectionUnit("Angle uncertainty", "_angleUncert", "Overlap incident angle uncertainty [deg].").setReadOnly(readOnly);
        }
    }

    /// <summary>
    /// GUI-class without control in F3, but with information in F2
    /// </summary>
    public class OverlapNullFilterUI : IOverlapFilterUI
    {
        private OverlapNULLFilter _filter;

        /// <summary>
        /// Constructor of GUI-class
        /// </summary>
        /// <param name="filter">null-filter (no filtering)</param>
        public OverlapNullFilterUI(OverlapNULLFilter filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Method to put the GUI from here to the F3 tab "Filter"- setttings => here only a separator
        /// </summary>
        /// <param name="v">an open Alvetro.ctrls-instance</param>
        /// <param name="readOnly">true => no controls => so bool has no effect</param>
        public void ExposeGui(Handler v, bool readOnly = false)
        {
            // The null filter has no parameters, so only a separator is shown and readOnly is
            // ignored.
            v.Separator("Yes MyOverlapNULLFilterUI");
        }

        /// <summary>
        /// Method to pass information from GUI to filter
        /// </summary>
        public IOverlapFilter Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// Method to gather information from filter to GUI
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc, bool readOnly = false)
        {
            // Nothing is added, so a null filter shows no settings beyond the filter name.
            dgc.currentClientObject = this;
        }
    }
}
