/*
 * A combo box that shows a filtered subset of the objects list, headed by an "<any>" entry that
 * stands for no selection. Typed text becomes a lower-case, space-split search pattern and raises
 * onUpdateAll, and updateContent then drops items that fail objVisible and appends visible objects
 * not yet listed. Visibility combines substring matching, an optional alias hook and the
 * onObjVisible handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Alvetro.Utils
{
	public class searchableComboBox : System.Windows.Forms.ComboBox {
		public searchableComboBox()
		{
			if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
				return;
			
			Items.Add(new allEntry());
			SelectedIndex = 0;
		}

		public List<object> objects = new List<object>();

		public void updateContent() {
			List<object> removeList = new List<object>();
			foreach (object o in Items)
				if (o as allEntry == null && !objVisible(o))
					removeList.Add(o);

			foreach (object o in removeList)
				Items.Remove(o);

			// The cap counts items already listed, so with 1990 existing items only 10 more are
			// added and the method returns at the first one past 2000.
			int itemCount = Items.Count;
			foreach (object o in objects) {
				bool addit = objVisible(o);
				if (addit)
					foreach (object o2 in Items) {
						if (o == o2)
							addit = false;
					}

				if (addit) {
					itemCount++;
					if (itemCount > 2000)
						return;
					Items.Add(o);
				}
			}
		}

		public event onSearchAliasDel onSearchAlias;
		public event onUpdateAllDel onUpdateAll;

		protected override void OnSelectedValueChanged(EventArgs e)
		{
			searchPattern = null;
			if(SelectedItem == null)
				SelectedIndex = 0;

			if(onUpdateAll != null)
				onUpdateAll(this);
		}
		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			this.Cursor = null;
		}
		protected override void OnTextChanged(EventArgs e) {
			this.Cursor = null;
			// A non-null selection means the text came from choosing an item, so the filter is
			// cleared instead of applied.
			if (SelectedItem != null) {
				searchPattern = null;
				return;
			}

			searchPattern = Text;
			if(onUpdateAll != null)
				onUpdateAll(this);
			if (!DroppedDown)
				DroppedDown = true;
		}

		private string[] parts;
		private string search;
		public string searchPattern {
			set {
				if (value == null) {
					parts = null;
					return;
				}

				search = value.ToLower();
				parts = search.Split(' ');
			}
		}

		public object selected {
			get {
				if (SelectedItem == null)
					return null;

				if(SelectedItem as allEntry != null)
					return null;

				return SelectedItem;
			}
		}

		public delegate bool visibleDel(object o);
		public event visibleDel onObjVisible;
		public bool objVisible(object o) {
			if (parts != null) {
				bool partsMatch = true;
				string str = o.ToString().ToLower();
				foreach (string part in parts)
					if (!str.Contains(part))
						partsMatch = false;

				if (!partsMatch) {
					// When a part is missing, the object is shown only if an alias handler exists,
					// the whole search is longer than one character and the handler accepts it.
					return onSearchAlias != null && search.Length > 1 && onSearchAlias(o, search);
				}


			}

			return onObjVisible(o);
		}

		public delegate bool onSearchAliasDel(object o, string txt);
		public delegate void onUpdateAllDel(searchableComboBox cb);


		internal void setValue(object val) {
			search = null;
			parts = null;
			updateContent();

			// The value is added even when it fails the filter or the cap, so it can always be
			// selected.
			if (!Items.Contains(val))
				Items.Add(val);

			SelectedItem = val;
		}

		private class allEntry {
			public override string ToString() {
				return "<any>";
			}
		}
	}
}
