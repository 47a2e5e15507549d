/*
 * Holds the state shared by survey points shown in the 3D view: a consecutive point ID, shown as a
 * read-only grid row ahead of the base rows, and the relative path of the item that contains the
 * point. It also provides drawing helpers for subclasses. The two sphere helpers multiply Easting,
 * Northing and Depth by 100 to get centimetre GL coordinates, then size the sphere from a pixel
 * count at that spot. The fixed/free helper passes the unscaled values to GlpHelper.
 */
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using SelroNor;
using CaltaTec;
using System.Drawing;
using MOVE3COMLib;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3
{
    public abstract class NmSurveyPoint3D : Waypoint
    {

        protected string _relativePathOfContainer;
        /// <summary>
        /// -1 means no ID has been given; the grid then shows "-1".
        /// </summary>
        protected int _pointID = -1;

        protected NmSurveyPoint3D()
            : base(new Alvetro.Common.MGeometry.EVector3D(), null)
        {
            // Only the parameterless constructor sets a default name.
            Name = "New Survey Observation";
        }

        protected NmSurveyPoint3D(string observationName)
            : base(new Alvetro.Common.MGeometry.EVector3D(), null)
            {
            }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Added before the base rows so the ID heads this part of the grid.
            dgc.add<string>("ID", _pointID.ToString()).setReadOnly(true).setDescription("Consecutive ID number");
            base.GetDynamicGrid(dgc);
        }

        public string GetParentName()
        {
            return m_Parent.EModel.Name;
        }

        public int GetID()
        {
            return _pointID;
        }

        public double GetStartKP()
        {
            return 0;
        }

        public double GetEndKP()
        {
            return 0;
        }

        public void SetRelativePath(string relativePath)
        {
            _relativePathOfContainer = relativePath;
        }

        public string GetRelativePathOfContainer()
        {
            return _relativePathOfContainer;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = true;
            pf.hasName = true;
        }

        protected virtual void DrawSelectedSurveyPoint(CaltaTec.GLParameters glp, System.Drawing.Color selectedColor)
        {
            // Scaled by 100 into the centimetre space that the camera methods (TargetENZ_cm,
            // LogicSizeFast_cm) work in.
            EVector3D glCenterPos = new EVector3D(Easting * 100, Northing * 100, Depth * 100);
            EVector3D cameraPos = glp.Camera.TargetENZ_cm;
            eGl.PushMatrix();
            const double sphereRadiusInPixels = 16.0;
            // Turns 16 pixels into a centimetre radius at the point's position, so the sphere
            // keeps its screen size as the camera zooms.
            double sphereRadius = glp.Camera.LogicSizeFast_cm(sphereRadiusInPixels, glCenterPos);
            glp.DrawSphere(glCenterPos, cameraPos, selectedColor, sphereRadius);
            eGl.PopMatrix();
        }

        protected void DrawDeactivatedSurveyPoint(CaltaTec.GLParameters glp, System.Drawing.Color surveyObservationDeactivatedColor)
        {
            EVector3D glCenterPos = new EVector3D(Easting * 100, Northing * 100, Depth * 100);
            EVector3D cameraPos = glp.Camera.TargetENZ_cm;
            eGl.PushMatrix();
            // One pixel smaller than the selection sphere, so a selected deactivated point shows
            // both.
            const double sphereRadiusInPixels = 15.0;
            double sphereRadius = glp.Camera.LogicSizeFast_cm(sphereRadiusInPixels, glCenterPos);
            glp.DrawSphere(glCenterPos, cameraPos, surveyObservationDeactivatedColor, sphereRadius);
            eGl.PopMatrix();
        }

        protected void DrawFixedFreeSymbolsSurveyPoint(CaltaTec.GLParameters glp,
            bool bPositionFixed, bool bHeightFixed, System.Drawing.Color colorFixed, System.Drawing.Color colorFree)
        {
            // Unlike the sphere helpers, the position goes to GlpHelper without the ×100 scaling.
            EVector3D surveyEVector3D = new EVector3D(Easting, Northing, Depth);
            GlpHelper.DrawFixedFreeSymbol(glp, surveyEVector3D, bPositionFixed, bHeightFixed, colorFixed, colorFree);
        }
    }
}
