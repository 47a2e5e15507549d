/*
 * Repeatedly computes cut and fill volumes and areas between two survey models inside a boundary,
 * and publishes them as live data. The constructor takes the candidate lists from the surface
 * selection window, builds a display name from the two models and registers the instance as a
 * timer target of the data model. On each tick, once the configured number of seconds has passed,
 * onTick runs the difference-volume calculation on a background task. A continuation on the
 * synchronization context captured by onTick then stores the results in six fields and pushes each
 * one, converted to display units, to the live data handler. The grid shows the model and boundary
 * choices, the update period and the last stored results.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NaviModel.Live_Data {
    public class LiveVolumeInfoProvider : LiveDataProviderNode, DataModel.TimerTarget {
        /// <summary>
        /// Candidate lists offered as choices in the grid. They are taken once, when the instance
        /// is built.
        /// </summary>
        private readonly List<DBSurvey.DBGeo> _vModels1;
        private readonly List<DBSurvey.DBGeo> _vModels2;
        private readonly List<ENMSelectable> _vBoundary;
        private readonly DBSurvey.DBGeo _model1;
        private readonly DBSurvey.DBGeo _model2;
        private readonly ENMSelectable _boundary;

        /// <summary>
        /// Last results in base units, converted through GlobalUnitScheme only when published or
        /// shown. They stay 0 until the first calculation completes.
        /// </summary>
        private double _dVolAbove;
        private double _dVolBelow;
        private double _dVolCut;
        private double _dAreaTotal;
        private double _dAreaAbove;
        private double _dAreaBelow;

        /// <summary>
        /// Seconds between recalculations. lastUpdate starts at DateTime.MinValue, so the first
        /// tick always starts a calculation.
        /// </summary>
        private double _updateFrequence = 60;
        private DateTime lastUpdate = DateTime.MinValue;

        public LiveVolumeInfoProvider(DBSurvey.DBGeo model1, DBSurvey.DBGeo model2, ENMSelectable boundary) {
            ModelInformation modelsForVolumeCalculations = SelectSurfacesWindow.GetModelsForVolumeCalculations();
            _vModels1 = modelsForVolumeCalculations.vModels1;
            _vModels2 = modelsForVolumeCalculations.vModels2;
            _model1 = model1;
            _model2 = model2;
            _boundary = boundary;
            _vBoundary = modelsForVolumeCalculations.vBoundarys;

            // The name omits repeated parts. With the same survey, only the two geo values are
            // listed; when the geo texts match, the two surveys are listed; otherwise both models
            // are written out in full.
            if (_model1.sur == _model2.sur) {
                EModel.Name = $"Volume {_model1.sur} - {_model1.geo} vs {_model2.geo}";
            }
            else if (_model1.geo.ToString() == _model2.geo.ToString()) {
                EModel.Name = $"Volume {_model1.sur}  vs {_model2.sur} - {_model1.geo}";
            }
            else {
                EModel.Name = $"Volume {_model1} vs {_model2}";
            }

            GlobalSingleton.DataModel.addTimerTarget(this);
        }

        /// <summary>
        /// Executed every tick
        /// </summary>
        public void onTick() {
            var now = DateTime.Now;
            // The interval is measured from when the last calculation started, not from when it
            // finished.
            if ((now - lastUpdate).TotalSeconds >= _updateFrequence) {
                lastUpdate = now;

                // FromCurrentSynchronizationContext is evaluated on the thread that calls onTick,
                // so the continuation runs back in that context and the fields are written there.
                Task.Factory.StartNew(() => {
                    EPolygon2D poLimit = GenerateVolumeReport.getBoundary(_boundary);

                    // model1 is passed whole, while model2 is passed as its survey and its geo
                    // text.
                    return DBSurvey.wCalculateDifferenceVolume(_model1, _model2.sur, _model2.geo.ToString(), poLimit, 0, null, null);

                })
                .ContinueWith((result) => {
                    // Reading Result on a faulted task throws, so a failed calculation leaves the
                    // fields and published values unchanged.
                    VolumeReportResult volumeData = result.Result;
                    _dVolAbove = volumeData.vAbove;
                    _dVolBelow = volumeData.vBelow;
                    // Net volume is cut minus fill: 120 above and 45 below gives 75.
                    _dVolCut = volumeData.vAbove - volumeData.vBelow;
                    // Total area also counts the part where both surfaces are equal. For example,
                    // 30 + 20 + 5 gives 55, while cut area plus fill area is only 50.
                    _dAreaTotal = volumeData.aAbove + volumeData.aBelow + volumeData.aEqual;
                    _dAreaAbove = volumeData.aAbove;
                    _dAreaBelow = volumeData.aBelow;

                    // Each value is converted to the current display unit and tagged with that
                    // unit's base name under the "Volume Info" group.
                    GlobalSingleton.LiveDataHandler.AddData(this, GlobalUnitScheme.GetVolumeValue(_dVolAbove), "Cut volume", "Volume Info", GlobalUnitScheme.GetVolumeUnitBaseName());
                    GlobalSingleton.LiveDataHandler.AddData(this, GlobalUnitScheme.GetVolumeValue(_dVolBelow), "Fill volume", "Volume Info", GlobalUnitScheme.GetVolumeUnitBaseName());
                    GlobalSingleton.LiveDataHandler.AddData(this, GlobalUnitScheme.GetVolumeValue(_dVolCut), "Cut-Fill volume", "Volume Info", GlobalUnitScheme.GetVolumeUnitBaseName());
                    GlobalSingleton.LiveDataHandler.AddData(this, GlobalUnitScheme.GetAreaValue(_dAreaTotal), "Total area", "Volume Info", GlobalUnitScheme.GetAreaUnitBaseName());
                    GlobalSingleton.LiveDataHandler.AddData(this, GlobalUnitScheme.GetAreaValue(_dAreaAbove), "Cut area", "Volume Info", GlobalUnitScheme.GetAreaUnitBaseName());
                    GlobalSingleton.LiveDataHandler.AddData(this, GlobalUnitScheme.GetAreaValue(_dAreaBelow), "Fill area", "Volume Info", GlobalUnitScheme.GetAreaUnitBaseName());

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// These entries are added before the base entries, so they appear first in the grid.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            dgc.addList("Model 1", "_model1", _vModels1, "Model 1 to use in the volume calculations");
            dgc.addList("Model 2", "_model2", _vModels2, "Model 2 to use in the volume calculations");
            dgc.addList("Boundary", "_boundary", _vBoundary, "Boundary to use in the volume calculations");

            dgc.addDouble("Update frequence", "_updateFrequence", "sec.", 1, 2, "How often should new Volume information be calculated");

            dgc.addCategory("Volume Info");
            dgc.addDoubleReadOnly("Cut volume", GlobalUnitScheme.GetVolumeValue(_dVolAbove), GlobalUnitScheme.GetVolumeUnitBaseName());
            dgc.addDoubleReadOnly("Fill volume", GlobalUnitScheme.GetVolumeValue(_dVolBelow), GlobalUnitScheme.GetVolumeUnitBaseName());
            dgc.addDoubleReadOnly("Cut-Fill volume", GlobalUnitScheme.GetVolumeValue(_dVolCut), GlobalUnitScheme.GetVolumeUnitBaseName());
            dgc.addDoubleReadOnly("Total area", GlobalUnitScheme.GetAreaValue(_dAreaTotal), GlobalUnitScheme.GetAreaUnitBaseName());
            dgc.addDoubleReadOnly("Cut area", GlobalUnitScheme.GetAreaValue(_dAreaAbove), GlobalUnitScheme.GetAreaUnitBaseName());
            dgc.addDoubleReadOnly("Fill are", GlobalUnitScheme.GetAreaValue(_dAreaBelow), GlobalUnitScheme.GetAreaUnitBaseName());
            base.GetDynamicGrid(dgc);
        }

        /// <summary>
        /// Returns null when no surface settings are obtained. Settings model1 becomes the first
        /// model and settings model0 the second.
        /// </summary>
        public static LiveVolumeInfoProvider GetLiveDataProducer() {
            SurfaceSettings surfaceSettings = SelectSurfacesWindow.getSurfaceSettings();
            if (surfaceSettings == null) { return null; }

            return new LiveVolumeInfoProvider(surfaceSettings.model1, surfaceSettings.model0, surfaceSettings.boundary);
        }

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "LiveVolumeInfoProvider"; }

        /// <summary>
        /// Indexes entries 0 and 1, so the list must hold at least two keys.
        /// </summary>
        public override string GetName(List<TimeSeriesKey> dataProviders) => $"Volume Info between {dataProviders[0].DataProvider}({dataProviders[0].DataName}) and {dataProviders[1].DataProvider}({dataProviders[1].DataName})";
    }
}
