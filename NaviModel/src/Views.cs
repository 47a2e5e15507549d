/*
 * Container that, on every timer tick, passes its SyncedView children to one SyncedViewsHandler it
 * owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    public class Views : ENMSelectable
    {
        public override string GetTypeName() { return s_GetTypeName(); }

        public static String s_GetTypeName() { return "Views"; }
        SyncedViewsHandler sync = new SyncedViewsHandler();

        public Views() : base(s_GetTypeName()) { }

        /// <summary>
        /// Views has no visibility switch in its property flags.
        /// </summary>
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public override bool OnTimer(int ticks)
        {
            bool res = base.OnTimer(ticks);
            // The list is rebuilt on each tick, so views that were added or removed are picked up
            // on the next tick.
            List<SyncedView> syncedviewlist = base.getSelectables<ENMSelectable>().Where(x => x is SyncedView).Select(x => x as SyncedView).ToList();
            sync.onTimer(syncedviewlist);
            return res;
        }
    }
}
