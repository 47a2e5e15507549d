/*
 * Computes range, bearing and axis offsets between two chosen objects, publishes them as live data
 * and draws a line between them in the 3D view. OnTimer does this work only when
 * LiveDistanceHasChanged reports a new name or position at either end. It stores the result in
 * _liveDistanceSettings, which DrawGL reads on every frame. The static members take their inputs
 * as parameters, so other nodes can share the same change check, calculation and drawing.
 */
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using SelroNor;

namespace NaviModel.Live_Data
{
    /// <summary>
    /// Live range and bearing between two objects (the "Distance Monitor"): publishes Range 3D/2D,
    /// Grid Bearing and dX/dY/dZ as live data and draws the distance line. Its statics do the same for
    /// the other distance nodes and the range/bearing view.
    /// </summary>
    public class LiveDistanceProviderGen2 : LiveDistanceProviderBase
    {
        private readonly WaypointLiveDataProducer _waypointLiveDataProducer = new WaypointLiveDataProducer(GlobalSingleton.LiveDataHandler);

        /// <summary>
        /// Creates the node and asks for both ends in a modal dialog. If the dialog is cancelled,
        /// the node is returned with no ends or name set.
        /// </summary>
        public static LiveDistanceProviderGen2 GetLiveDataNode()
        {
            var ldp = new LiveDistanceProviderGen2();
            var s = new SelectObjects();
            if (new AutoForm(s, "Select Objects", 300, false, null, null, 600).ShowDialog(GlobalSingleton.MF))
            {
                ldp.FromRef = s.From;
                ldp.ToRef = s.To;
                ldp.SetName();
            }
            return ldp;
        }

        private class SelectObjects : AutoForm.Host
        {
            public NMReference<E3DLink> From = new NMReference<E3DLink>();
            public NMReference<E3DLink> To = new NMReference<E3DLink>();

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Selectable<E3DLink>("From", From, "From");
                v.Selectable<E3DLink>("To", To, "To");
            }
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "LiveDistanceProviderGen2";
        }

        public void SetName()
        {
            EModel.Name = $"Distance from {From} to {To}";
        }

        public override bool OnTimer(int ticks)
        {
            // The check runs on every tick, but renaming, calculating and publishing happen only
            // when something changed.
            if (LiveDistanceHasChanged(this, From, To))
            {
                SetName();
                _liveDistanceSettings.liveDistanceResult = CalculateDistance(this, From, To, IsValidData());
                // Runs after the new result is stored, with the same two ends.
                _waypointLiveDataProducer.ProduceWaypointLiveData(this, From, To);
            }
            // Returns the base result whether or not the distance was recalculated.
            return base.OnTimer(ticks);
        }

        public override bool IsValidData()
        {
            return From != null && From.IsValidData() && To != null && To.IsValidData();
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = true;
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            var r = _liveDistanceSettings.liveDistanceResult;
            // To comes first to match the to_cm, from_cm order of the parameters. A 2D view shows
            // the horizontal range instead of the 3D one.
            DrawDistanceProvider(Glp, To?.GetCenterPositionENZ_cm(), From?.GetCenterPositionENZ_cm(),
                Glp.Camera.Display2D ? r.Range2D_m : r.Range3D_m, r.GridBearing_deg, _liveDistanceSettings);
        }

        /// <summary>True when either end has moved (or changed) since the last call for this owner.</summary>
        public static bool LiveDistanceHasChanged(ENMSelectable owner, E3DLink from, E3DLink to)
        {
            // Keyed by owner and method name, so each owner keeps its own record of the last
            // values. A missing end adds null in place of each of its values.
            return DirtyCheck.begin(owner, nameof(LiveDistanceHasChanged))
                .add(from?.Name).add(from?.Easting).add(from?.Northing).add(from?.Depth)
                .add(to?.Name).add(to?.Easting).add(to?.Northing).add(to?.Depth)
                .isDirty();
        }

        public static LiveDistanceResult CalculateDistance(ENMSelectable liveDataProvider, E3DLink from, E3DLink to, bool isValid)
        {
            // Converts the target centre from centimetres to metres, the unit the overload below
            // works in.
            return CalculateDistance(liveDataProvider, from, to?.GetCenterPositionENZ_cm() * 0.01, isValid);
        }

        /// <summary>
        /// Range and grid bearing from the object to a position in metres; published as live data
        /// under liveDataProvider when valid. An invalid pair gives an all-zero result.
        /// </summary>
        public static LiveDistanceResult CalculateDistance(ENMSelectable liveDataProvider, E3DLink from, EVector3D to_m, bool isValid)
        {
            var result = new LiveDistanceResult();
            // No live data is added on this path, and all fields of the result stay at their
            // defaults.
            if (!isValid || from == null || to_m == null)
                return result;
            // Both positions are in metres from here on, so every published value is in metres or
            // degrees.
            EVector3D from_m = from.GetCenterPositionENZ_cm() * 0.01;
            result.Range3D_m = from_m.Distance(to_m);
            result.Range2D_m = from_m.horizontalDistance(to_m);
            result.GridBearing_deg = from_m.bearingTo(to_m);

            var h = GlobalSingleton.LiveDataHandler;
            h.AddData(liveDataProvider, result.Range3D_m, "Range 3D", "Distance", "m");
            h.AddData(liveDataProvider, result.Range2D_m, "Range 2D", "Distance", "m");
            h.AddDataWithDegreeUnit(liveDataProvider, result.GridBearing_deg, "Grid Bearing", "Bearing");
            // Offsets point from the object to the target. From (100, 200, 5) to (103, 204, 5)
            // gives dX 3, dY 4 and dZ 0.
            h.AddData(liveDataProvider, to_m.x - from_m.x, "dX", "Distance", "m");
            h.AddData(liveDataProvider, to_m.y - from_m.y, "dY", "Distance", "m");
            h.AddData(liveDataProvider, to_m.z - from_m.z, "dZ", "Distance", "m");
            return result;
        }

        /// <summary>Draws the line between the two points (cm) in the settings' style, annotated with range and bearing.</summary>
        public static void DrawDistanceProvider(GLParameters Glp, EVector3D to_cm, EVector3D from_cm, double range_m, double bearing_deg, LiveDistanceSettings settings)
        {
            if (to_cm == null || from_cm == null)
                return;
            // Vertices are sent relative to the camera target.
            var target = Glp.Camera.TargetENZ_cm;
            // Line width, stipple and colour are set between this push and the pop, so they do not
            // carry over to later drawing.
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
            eGl.LineWidth(settings.LineWidth);
            eGl.LineStripple(1, settings.LineStyle);
            eGl.glColor(settings.Color);
            eGl.BeginLines();
            eGl.glVertex(from_cm - target);
            eGl.glVertex(to_cm - target);
            eGl.End();
            eGl.PopAttributes();

            if (!settings.ShowAnnotation)
                return;
            // The label sits at the midpoint of the line, with the bearing printed to one decimal.
            var mid = (from_cm + to_cm) * 0.5;
            double scale = Glp.Camera.LogicSize_cm(20, mid);
            Glp.DrawText(mid, $"{EUtil.FormatWithXYUnit(range_m)} {bearing_deg:F1}°", settings.Color, scale);
        }
    }
}
