/*
 * Defines a straight profile through the camera target along a stored direction, sized from the
 * on-screen target size at the current camera distance. The direction is saved as a heading, and
 * when loaded data has none, the profile name picks a default. When docking, it joins the pane of
 * the first axis profile in the data model.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Profiles
{
    /// <summary>
    /// Profiles that is straight lines from beyond two ends of the target circle through the middle in a specific direction.
    /// </summary>
    public class TargetProfile : EProfile
    {
        public TargetProfile()
            : base()
        {
            EModel.Name = "Target Profile";
        }

        public TargetProfile(EVector3D dir)
            : base()
        {
            EModel.Name = "Target Profile";
            direction = dir;
        }
        /// <summary>
        /// The parameterless constructor leaves this as a default vector, and loading rebuilds it
        /// from the heading.
        /// </summary>
        EVector3D direction = new EVector3D(); // In ENZ

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "TargetProfile";
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            double heading = direction.heading();
            ser.SerializeDouble(ref heading, "Heading", 99999d);
            // 99999 marks a heading missing from the loaded data. A name containing x-axis then
            // gives 90, and any other name gives 0.
            if (ser.IsLoading())
            {
                if (heading == 99999d)
                {
                    if (EModel.Name.ToLower().Contains("x-axis"))
                        heading = 90;
                    else if (EModel.Name.ToLower().Contains("y-axis"))
                        heading = 0;
                    else
                        heading = 0;
                }
                direction = new EVector3D(heading);
                // Rounding x and y to 10 decimals drops small float residue, so a heading such as
                // 90 leaves clean axis-aligned components.
                direction.x = Math.Round(direction.x, 10);
                direction.y = Math.Round(direction.y, 10);
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            EVector3D tpos = GlobalSingleton.glp.Camera.TargetENZ_cm;
            double dist = GlobalSingleton.glp.Camera.CameraDistance_cm;
            // Pixel size times camera distance over k, scaled by 0.01, is rounded by FindNiceStep
            // in display units. The result goes back to metres, then times 100 for cm and times 2,
            // so each end lies two steps from the target. A 5 m step gives size 1000 cm and a 2000
            // cm path; xmin and xmax are not set.
            double size = GlobalUnitScheme.GetXYValueInMeter(Geometry.FindNiceStep(
                GlobalUnitScheme.GetXYValue(GlobalSingleton.glp.StaticPar.TargetSize_px * dist / GlobalSingleton.glp.Camera.k * 0.01), 1)) * 100 * 2;
            return new List<EVector3D>() { tpos - direction * size, tpos + direction * size };
        }

        /// <summary>
        /// We want to dock the profile to the other profiles, hence return x-axis/y-axis dockpane.
        /// </summary>
        /// <returns></returns>
        protected override DockPane getPreferedDockPane()
        {
            List<TargetProfile> tps = GlobalSingleton.DataModel.axisProfiles;
            // A later axis profile docks beside the first one's form. The first profile itself, or
            // any profile when the list is empty, falls back to the base choice.
            if (tps.Any())
            {
                TargetProfile first = tps.First();
                if (first != this)
                {
                    return ((DockContent)first.frm).Pane;
                }
            }
            return base.getPreferedDockPane();
        }
    }
}
