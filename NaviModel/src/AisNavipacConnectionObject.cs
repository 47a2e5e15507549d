/*
 * Represents one AIS target. Its GUID is derived from its AIS id, which is either passed in or
 * read from the first AISAttribute, so the same vessel always maps to the same GUID. It draws as a
 * translucent arrow scaled by the attribute's dimensions. On each timer tick it removes itself
 * from its parent once it is stale or its position quality is not all-OK. The staleness limit is
 * the parent AisConnectionType's DefaultAliveTime, or 12 minutes when there is no such parent.
 */
using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.NaviPac;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public class AisNavipacConnectionObject : NaviPacConnectionObject
    {
        private bool showDrawing = true;

        override public string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "AisNavipacConnectionObject";
        }

        public AisNavipacConnectionObject()
        {

        }
        public AisNavipacConnectionObject(string name, short objectNumber) : base(name, objectNumber)
        {
        }
        public AisNavipacConnectionObject(int valueAisId, string name, short objectNumber) : base(name, objectNumber)
        {
            // A negative id leaves the GUID as the base constructor set it.
            SetAISGuid(valueAisId);
        }

        protected override void CreateGuidFromObjectNo()
        {
            // Only the first AISAttribute is used; without one the GUID is left unchanged.
            AISAttribute attribute = this.GetAttributesOfType<AISAttribute>().FirstOrDefault();
            if (attribute == null)
                return;

            int aisId = attribute.GetAISId;
            SetAISGuid(aisId);
        }

        public void SetAISGuid(int aisId)
        {
            if (aisId < 0)
                return;

            Guid guidAIS = GetGuidFromUniqueAISId(aisId);
            SetGUID(guidAIS);
        }

        /// <summary>
        /// Pads the id with zeros to 31 decimal digits and prefixes the value of Systems.AIS.
        /// ParseExact with "N" needs exactly 32 hex digits, so this only works while that value is
        /// a single digit. For example, id 257 becomes 28 zeros followed by 257, with the prefix
        /// digit in front. The decimal digits are read as hex digits.
        /// </summary>
        public static Guid GetGuidFromUniqueAISId(int aisId)
        {
            if (aisId < 0)
                return Guid.Empty;

            // 4 bit allows for 16 different systems to read in from the same AIS stream and get unique ids for the objects
            string stringGUID = aisId.ToString("D31");

            stringGUID = ((int)Systems.AIS).ToString() + stringGUID;

            return System.Guid.ParseExact(stringGUID, "N");


        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Show Arrow", "showDrawing", "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeBool(ref this.showDrawing, "Arrow", true);
        }

        protected override void DrawAISVehicle(GLParameters glp)
        {
            // With the arrow turned off, or for a non-vehicle, nothing is drawn.
            if (!showDrawing || !isAISVehicle())
                return;

            AISAttribute attribute = this.GetAttributesOfType<AISAttribute>().FirstOrDefault();
            double dx=1d, dy = 1d, dz=1d;
            if(attribute == null)
                return;

            // A zero dimension is replaced by 1, so the scale never collapses the arrow to nothing
            // on that axis.
            dx = attribute.DX == 0 ? 1 : attribute.DX;
            dy = attribute.DY == 0 ? 1 : attribute.DY;
            dz = attribute.DZ == 0 ? 1 : attribute.DZ;

            EVector3D targetENZ = glp.Camera.TargetENZ_cm;
            EVector3D centerPosition = GetCenterPositionENZ_cm();

            eGl.PushMatrix();
            // Positions are made relative to the camera target in the centimetre frame before
            // rotating, so the arrow turns about its own centre.
            eGl.glTranslate(centerPosition - targetENZ);            
            eGl.glRotateToMotionSensor(Roll, Pitch, Gyro);
            // The unit arrow spans -0.5 to 0.5. With DX 20 and DY 80 it covers 2000 by 8000 units
            // in the centimetre frame.
            eGl.Scale(100d * dx, 100d * dy, 100d * dz);
            // Saves the current colour so that PopAttributes below restores it after the arrow
            // colours are set.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);

            //check triangle is CCW - defined from top
            eGl.BeginTriangles();
            // Alpha 50 keeps the arrow and centre line translucent over other geometry.
            Color arrowColor = AlvetroGraphColors.DarkBlue.WithAlpha(50);
            Color centerline = AlvetroGraphColors.LightBlue.WithAlpha(50);

            eGl.glColor4(arrowColor.ToArgb());
            eGl.glVertex(new EVector3D(-0.5, -0.5, 0));
            eGl.glVertex(new EVector3D(0.5, -0.5, 0));
            eGl.glVertex(new EVector3D(0, 0.5, 0));
            eGl.End();

            eGl.BeginLines();
            eGl.glColor4(centerline.ToArgb());
            // The centre line runs from the origin to the triangle's tip along +Y, marking the bow
            // direction.
            eGl.glVertex(new EVector3D(0, 0, 0));
            eGl.glVertex(new EVector3D(0, 0.5, 0));
            eGl.End();

            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        public override void AddChild(ESelectable sel)
        {
            // Unlike AisConnectionType, no visibility is copied to the child here.
            AddChildNoLog(sel);
        }

        public override bool OnTimer(int ticks)
        {

            // Example: with an alive time of 12 and a last sighting 13 minutes ago, the status
            // becomes NP_NOGOOD and the next check removes the object.
            if ((DateTime.Now - _lastSeen).TotalMinutes > (getParent<AisConnectionType>()?.DefaultAliveTime ?? 12))
                PositionQualityStatus = NP_Status.NP_NOGOOD;

            // Any status other than NP_ALLOK removes the object, not only staleness. A null parent
            // skips the removal.
            if (PositionQualityStatus != NP_Status.NP_ALLOK)
                ((ENMSelectable)m_Parent)?.RemoveChildNoLog(this, ESelectable.RemoveEvents.removeEvent_Remove);

            return true;
        }

        public override void UpdateRevisionNumber()
        {
        }

        /// <summary>
        /// Always reports valid data, whatever the object holds.
        /// </summary>
        public override bool IsValidData()
        {
            return true;
        }
    }
}
