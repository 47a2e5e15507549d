/*
 * Measures the offset from a selected reference object to a DTM surface at the same horizontal
 * position and publishes Range 3D, Range 2D, Bearing and dX, dY, dZ. Init asks the user to pick
 * the reference and the DTM. OnTimer recomputes only when the reference's name or position, the
 * DTM name or the last surface point changes, and CalculateDistance samples the DTM height under
 * the reference. Positions arrive in centimetres and are converted to metres for the published
 * values and for _toPos; DrawGL scales them back to centimetres.
 */
using System;
using CaltaTec;

using Alvetro.Common.DTM;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;

namespace NaviModel
{
    // Gives live data for distance, Range2D and Range3D between a reference object and a DTM
    public class LiveDistanceToDTMProvider : Live_Data.LiveDistanceProviderBase
    {
        /// <summary>
        /// The chosen DTM; Serialize stores it under the key DTM1.
        /// </summary>
        private NMReference<BaseSurvey> _dtm1 = new NMReference<BaseSurvey>();

        /// <summary>
        /// Last surface point below the reference, in metres; null until a height has been found.
        /// </summary>
        private EVector3D _toPos;

        private double _Range3D_m;
        private double _Range2D_m;
        private double _Bearing_deg;
        /// <summary>
        /// False after a position where the DTM returned no height; IsValidData reports it.
        /// </summary>
        private bool valid = true;
        /// <summary>
        /// Factory for creating class
        /// </summary>
        /// <returns></returns>
        public static LiveDistanceToDTMProvider GetLiveDataNode()
        {
            LiveDistanceToDTMProvider ldp = new LiveDistanceToDTMProvider();
            ldp.Init();
            return ldp;
        }

        #region specific functions
        /////////////////////////////////////////////////////////////////////////
        // Run when the component is created
        private void Init()
        {
            var s = new SelectDTM();
            AutoForm af = new AutoForm(s, "Select DTM",300,false,null,null, 600);
            // If the dialog is cancelled, FromRef and _dtm1 stay unset, so OnTimer and
            // CalculateDistance return early until both are set.
            if (af.ShowDialog(GlobalSingleton.MF))
            {
                FromRef = s.From;
                _dtm1 = s.dtm1;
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
        /// Holds the dialog's selections; Init copies them into the node only when the dialog is
        /// accepted.
        /// </summary>
        private class SelectDTM : AutoForm.Host
        {
            public NMReference<BaseSurvey> dtm1 = new NMReference<BaseSurvey>();
            public NMReference<E3DLink> From = new NMReference<E3DLink>();
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Selectable<E3DLink>("From", From, "From");
                v.Selectable<BaseSurvey>("DTM", dtm1, "DTM");
            }
        }

        public double Range3D_m
        {
            get { return _Range3D_m; }
            // Each assignment is published without an explicit time. dX, dY and dZ, by contrast,
            // carry the time taken at the start of CalculateDistance.
            private set
            {
                _Range3D_m = value;
                GlobalSingleton.LiveDataHandler.AddData(this, _Range3D_m, "Range 3D", "Distance", "m");
            }
        }

        public double Range2D_m
        {
            get { return _Range2D_m; }
            private set
            {
                _Range2D_m = value;
                GlobalSingleton.LiveDataHandler.AddData(this, _Range2D_m, "Range 2D", "Distance", "m");
            }
        }

        public double Bearing_deg
        {
            get { return _Bearing_deg; }
            private set
            {
                _Bearing_deg = value;
                GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, _Bearing_deg, "Bearing", "Bearing");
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
            return "LiveDistanceToDTMProvider";
        }

        /// <summary>
        /// Create a name based on the wanted parameter
        /// </summary>
        public void SetName()
        {
            // Uses the string forms of the reference and of the DTM target; a null target prints
            // as empty text.
            EModel.Name = $"Distance from {From} to {_dtm1?.Target}";
        }

        /// <summary>
        /// Called when the properties to show in the Properties Grid are to be decided
        /// </summary>
        /// <param name="dgc">The Properties Grid to show the data in</param>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Information");
            dgc.addReference("DTM", _dtm1, "DTM or compatible (fx TIN model");

            base.GetDynamicGrid(dgc);
        }

        public override bool OnTimer(int ticks)
        {
            // Without both a reference and a DTM, nothing is checked or recalculated.
            if (From == null || _dtm1?.Target == null)
            {
                return base.OnTimer(ticks);
            }

            // Create DirtyChecker that checks whether any of the arguments supplied to it has changed.
            DirtyCheck dc = DirtyCheck.begin(this, nameof(LiveDistanceToDTMProvider))
                .add(From.Name)
                .add(_dtm1?.Target.EModel.Name)
                .add(From.Easting)
                .add(From.Northing)
                .add(From.Depth)
                .add(_toPos?.X)
                .add(_toPos?.Y)
                .add(_toPos?.Z);

            // Check whether any of the handed-over variables have changed.
            if (dc.isDirty())
            {
                // Something has changed. Recalculate
                SetName();
                // Both names are in the check, so renaming the reference or the DTM alone also
                // triggers this refresh of name and values.
                CalculateDistance();
            }
            return base.OnTimer(ticks);
        }

        private void CalculateDistance()
        {
            // One timestamp shared by all dX, dY and dZ values from this call.
            var now = DateTime.Now;
            if (_dtm1?.Target == null || From == null)
            {
                return;
            }
            BaseSurvey dtm = _dtm1.Target;
            if (dtm == null)
            {
                return;
            }
            EVector3D fromCoord = From.GetCenterPositionENZ_cm();
            // Height is sampled at the reference's own x and y. It is scaled together with the
            // position below, so it is treated in the same centimetre units.
            double z = dtm.GetFastZ(fromCoord.x, fromCoord.y);
            // int.MinValue marks a spot with no surface. The three component series receive
            // int.MinValue, valid is cleared, and the ranges, bearing and _toPos keep their last
            // values.
            if (z == int.MinValue) 
            {
                GlobalSingleton.LiveDataHandler.AddData(this, int.MinValue, "dX", "Distance", "m", now);
                GlobalSingleton.LiveDataHandler.AddData(this, int.MinValue, "dY", "Distance", "m", now);
                GlobalSingleton.LiveDataHandler.AddData(this, int.MinValue, "dZ", "Distance", "m", now);
                valid = false;
                return;
            }
            valid = true;
            // Example: reference at (50000, 20000, -1500) cm and surface at -2300 cm give _toPos
            // (500, 200, -23) m and pf (500, 200, -15) m, so Range3D is 8 m and dZ is -8 m.
            _toPos = new EVector3D(fromCoord.x, fromCoord.y,z) * 0.01;
            EVector3D pf = fromCoord*0.01;
            EVector3D pt = _toPos;
            if (pf == null || pt == null)                       // if not initialized with two positions
                return;

            // The surface point is built from the reference's x and y, so Range2D, dX and dY are
            // expected to be zero and the offset lies in dZ.
            Range2D_m = pf.horizontalDistance(pt);
            Range3D_m = pf.Distance(pt);
            Bearing_deg = pf.bearingTo(pt);
            GlobalSingleton.LiveDataHandler.AddData(this, pt.x - pf.x, "dX", "Distance", "m", now);
            GlobalSingleton.LiveDataHandler.AddData(this, pt.y - pf.y, "dY", "Distance", "m", now);
            GlobalSingleton.LiveDataHandler.AddData(this, pt.z - pf.z, "dZ", "Distance", "m", now);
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
            if (_toPos == null || From == null)
            {
                return;
            }
            // The label follows the camera mode: horizontal range in the 2D view, slant range
            // otherwise.
            double distance = Glp.Camera.Display2D ? Range2D_m : Range3D_m;
            EVector3D from = From?.GetCenterPositionENZ_cm();
            // _toPos is in metres, so it is scaled back to centimetres to match the reference's
            // centre position.
            EVector3D To = _toPos*100;
            NaviModel.Live_Data.LiveDistanceProviderGen2.DrawDistanceProvider
                (Glp, To, from, distance, Bearing_deg, _liveDistanceSettings);
        }

        /// <summary>
        /// Notification function
        /// </summary>
        /// <param name="nEvent">The Notification type</param>
        /// <param name="o">Notification data</param>
        public override void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            // After a project load, the name and values are rebuilt from the stored references.
            if (nEvent == ENMSelectable.NotificationType.OnNewProjectLoaded)
            {
                UpdateInfo();
            }
            base.Notify(nEvent, o);
        }

        /// <summary>
        /// Save/restore the component
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(ESerializer ser)
        {
            // Save and restore share this method, so the DTM reference is handled before the base
            // state in both directions.
            ser.SerializeReference(_dtm1, "DTM1");
            base.Serialize(ser);
        }
        public override bool IsValidData()
        {
            // Invalid when the reference is missing or reports invalid data, when no DTM is set,
            // or when the last calculation found no surface.
            if (From == null || !From.IsValidData() || _dtm1?.Target == null || !valid)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
