/*
 * Imports profile lines from a semicolon-separated text file and shows them as 3D polylines, one
 * per data line. Load builds the polylines, and DrawGL, GetBoundingBox and the "Create TIN model"
 * command then work on that list. The command gathers every vertex into a new TIN survey added to
 * the data model.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

using Alvetro.Utils;

using CaltaTec;

namespace NaviModel.CodeGraveyard
{
    public class XPAProfiles_import : ETopping
    {
        /// <summary>
        /// Stays null until Load reads at least one data line, so DrawGL and onCreateTinModel do
        /// nothing while it is null.
        /// </summary>
        private List<EPolyline3D> m_PolyLines = null;

        public XPAProfiles_import()
            : base()
        {
            EModel.Name = "XPA Profile";
        }

        public override void DrawGL(GLParameters Glp)
        {
            if (m_PolyLines == null)
                return;
            foreach (EPolyline3D i_Poly in m_PolyLines)
                i_Poly.DrawGL(Glp);
        }

        /// <summary>
        /// Returns null before Load has produced a polyline; otherwise it returns a box grown over
        /// every polyline.
        /// </summary>
        public override Alvetro.Common.MGeometry.EBoundingBox GetBoundingBox()
        {
            Alvetro.Common.MGeometry.EBoundingBox i_EBB = new Alvetro.Common.MGeometry.EBoundingBox();
            if (m_PolyLines == null)
                return null;

            foreach (EPolyline3D i_Poly in m_PolyLines)
                i_Poly.ExpandBounds(i_EBB);

            return i_EBB;
        }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Create TIN model");
        }

        /// <summary>
        /// A 0 left after the base handler selects this class's one item. The returned value is
        /// decremented either way, so 1 comes back as 0.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                this.onCreateTinModel();
            }

            return nIndex;
        }

        /// <summary>
        /// i_Points collects every polyline vertex in file order.
        /// </summary>
        protected void onCreateTinModel()
        {
            if (m_PolyLines == null)
                return;
            List<Alvetro.Common.MGeometry.EVector3D> i_Points = new List<Alvetro.Common.MGeometry.EVector3D>();
            foreach (EPolyline3D ep3d in m_PolyLines)
                i_Points.AddRange(ep3d.m_vPoints);

            // construct TIN survey

            TinSurvey i_TIN = new TinSurvey("XPA tin");
            i_TIN.LoadPoints(i_Points);

            this.GetDataModel().AddSurvey(i_TIN);
        }

        protected override bool Load()
        {
            StreamReader sr = Alvetro.Utils.EFile.readTextFile(this.selFileInfo.filepath);
            if (sr == null)
                return false;

            int i_PolyCount = 0;
            while (!sr.EndOfStream)
            {
                // Split Pattern is ;
                string[] i_Splits = sr.ReadLine().Replace(" ", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                // Spaces are removed and empty fields dropped, so "1; 2;;3" gives three fields.
                // Lines starting with '#' and lines with fewer than four fields are skipped.
                if (i_Splits.Length == 0 || (i_Splits[0].Length > 0 && i_Splits[0][0] == '#')) // this is a comment
                    continue;
                if (i_Splits.Length < 4)
                    continue;

                if (m_PolyLines == null)
                    m_PolyLines = new List<EPolyline3D>();

                // i_PolyCount rises once per added polyline, so it always indexes the one just
                // added.
                m_PolyLines.Add(new EPolyline3D());
                double i_ProfileId = Convert.ToDouble(i_Splits[0], CultureInfo.InvariantCulture);
                double i_ProfileX = Convert.ToDouble(i_Splits[1], CultureInfo.InvariantCulture);
                double i_ProfileY = Convert.ToDouble(i_Splits[2], CultureInfo.InvariantCulture);
                double i_ProfileAngle = Convert.ToDouble(i_Splits[3], CultureInfo.InvariantCulture);

                // (sin, cos) of the angle points 0° along +y and 90° along +x, so the angle is
                // measured from the y axis.
                double i_AngleSin = Math.Sin(i_ProfileAngle * Math.PI / 180.0);
                double i_AngleCos = Math.Cos(i_ProfileAngle * Math.PI / 180.0);
                Alvetro.Common.MGeometry.EVector2D i_Dir = new Alvetro.Common.MGeometry.EVector2D(i_AngleSin, i_AngleCos);
                i_Dir.rotateDEG(-90.0f); // x pointing to the right side
                Alvetro.Common.MGeometry.EVector2D i_OrgPt = new Alvetro.Common.MGeometry.EVector2D(i_ProfileX, i_ProfileY);

                // Fields after the fourth come in (offset, height) pairs; an odd trailing field
                // is ignored.
                for (int i = 4; i + 1 < i_Splits.Length; i+=2)
                {
                    double i_X = Convert.ToDouble(i_Splits[i], CultureInfo.InvariantCulture);
                    double i_ProfileZ = Convert.ToDouble(i_Splits[i + 1], CultureInfo.InvariantCulture);

                    // Each point lies i_X along the direction from the origin, with all three
                    // coordinates multiplied by 100. An offset of 2.5 from origin (10, 20) with
                    // direction (1, 0) and height 3 gives (1250, 2000, 300).
                    Alvetro.Common.MGeometry.EVector2D i_Pt2D = i_OrgPt + i_Dir * i_X;
                    m_PolyLines[i_PolyCount].Add(new Alvetro.Common.MGeometry.EVector3D(i_Pt2D.x * 100.0, i_Pt2D.y * 100.0, i_ProfileZ * 100.0));
                }

                m_PolyLines[i_PolyCount].Update();
                i_PolyCount++;
            }

            sr.Close();
            return true;
        }


        #region ITypeInfo Members
        /// <summary>
        /// Static, so the type name is available without an instance; GetTypeName returns the same
        /// string.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "XPAProfile";
        }

        public override string GetTypeName()
        {
            return XPAProfiles_import.s_GetTypeName();
        }
        #endregion
    }
}
