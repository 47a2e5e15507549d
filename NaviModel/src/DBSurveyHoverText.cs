/*
 * Draws the DTM cell under the mouse as a yellow outline and places the survey's touch text beside
 * the hit point. It returns without drawing when the mouse hits nothing or the survey has no
 * database.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    /// <summary>The DTM cell overlay: the outline of the cell under the mouse and the survey's touch text beside it.</summary>
    public static class DBSurveyHoverText
    {
        public static void DrawGL(GLParameters glp, DBSurvey sur)
        {
            EMouseIntersectionPoint3D mi = sur.getMouseIntersection(glp);
            if (mi == null || sur.tree?.db == null)
                return;
            int cs = sur.tree.db.cellSize;
            // Flooring puts the corner below and to the left even for negative values: with cs =
            // 50, x = -30 snaps to -50, not 0.
            double x0 = Math.Floor(mi.x / cs) * cs, y0 = Math.Floor(mi.y / cs) * cs;
            // The fifth point repeats the first, which closes the square.
            var cell = new List<EVector3D>
            {
                new EVector3D(x0, y0, mi.z), new EVector3D(x0 + cs, y0, mi.z), new EVector3D(x0 + cs, y0 + cs, mi.z),
                new EVector3D(x0, y0 + cs, mi.z), new EVector3D(x0, y0, mi.z),
            };
            glp.DrawLineStripList(cell, Color.Yellow, 2);
            // The text is passed as a function, so it is only built when the label is drawn.
            glp.DrawStringClustered(mi, () => sur.doGetTouchInfoText(new TouchedObject(mi, sur)));
        }
    }
}
