/*
 * Opens a settings dialog for a reference line and hands the callback the host object that carries
 * the chosen line and three check flags. The callback builds an AlongLineGraphNode for the
 * reference line, adds a DccGraph per ticked distance kind against the chosen line, and places the
 * node under the data model's views.
 */
using System.Windows.Forms;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Command that builds a new distance graph window for a reference line from a small settings
    /// dialog.
    /// </summary>
    class LineDistanceWindow
    {
        class GraphDistanceSettings : AutoForm.Host
        {
            /// <summary>
            /// Starts null; the last lambda in ExposeGui returns a prompt while it is null and null
            /// once a line is set.
            /// </summary>
            public ENMSelectable line;
            /// <summary>
            /// All three kinds start ticked, so accepting without changes creates three graphs.
            /// </summary>
            public bool distanceH = true;
            public bool distanceV = true;
            public bool distance3D = true;

            public void ExposeGui(Handler v)
            {
                // The lambdas show the label, open the line selector, and save and restore the
                // choice by key.
                v.StringButtonsReadOnly("Line", new string[] { "..." }, () => ObjectSelector.getLabel(line), i => ObjectSelector.selectLine(ref line), () => ObjectSelector.getSaveKey(line), s => ObjectSelector.set(s, ref line), () => line == null ? "Please select a line" : null);
                v.Check("H Distance", ref distanceH);
                v.Check("V Distance", ref distanceV);
                v.Check("3D Distance", ref distance3D);
            }
        }

        internal static void onGraphDistanceTo(ENMSelectable refline)
        {
            // A fresh host each call, so the line choice resets to null every time.
            GraphDistanceSettings ss = new GraphDistanceSettings();
            // Serves as the dialog title and is passed on to the callback.
            string task = "Graph distance to another line";
            (new AutoForm(ss, task, 300, true)).Show(GlobalSingleton.MF, h => qqq(refline, h as GraphDistanceSettings, task));
        }
        
        /// <summary>
        /// Runs when the dialog is accepted; adds one DccGraph per ticked distance kind, all
        /// against the same selected line, then adds the node to the views.
        /// </summary>
        private static void qqq(ENMSelectable refline, GraphDistanceSettings gds, string task)
        {
            // The constructor names the node "Line Distance" and sets its reference line.
            AlongLineGraphNode newnode = new AlongLineGraphNode(refline);
            if (gds.distanceH)
            {
                DccGraph newgraph = new DccGraph(gds.line, DccGraph.eDistanceMethod.H);
                // Overrides the line's label that the DccGraph constructor set as the name.
                newgraph.EModel.Name = "H";
                newnode.AddChild(newgraph);
            }
            if (gds.distanceV)
            {
                DccGraph newgraph = new DccGraph(gds.line, DccGraph.eDistanceMethod.V);
                newgraph.EModel.Name = "V";
                newnode.AddChild(newgraph);
            }
            if (gds.distance3D)
            {
                DccGraph newgraph = new DccGraph(gds.line, DccGraph.eDistanceMethod.ThreeD);
                newgraph.EModel.Name = "3D";
                newnode.AddChild(newgraph);
            }
            // With every box unticked the node is still added, with no graphs.
            GlobalSingleton.DataModel.GetViews().AddChild(newnode, true);
        }
        
    }
}
