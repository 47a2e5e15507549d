/*
 * Defines a profile that is tied to one online connection and sized from that connection's latest
 * point-cloud scans. CalculateProfileSize measures the scans around the connection's CRP position
 * and stores a width and depth. getProfilePath uses those stored values to build a two-point line
 * across the current heading. OnNewNaviScanProfile sets the reference target first, then calls
 * CalculateProfileSize, then adds the profile to the views; without the sizing call, width and
 * depth stay at zero. DrawGL removes the profile once its target is no longer in the model tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.NaviScan.Instruments;
using NaviModel.OnlineConnection;
using ESelectable = SelroNor.ESelectable;

namespace NaviModel.Profiles
{
    public class NaviScanProfile : EProfile
    {
        public NMReference<NMOnlineConnection> Reference =
            new NMReference<NMOnlineConnection>();

        public System.Drawing.Color ProfileColor = System.Drawing.Color.DarkOrange;

        private double offset_deg = 0;

        public NaviScanProfile()
        {
            EModel.Name = "NaviScan Profile";
            
            // OT-8410, 1207: apparently makes problems with highlighting
            // slice. Doesn't draw what it should.
            m_bDrawLegend = false;
            // Replaces the DarkOrange field initializer, although Serialize still passes
            // DarkOrange as its default.
            ProfileColor = System.Drawing.Color.Transparent;
            m_bDrawCutLine_ = false;
            m_bDrawProfilePlane_ = false;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "NaviScanProfile";
        }

        /// <summary>
        /// Both are in metres, set by CalculateProfileSize or by Serialize, and read by
        /// getProfilePath.
        /// </summary>
        double _profileDepth_m;
        double _profileWidth_m;

        public void CalculateProfileSize()
        {
            NMOnlineConnection targetConnection = Reference?.Target;
            CRP crp = targetConnection?.getCRP(false);
            if (crp == null) return;
            EVector3D crpPosition_cm = crp.GetPositionEND_cm();

            var pointClouds = targetConnection?.GetChildren<PointCloudInstrument>();

            double maxHorizontalDistanceSquared = 0;
            // With no scan points, maxZ stays at this floor and the width stays 0.
            double maxZ = -10000.0;

            foreach (var pointCloud in pointClouds)
            {
                var points_cm = pointCloud?.GetLatestScan();
                if (points_cm != null)
                {
                    // Scans are flat arrays of x,y,z triples, so the loop steps by three.
                    for (int i = 0; i < points_cm.Length; i += 3)
                    {
                        EVector3D points_cm_location = new EVector3D(points_cm[i], points_cm[i + 1], points_cm[i + 2])*100;
                        double horizontalDistanceSquared = 
                            points_cm_location.squaredHorizontalDistance(crpPosition_cm);

                        maxHorizontalDistanceSquared =
                            Math.Max(maxHorizontalDistanceSquared, horizontalDistanceSquared);

                        maxZ = Math.Max(maxZ, points_cm_location.z);
                    }
                }
            }

            // Example: a farthest point 2000 units away horizontally gives sqrt back to 2000,
            // divided by 100 that is 20 m, and times three that is a 60 m width.
            _profileWidth_m = (Math.Sqrt(maxHorizontalDistanceSquared)) / 100.0;
            _profileWidth_m *= 3.0;
            // The depth is the midpoint between the CRP height and the highest point, scaled by
            // 0.01. For example, a CRP z of 0 and a maxZ of -1000 give -5 m.
            _profileDepth_m = ((crpPosition_cm.z + maxZ) / 2.0) * 0.01;
        }

        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            NMOnlineConnection targetConnection = Reference.Target;
            CRP crp = targetConnection?.getCRP(false);
            // Returns null, not an empty list, when there is no CRP, and leaves xmin and xmax
            // untouched.
            if (crp == null) return null;

            double width_m = _profileWidth_m;
            
            xmin = -width_m ;
            xmax = width_m;
            EVector3D pos_cm = crp.GetPositionEND_cm();
            pos_cm.z = _profileDepth_m * 100;
            // The heading is gyro plus offset, wrapped to below 360. The vector is scaled to the
            // width in centimetres and then turned with hatcw.
            EVector2D dir = (new EVector2D((crp.Gyro + offset_deg)%360) * width_m*100).hatcw();
            // The endpoints lie one width on each side of the CRP, so a 60 m width gives a 120 m
            // line at the stored depth.
            return new List<EVector3D>{pos_cm - dir, pos_cm + dir};
        }

        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);
            // Removal happens after the base draw, from the draw path, whenever the reference or
            // its target is gone.
            if (Reference == null ||
                !GetDataModel().residentInTree(Reference.Target))
                m_Parent.RemoveChild(this, mode: ESelectable.RemoveEvents.DoRecalculateIndexes);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The strings "offset_deg" and "ProfileColor" match the field names.
            dgc.addDoubleWithDirectionUnit("Offset", "offset_deg", 1, "");
            dgc.addReference("NS instrument", Reference, "Reference NaviScan instrument, origin of profile.");
            dgc.addColor("Color", "ProfileColor", "Color of points in profile view");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(Reference, "Reference");
            // Width and depth are stored, so a loaded profile keeps its size without
            // recalculating.
            ser.SerializeDouble(ref _profileWidth_m, "Width", 100.0);
            ser.SerializeDouble(ref _profileDepth_m, "Center", 30.0);
            ser.SerializeDouble(ref offset_deg, "Offset", 0);
            ser.SerializeColor(ref ProfileColor, "Color", System.Drawing.Color.DarkOrange);
        }

        public static void OnNewNaviScanProfile()
        {
            NMOnlineConnection selectedConnection = null;

            List<NMOnlineConnection> availableConnections = GlobalSingleton.DataModel.getSelectables<NMOnlineConnection>();
            // Zero connections shows an error. One connection is taken directly. Several
            // connections open a selection list.
            if (availableConnections.Count == 0)
            {
                EMessageBox.ShowError("Need NaviScan instrument to create a profile.", "New NaviScan Profile");
                return;
            }
            else if (availableConnections.Count == 1)
            {
                selectedConnection = availableConnections.FirstOrDefault();
            }
            else
            {
                var connectionItems =
                    availableConnections
                        .Select(x => new List<string>() { x.ToString() })
                        .ToList();

                var selectedIndex =
                    EUtil.listSelect(new List<string>() { "NaviScan Connection" },
                        connectionItems, "Select a Connection");

                // A result of -1 from the list means the user cancelled, so no profile is made.
                if (selectedIndex == -1)
                    return;

                selectedConnection = availableConnections[selectedIndex];
            }

            NaviScanProfile profile = new NaviScanProfile();
            profile.Reference.Target = selectedConnection;
            profile.CalculateProfileSize();

            GlobalSingleton.DataModel.GetViews().AddChild(profile, true);
        }
    }
}
