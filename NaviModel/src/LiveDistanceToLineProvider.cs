using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils.LiveData;
using CaltaTec;

namespace NaviModel
{
    // Gives live data Distance from a reference system to a line and provides a rendering of the two 3D objects
    public class LiveDistanceToLineProvider : Live_Data.LiveDistanceProviderBase
    {
        /// <summary>
        /// Any selectable object that can give a polyline; the distance is measured to its nearest
        /// point.
        /// </summary>
        private NMReference<ENMSelectable> _line = new NMReference<ENMSelectable>();

        /// <summary>
        /// Both points are in metres; they are scaled ×100 to centimetres only for drawing.
        /// </summary>
        private EVector3D _knownPoint_m;
        private EVector3D _pointOnLine_m;

        private double _distance;

        /// <summary>
        /// Function that is called when the properties has changed via the grid view or in any other way 
        /// </summary>
        /// <param name="index">The property index</param>
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
        }

        /// <summary>
        /// Factory for creating the object
        /// </summary>
        /// <returns></returns>
        public static LiveDistanceToLineProvider GetLiveDataNode()
        {
            LiveDistanceToLineProvider ldp = new LiveDistanceToLineProvider();
            ldp.Init();
            return ldp;
        }

        #region specific functions
        ///////////////////////////////////////////////////////////////////////
        // Run when the component is created
        // Initialize specific variables here
        private void Init()
        {
            // Modal dialog to choose the tracked object and the line. If it is cancelled, nothing
            // is set.
            var s = new SelectLine();
            var af = new AutoForm(s, "Select Line", 300, false, null, null,600);
            if (af.ShowDialog(GlobalSingleton.MF))
            {
                FromRef = s.From;
                _line = s.Line;
                UpdateInfo();
            }
            showTo = false;

        }

        private void UpdateInfo()
        {
            SetName();
            CalculateDistance();
        }

        /// <summary>
        /// The distance from the reference position to the line
        /// </summary>
        public double Distance
        {
            get { return _distance; }
            private set
            {
                _distance = value;
                GlobalSingleton.LiveDataHandler.AddData(this, _distance, "Distance to Line", "Distance", "Meter");
            }
        }

        private class SelectLine : SelroNor.AutoForm.Host
        {
            public NMReference<ENMSelectable> Line = new NMReference<ENMSelectable>();
            public NMReference<E3DLink> From = new NMReference<E3DLink>();

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Selectable<E3DLink>("From", From, "From");
                v.SingleLine("Line", Line);
            }
        }
        #endregion
        // Export
        #region RequiredByBase
        //////////////////////////////////////
        // Get the typename. Is used by decendant class
        public override string GetTypeName()
        {   // Also implement "GetTypeName" typeless
            return s_GetTypeName();
        }
        // Typeless typename to allow use from static functions
        public static string s_GetTypeName()
        {
            return "LiveDistanceToLineProvider";
        }

        /// <summary>
        /// Called when the properties to show in the Properties Grid are to be decided
        /// </summary>
        /// <param name="dgc">The Properties Grid to show the data in</param>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Information");
            dgc.addSingleLine("Line", _line, "");
            base.GetDynamicGrid(dgc);
        }

        public void SetName()
        {
            EModel.Name = $"Distance from: {From} to line: {_line?.Target}";
        }

        public override bool OnTimer(int ticks)
        {
            if (From == null || _line?.Target == null)
            {
                return base.OnTimer(ticks);
            }
            // create dirtychecker
            DirtyCheck dc = DirtyCheck.begin(this, nameof(LiveDistanceToLineProvider))
                .add(From?.Easting)
                .add(From?.Northing)
                .add(From?.Depth)
                .add(_pointOnLine_m?.X)
                .add(_pointOnLine_m?.Y)
                .add(_pointOnLine_m?.Z);
            
            //check for dirtycheck - if something has changed
            if (dc.isDirty())
            {
                SetName();
                CalculateDistance();
            }
            return base.OnTimer(ticks);
        }

        private void CalculateDistance()
        {
            if (_line?.Target == null || From == null)
            {
                return;
            }
            // find the nearest point along the line from reference position
            var pos = new CurvedAxis(_line.Target.getPolylineCollectionLine());
            var pos_m = From.GetCenterPositionENZ_cm()*0.01;
            _knownPoint_m = pos_m;
            // The previous known point is already overwritten even if no nearest point is found.
            _pointOnLine_m = pos?.findNearestAlong(pos_m)?.alongPoint;

            if (_pointOnLine_m == null)
            {
                return;
            }
            // Horizontal distance only: a difference in depth between the object and the line does
            // not count.
            Distance = _pointOnLine_m.horizontalDistance(pos_m);
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = true;
        }

        /// <summary>
        /// Suport for rendering component in the GL canvas
        /// </summary>
        /// <param name="Glp"></param>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (_knownPoint_m == null)
            {
                return;
            }
            if (_pointOnLine_m == null)
            {
                return;
            }
            EVector3D from = _knownPoint_m * 100;
            EVector3D To = _pointOnLine_m * 100;

            // The bearing from the line point toward the object. Both points are in centimetres.
            double bear = To.bearingTo(from);
            NaviModel.Live_Data.LiveDistanceProviderGen2.DrawDistanceProvider(Glp, To, from, Distance, bear, _liveDistanceSettings);
        }

        /// <summary>uses the provided event (and payload) to take an appropiate action</summary>
        /// <param name="nEvent">the event that occured</param>
        /// <param name="o">payload</param>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                UpdateInfo();
            }
            base.Notify(nEvent, o);
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Saved under the "DTM1" key, so existing projects load with that key name.
            ser.SerializeReference(_line, "DTM1");
        }

        public override bool IsValidData()
        {
            if (From == null)
            {
                return false;
            }
            if (!From.IsValidData() || _line?.Target == null)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
