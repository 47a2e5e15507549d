/*
 * Defines a profile tied to a referenced selectable object. The property grid exposes that
 * reference and a point colour, and the serializer saves both. The profile path is a fixed segment
 * along the x-axis from startX to endX.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Profiles
{
    /// <summary>
    /// Profile where the Reference is a selectable, the profile is horizontal and each x-value equals one point.
    /// </summary>
    internal class SingleSelectableProfile : EProfile
    {
        public NMReference<ENMSelectable> Reference = new NMReference<ENMSelectable>();

        /// <summary>
        /// Serialize does not save startX and endX, so after loading they go back to 0 and 1.
        /// </summary>
        public int startX = 0;
        public int endX = 1;
        public Color ProfileColor = Color.DarkOrange;

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "ENMSelectableProfile";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Object", Reference, "Reference, origin of profile.");
            dgc.addColor("Color", "ProfileColor", "Color of points in profile view");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(Reference, "Reference");
            ser.SerializeColor(ref ProfileColor, "Color", Color.DarkOrange);
        }

        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            // xmin and xmax are left untouched. With the default ends, the path runs from (0,0,0)
            // to (1,0,0).
            return new List<EVector3D>() { new EVector3D(startX, 0, 0), new EVector3D(endX, 0, 0) };
        }
    }
}
