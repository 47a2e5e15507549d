/*
 * Maintains a profile that follows the camera, crossing the viewing direction through the camera
 * target, and onToggle adds or removes it. The constructor sets the static instance reference and
 * removal clears it, so onToggle can tell whether one is currently present.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Profiles
{
    /// <summary>
    /// Profile that is placed selected view on toggle.
    /// </summary>
    public class ViewProfile : EProfile
    {
        public ViewProfile() : base()
        {
            instance.Target = this;
            EModel.Name = "View Profile";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "ViewProfile";
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            // Returns null while there is no camera or target. Otherwise size is a nice step of a
            // third of the camera distance in cm, and the path runs at ZAngle plus 90 degrees.
            // Distance 3000 cm gives 1000; if that is the nice step, the path spans 2000 cm and
            // xmin/xmax are ±10 m in display units.
            var cam = GlobalSingleton.glp?.Camera;
            if (cam == null) return null;
            EVector3D tpos = cam.TargetENZ_cm;
            if (tpos == null) return null;
            double dist = cam.CameraDistance_cm;
            double size = Geometry.FindNiceStep(dist / 3, 1);
            EVector3D direction = new EVector3D(cam.ZAngle_deg + 90);
            xmin = GlobalUnitScheme.GetXYValue(-size * 0.01);
            xmax = GlobalUnitScheme.GetXYValue(size * 0.01);
            return new List<EVector3D>() { tpos - direction * size, tpos + direction * size };
        }

        /// <summary>
        /// We want to dock the profile to the right, hence return null.
        /// </summary>
        /// <returns></returns>
        protected override DockPane getPreferedDockPane()
        {
            return null;
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            // Clears hasVisible so the property flags report no visibility setting for this
            // profile.
            pf.hasVisible = false;
        }

        public static NMReference<ViewProfile> instance = new NMReference<ViewProfile>();

        public static void onToggle()
        {
            var vp = instance.Target;

            if (vp == null)
            {
                // The constructor stores the new profile in instance, so the next toggle takes the
                // removal branch.
                vp = new ViewProfile();
                GlobalSingleton.DataModel.addProfile(vp);
            }
            else
            {
                (vp.m_Parent as ENMSelectable).RemoveChild(vp, ESelectable.RemoveEvents.silent);
                // Clearing the reference makes the next toggle create and register a fresh
                // profile.
                instance.Target = null;
            }
        }
    }
}
