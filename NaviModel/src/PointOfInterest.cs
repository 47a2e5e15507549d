/*
 * A named 3D point object in the data model that publishes its position, roll, pitch and heading
 * to the live data handler under the name "POI". New points are named from the current count of
 * points in the data model. Its values are pushed on construction with a position and on every
 * timer tick. Most other overrides turn a feature on or simply defer to the base class.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.ESerializer;
using CaltaTec;
using Alvetro.Utils.LiveData;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    public class PointOfInterest : E3DLink
    {
        //Static Methods
        public static string s_GetTypeName()
        {
            // Fixed type name, returned by both the static and the instance accessor.
            return "PointOfInterest";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        //Constructor/Destructor
        public PointOfInterest() :
            base(PointOfInterest.GetDefaultName())
        {
            // Set after the base constructor has run with the default name.
            LiveDataName = "POI";
        }

        public PointOfInterest(EVector3D pos_m) :
            base(
                GetDefaultName(),
                pos_m,
                null)
        {
            LiveDataName = "POI";
            // Publishes the starting position right away rather than waiting for the first timer
            // tick.
            UpdateLiveDataPosition(pos_m);
        }

        public override void updateLivaeDataPosition()
        {
            UpdateLiveDataPosition(position_m.val);
        }

        public override bool OnTimer(int ticks)
        {
            // Each tick republishes the current position, motion and heading before the base tick
            // handling; the result is whatever the base returns.
            UpdateLiveDataPosition(position_m.val);
            UpdateLiveDataMotion(m_dR_deg.val, m_dP_deg.val);
            UpdateLiveDataHeading(m_dG_deg.val);
            return base.OnTimer(ticks);
        }


        private static int PoiCount()
        {
            // Counts the point objects in the data model at the time of the call.
            var pois = GlobalSingleton.DataModel.getSelectables<PointOfInterest>();
            return pois.Count;
        }

        public static string GetDefaultName()
        {
            // With two points present this gives "POI-3"; the name is built before the new object
            // joins the model, so the count does not include it.
            return "POI-" + (PointOfInterest.PoiCount() + 1).ToString();
        }

        protected override bool addToLiveData()
        {
            // Values still reach live data through the LiveDataHandler calls in the update methods
            // below.
            return false;//always false
        }

        protected override bool HasMotionDataSupport()
        {
            return true;
        }

        protected override void drawFarAwayDirectionIndicator(GLParameters Glp, EVector3D p)
        {
            //no indicator
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override bool HasGhostButtonSupport()
        {
            return true;
        }

        public override bool HasLiveDataSupport()
        {
            return true;
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
        }

        public override bool canBeDeleted()
        {
            return true;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        private void UpdateLiveDataPosition(EVector3D pos_m)
        {
            // Hands over a new EVector3D built from pos_m rather than pos_m itself.
            GlobalSingleton.LiveDataHandler.AddPosition(this, new EVector3D(pos_m), "Position", LiveDataName, null);
        }

        private void UpdateLiveDataMotion(double roll_deg, double pitch_deg)
        {
            // Roll and pitch are sent as separate entries in degrees.
            GlobalSingleton.LiveDataHandler.AddData(this, roll_deg, "Roll", LiveDataName, "°", null);
            GlobalSingleton.LiveDataHandler.AddData(this, pitch_deg, "Pitch", LiveDataName, "°", null);
        }

        private void UpdateLiveDataHeading(double heading_deg)
        {
            GlobalSingleton.LiveDataHandler.AddData(this, heading_deg, "Heading", LiveDataName, "°", null);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }
    }
}
