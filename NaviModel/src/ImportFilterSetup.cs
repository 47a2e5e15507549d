using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.DBIO.Filtering;

namespace NaviModel
{
    /// <summary>
    /// Chooses the scan filters applied on import: one check per filter type, checked for the types
    /// already in use. The selected items are the filters in use of the checked types (their settings
    /// kept) and new filters of the other checked types.
    /// </summary>
    public class ImportFilterSetup : Form
    {
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<ScanFilterBase> current;
        private readonly List<Type> types;

        public ImportFilterSetup(List<ScanFilterBase> current, IEnumerable<Type> filterTypes)
        {
            this.current = current ?? new List<ScanFilterBase>();
            types = filterTypes.ToList();
            Text = "Import filters";
            Size = new Size(360, 400);
            foreach (Type t in types)
                list.Items.Add(t.Name, this.current.Any(f => f.GetType() == t));
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(list);
            Controls.Add(buttons);
        }

        /// <summary>The filters of the checked types, those in use first kept as they are.</summary>
        public IList SelectedItems
        {
            get
            {
                var selected = new List<ScanFilterBase>();
                for (int i = 0; i < types.Count; i++)
                    if (list.GetItemChecked(i))
                        selected.Add(current.FirstOrDefault(f => f.GetType() == types[i]) ?? (ScanFilterBase)Activator.CreateInstance(types[i]));
                return selected;
            }
        }
    }
}
