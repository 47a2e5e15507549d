/*
 * A project-tree node that holds an AlvetroOnline endpoint which accepts incoming connections and
 * passes received packets to onPacketReceived. s_onNPSim adds a new instance to the data model.
 */
using System.Net;
using SelroNor;
using Alvetro.Utils.AlvetroIO;

namespace NaviModel {
	class NaviPacSimulator : ENMSelectable {
		private AlvetroOnline eo = new AlvetroOnline();
		public NaviPacSimulator() {
			eo.repoName="reponame";
			eo.Name="name";
			eo.onPacketReceived+=onPacketReceived;
			eo.AllowConnections=true;
		}

		private void onPacketReceived(IPEndPoint remote, AlvetroOnline.onlinePacket pkt) {

		}

		public override void OnRemoved(RemoveEvents mode) {
			base.OnRemoved(mode);
			// Connections are dropped when the node is removed, so they do not outlive it.
			eo.disconnectAll();
		}

		public static void s_onNPSim(ENMSelectable.logWindowParams p) {
			GlobalSingleton.DataModel.AddChild(new NaviPacSimulator());
		}

		public override void GetTreeNodeInfo(TreeNodeInfo tni) {
			base.GetTreeNodeInfo(tni);
		}

		protected override void getPropertyFlags(PropertyFlags pf) {
			base.getPropertyFlags(pf);
			pf.hasVisible=false;
		}
	}
}
