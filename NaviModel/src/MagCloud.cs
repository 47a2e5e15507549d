/*
 * Groups magnetometer sensors: the user enters a comma-separated list of IP:Port addresses and one
 * MagSensor child is added per entry, both when the group is created and later from the context
 * menu.
 */
using SelroNor;
using System;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    class MagCloud : ENMSelectable
    {
        nowchecker nc = new nowchecker();
        public static void s_onMagCloud()
        {
            var mc = new MagCloud();
            // The group joins the project only when the prompt was not cancelled; a null answer
            // returns false and nothing is added.
            if(mc.onAddMagnetometers())
                mc.addToProject();
        }


        public MagCloud()
        {
        }

        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);
            nc.isnow(500);
            return false;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            new ContextWrap(this, items)
                .add("Add magnetometers...", () => { onAddMagnetometers(); });
        }

        private bool onAddMagnetometers()
        {

            string input = Alvetro.Utils.EUtil.GetUserString("Comma separated list of IP:Port (eg 127.0.0.1:6000,127.0.0.1:6001)", "Add Magnetometers", "127.0.0.1:6000,127.0.0.1:6001", "recentmags");
            if (input == null)
                return false;
            var sensors = input.Split(',');
            foreach (var ipport in sensors)
            {
                AddChild(new MagSensor(ipport));
            }
            return true;
        }
    }
}
