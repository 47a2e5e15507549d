/*
 * A fixed "POIs" container node; its context menu creates a named point of interest at the current
 * target position, and the node cannot be removed or deleted.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.MGeodesy.Definitions;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace NaviModel.Dredging.ExcavatorSetup
{
    public class ExcavatorPOIs : ENMSelectable
    {
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(new ToolStripSeparator());
            items.Add("New Point of Interest...");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // 0 from the base call runs onNewPointOfInterest; the decremented index is returned.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                onNewPointOfInterest();
            }
            return nIndex;
        }

        public override string GetLabel()
        {
            return "POIs";
        }
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = false;
        }

        public override bool CanRemove()
        {
            return false;
        }

        public override bool canBeDeleted()
        {
            return false;
        }

        /// <summary>
        /// The user is asked for a name, with PointOfInterest's default pre-filled; an empty or
        /// null answer cancels. The target position for the origin is scaled by 0.01 from
        /// centimetres before the point is created and added.
        /// </summary>
        public void onNewPointOfInterest()
        {
            string defaultName = PointOfInterest.GetDefaultName();
            var s = EUtil.GetUserString("POI Name:", "Name", defaultName);
            if (string.IsNullOrEmpty(s)) 
			{
                return;
            }

            var p = GlobalSingleton.getTargetENZ_cm(new EVector3D(0, 0, 0));
            PointOfInterest poi = new PointOfInterest(p * 0.01);
            poi.EModel.Name = s;

            this.AddChild(poi, true);
        }

        public static string s_GetTypeName() { return "ExcavatorPOIs|ExcavatorWaypoints"; }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
