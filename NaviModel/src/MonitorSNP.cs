/*
 * Two timer-driven monitors that publish derived values to the live data handler. Each recomputes
 * only when DirtyCheck reports that its watched position has changed since the last tick.
 * KpMonitor projects a host object's centre onto a runline to get KP. DOBMonitor samples the
 * terrain model at two points on either side of a waypoint along a heading and reports the mean
 * terrain height, the point height and their difference.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using CaltaTec;
using NaviModel.Runline;
using Alvetro.Utils.LiveData;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    class KpMonitor : ENMSelectable
    {
        private NMReference<E3DLink>     host     = new NMReference<E3DLink>();
        private NMReference<NMRunline>  runline  = new NMReference<NMRunline>();

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "KpMonitor"; }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Host", host, "KP is calculated for this object");
            dgc.addReference("Runline", runline, "Runline to use, or currently active runline if none is selected");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(host, "Host");
            ser.SerializeReference(runline, "Runline");
        }

        public override bool OnTimer(int ticks)
        {
            var target = host.Target;
            if (target == null) return false;
            // No recomputation unless the host's position differs from the value stored under this
            // key.
            if (!DirtyCheck.begin(this, "position").add(target.GetPositionEND_cm()).isDirty()) return false;

            // The explicitly chosen runline wins; otherwise the data model's KP provider is used,
            // and with neither nothing is published.
            var _runline = runline.Target ?? GetDataModel().GetKpProvider();
            if (_runline == null) return false;

            // The position is converted from cm to m before projection, and a result equal to
            // 1e300 is not published.
            var kp = _runline.PositionToKp(target.GetCenterPositionENZ_cm() * 0.01);
            if (kp == 1e300) return false;

            GlobalSingleton.LiveDataHandler.AddData(this, kp, "KP", "Derived", null);
            return false;
        }
    }

    class DOBMonitor : ENMSelectable
    {
        private NMReference<E3DLink>     _wp = new NMReference<E3DLink>();
        private LinkedDouble heading = new LinkedDouble();
        private double flagDistance_m = 1;

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "DOBMonitor"; }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            // p0 and p1 are null until OnTimer has computed them once. Each sphere is drawn only
            // when the terrain model returned a height for it.
            if (p0 != null && p1 != null)
            {
                if (IsSelected(this))
                {
                    Glp.CameraLightBeg();
                    eGl.glColor((byte)255, (byte)0, (byte)0);
                    if (p0.z != int.MinValue) Glp.DrawSphereManip(p0, 1);
                    if (p1.z != int.MinValue) Glp.DrawSphereManip(p1, 1);
                    Glp.CameraLightEnd();
                }
            }
        }

        EVector3D p0, p1;
        public override bool OnTimer(int ticks)
        {
            var wp = _wp.Target;
            if (wp == null) return false;

            var p = wp.GetPositionEND_cm();
            if (DirtyCheck.begin(this, "p").add(p).isDirty())
            {
                //get point
                var survey = GetDataModel().getDbSurvey(null);
                if (survey != null)
                {
                    // The direction from the heading is normalised and scaled to flagDistance_m in
                    // cm, so the default 1 m places p0 and p1 100 cm behind and ahead of the
                    // waypoint.
                    var d = new EVector3D(heading.val);
                    d = d.hat();
                    d.Scale(100 * flagDistance_m);

                    p0 = p - d;
                    p1 = p + d;

                    var pts = new List<EVector3D> { p0, p1 };
                    survey.GetDTMZ(pts);
                    var z0 = pts[0].z;
                    var z1 = pts[1].z;
                    // int.MinValue is what is checked to mark a missing terrain height; both
                    // samples are needed or nothing is published.
                    if (z0 != int.MinValue && z1 != int.MinValue)
                    {
                        // Example: z0 -1000 and z1 -1020 give dtm -1010; with p.z -990 the
                        // published DOB is (−990 − (−1010)) × 0.01 = 0.2 m.
                        var dtm = ((z0 + z1) / 2);

                        GlobalSingleton.LiveDataHandler.AddData(this, dtm * 0.01, "DTM Z", "DOB Monitor", "m");
                        GlobalSingleton.LiveDataHandler.AddData(this, p.z * 0.01, "Point Z", "DOB Monitor", "m");
                        GlobalSingleton.LiveDataHandler.AddData(this, (p.z - dtm) * 0.01, "DOB", "DOB Monitor", "m");
                    }
                }
            }
            return false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Waypoint", _wp, "");
            dgc.addDoubleWithXYUnit("Measure offset", "flagDistance_m", 1, "Distance from point to where measure of mean seabed is taken");
            dgc.addDoubleLiveDataLinked("Heading", heading, "deg", "Where to fetch the heading for calculating measure point positions");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_wp, "Waypoint");

            ser.LinkedDouble(heading, "Heading", 0);
        }
    }
}
