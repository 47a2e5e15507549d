/*
 * A container node for excavator profiles; its context menu asks for a name and adds a new
 * ExcavationProfile child with that name, and the node cannot be deleted.
 */
using SelroNor;
using Alvetro.Utils;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace NaviModel.Dredging.ExcavatorSetup
{
    public class ExcavatorProfiles : ENMSelectable
    {
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("New Dredger profile...");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // 0 from the base call runs AddNewProfile; the decremented index is returned.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                AddNewProfile();
            }       
            return nIndex;
        }

        public override string GetLabel()
        {
            return base.GetLabel();
        }

        /// <summary>
        /// Empty or cancelled input adds nothing; the new profile keeps its own default position,
        /// heading and 30 width until edited.
        /// </summary>
        public void AddNewProfile()
        {
            string userString = EUtil.GetUserString("Profile Name:", "Name");
            if (string.IsNullOrEmpty(userString))
            {
                return;
            }

            var profile = new ExcavationProfile();
            profile.EModel.Name = userString;

            this.AddChild(profile, true);
        }

        public override bool canBeDeleted()
        {
            return false;
        }

        public static string s_GetTypeName() { return "ExcavatorProfiles"; }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
