/*
 * Keeps the sync date-time equal across every selectable that has a sync name. On each timer call,
 * the first selectable whose time has changed since its last check becomes the source, and its
 * time is pushed to all the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Alvetro.Utils.LiveData;

namespace NaviModel
{
    public  class SyncDateTimeHandler
    {
        public interface ISyncDateTimeHandler
        {
            DateTime GetDateTime();
            void SetDateTime(DateTime dt);
  
        }
        public void onTimer()
        {
            List<ENMSelectable> synclists = GlobalSingleton.DataModel.getSelectables<ENMSelectable>()
                .Where(o => !string.IsNullOrEmpty(o.getSyncName()))
                .ToList();
            // With fewer than two participants there is nothing to align.
            if (synclists.Count() < 2) return;
            int dirtyindex = -1;
            DateTime dirtysyncpoint = getDirtyDateTime(synclists, ref dirtyindex);
            // DateTime.MinValue means no changed time was found; only one source is taken per
            // call, the first one in list order.
            if (dirtysyncpoint != DateTime.MinValue)
            {
                for (int i = 0; i < synclists.Count; i++)
                {
                    if (i != dirtyindex)
                    {
                        synclists[i].SetMySyncDateTime(dirtysyncpoint);
                        // Each follower's new time is fed back into its dirty check so that the
                        // values written here are not picked up as a fresh change on the next
                        // call.
                        isDirty(synclists[i], synclists[i].GetMySyncDateTime());
                    }
                }
            }
        }
     
        private DateTime getDirtyDateTime(List<ENMSelectable> v, ref int index)
        {
            for (int i = 0; i < v.Count; i++)
            {
                DateTime dt = getDetails(v[i]);
                if (isDirty(v[i], dt))
                {
                    index = i;
                    return dt;
                }
            }

            return DateTime.MinValue;
        }

        private DateTime getDetails(ENMSelectable v)
        {
            return v.GetMySyncDateTime();
        }

        private bool isDirty(ENMSelectable n, DateTime dt)
        {
            var dc = DirtyCheck.begin(n, "MySyncDateTime");
            // The round-trip "O" format keeps full tick precision, so even sub-second changes are
            // seen.
            dc.add(dt.ToString("O"));
            return dc.isDirty();
        }
    }
    
}
