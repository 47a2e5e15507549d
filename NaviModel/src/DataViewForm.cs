/*
 * A floating dock window that shows a data view for a DataViewWindowNode and hands user actions to
 * that node. A left mouse click on the data view control and the "Add/Remove Live Data" context
 * menu item both call methods on the owner. The owner is also reported through getOwner, which
 * feeds the persist string.
 */
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel {
	public class DataViewForm : EDataViewWindow {
		public DataViewWindowNode owner;
		public DataViewForm(DataViewWindowNode owner, string caption) : base(caption) {
			this.owner=owner;

			MainForm.setDocking(this, DockState.Float);

			// Set handlers
			GetDataViewCtrl().MouseClick+=_MouseClick;

			ContextMenuStrip cms = new ContextMenuStrip();
			cms.Items.Add("Add/Remove Live Data").Click+=(s, e) => {
				this.owner.onAddLiveData();
				return;
			};
			// A "-" entry is turned into a separator by the context menu strip.
			cms.Items.Add("-");

			GetDataViewCtrl().SetParentContextmenuItems(cms);

			ShowHint=DockState.DockRight;
		}

		public static string s_GetPersistString() {
			return "DataView";
		}

		protected override string GetPersistString() {
			// The owner reference is combined with "DataView", so the docking layout can tie the
			// window back to its node.
			return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
		}

		void _MouseClick(object sender, MouseEventArgs e) {
			if(e.Button==MouseButtons.Left) owner.onFormClick();
		}

		public override ESelectable getOwner() {
			return owner;
		}
	}
}
