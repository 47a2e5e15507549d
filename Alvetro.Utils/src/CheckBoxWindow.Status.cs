using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    // Reading the window's check states (either form: the list of names or the CheckObjects).
    public partial class CheckBoxWindow
    {
        public class ObjectStatus
        {
            public string name;
            public bool bChecked;
        }

        /// <summary>Every item's name and check state, in order.</summary>
        public List<ObjectStatus> GetAllObjectStatus()
        {
            if (items != null)
                return items.Items.Cast<ListViewItem>().Select(i => new ObjectStatus { name = i.Text, bChecked = i.Checked }).ToList();
            return Enumerable.Range(0, list.Items.Count).Select(i => new ObjectStatus { name = list.Items[i].ToString(), bChecked = list.GetItemChecked(i) }).ToList();
        }

        /// <summary>The check states, in order.</summary>
        public List<bool> checkList => GetAllObjectStatus().Select(s => s.bChecked).ToList();

        /// <summary>The checked items: the objects of the CheckObjects, or the names.</summary>
        public IList<object> GetSelectedObjects()
        {
            if (items != null)
                return items.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => ((CheckObject)i.Tag).obj).ToList();
            return list.CheckedItems.Cast<object>().ToList();
        }
    }
}
