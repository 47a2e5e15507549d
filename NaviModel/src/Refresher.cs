using SelroNor;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Collects refresh requests from any thread and passes them to the open forms on the timer.
    /// </summary>
    class Refresher
    {
        class Item
        {
            public object sender;
            public ESelectable selectable;
            public Item(object sender, ESelectable selectable)
            {
                this.sender = sender;
                this.selectable = selectable;
            }
        }

        List<Item> v = new List<Item>();

        public void Refresh(object sender, ESelectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            lock (v)
            {
                foreach (var i in v)
                {
                    // Once a selectable is queued, later requests for it are dropped and the first
                    // sender is kept.
                    if (i.selectable == selectable) // Don't add the same thing twice (reference equality)
                    {
                        return;
                    }
                }

                v.Add(new Item(sender, selectable));
            }
        }

        public void onTimer()
        {
            // First, cache a list under a lock and release it.
            // Locking must be done carefully. If we call into 
            // MainForm inside the lock this will later lead to a deadlock!
            List<Item> c0 = null;
            lock (v)
            {
                if (v.Count > 0)
                {
                    c0 = new List<Item>(v);
                    v.Clear();
                }
            }
            if (c0 == null)
            {
                return;
            }

            List<EDockForm> forms0 = DataModel.getOpenForms();
            foreach (var ci in c0)
            {
                foreach (var form in forms0)
                {
                    form.OnRefresh(ci.sender, ci.selectable);
                }
            }
        }
    }
}
