/*
 * Shows a graph in a floating docked window owned by a GraphWindowNode. Left clicks in the graph
 * are passed to the owner.
 */
using System;
using System.Windows.Forms;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.Utils;
using static Alvetro.Utils.GraphPainter;

namespace NaviModel {
  public class GraphForm : EGraphWindow {
    public GraphWindowNode owner;

    public GraphForm(GraphWindowNode owner, string caption)
      : base(caption) {
      this.owner = owner;

      // The window opens floating, not docked.
      MainForm.setDocking(this, DockState.Float);

      graphCtrl.MouseClick += new MouseEventHandler(graphCtrl_MouseClick);

      // Graph colours come from NaviModelGraphColorHost, not from the painter's own choice.
      graphCtrl.painter.colorhost = new NaviModelGraphColorHost();
    }

    void graphCtrl_MouseClick(object sender, MouseEventArgs e) {
      if (e.Button == MouseButtons.Left) {
        owner.onGraphFormClick();
      }
    }

    public override ESelectable getOwner() {
      return owner;
    }


    public static String s_GetPersistString() {
      return "GraphWindow";
    }

    protected override String GetPersistString() {
      // The persist string joins "GraphWindow" with a reference to the owner, so the saved layout
      // records which node this window belongs to.
      return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
    }
  }
}
