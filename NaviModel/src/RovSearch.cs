/*
 * Draws a search pattern on top of the box behavior's own drawing. The path comes from
 * MerlinDesktop, computed from this behavior's JSON search description. It is cached in a field
 * and recomputed only when DirtyCheck, keyed "rr", sees a changed getHash() value.
 */
using System;
using Alvetro.MGeodesy;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using Alvetro.Utils;
using JsonRovMissionClasses;
using Alvetro.Common.Utils;

namespace NaviModel
{
    class RovSearch : RovBox
    {
        public new static string s_GetTypeName()
        {
            return "SearchBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void DrawGL(GLParameters glp)
        {

            base.DrawGL(glp);

            EPolyline3D path = getPath();
            if (path != null)
            {
                // Line width is pushed and popped so the search line width does not carry into
                // later drawing.
                eGl.PushAttributes(eGl.AttributeMask.LineBit);
                eGl.LineWidth(getCurrentLineWidth(this, 1.0));
                path.m_bDrawAttributeDirection = true;
                path.DrawGL(glp);
                eGl.PopAttributes();
                glp.drawStartAndEndPoints(path);
            }
        }

        private EPolyline3D path = new EPolyline3D();

        private EPolyline3D getPath()
        {
            if (DirtyCheck.begin(this, "rr").add(getHash()).isDirty())
            {
                path = getPathFromMerlinDesktop();
            }
            return path;
        }

        private EPolyline3D getPathFromMerlinDesktop()
        {
            // Builds the JSearch from this behavior and asks MerlinDesktop for points.
            // Geometry.calculateDal(points) is attached as the attribute array, with direction
            // drawing on.
            MerlinDesktop merlin = new MerlinDesktop();            
            JSearch search = JsonUtil.getSearch(this);
            var points = merlin.getPathForSearch(search);
            return new EPolyline3D(points, 1) { m_aAttributeArray = Geometry.calculateDal(points), m_bDrawAttributeDirection = true };
        }

        public static new string GetMenuName()
        {
            return "Search";
        }
    }
}
