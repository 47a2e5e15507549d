/*
 * Hosts a set of graph lines for one pipeline in a graph form and ties the graph's KP axis to 3D
 * positions along the pipe. On each timer tick it pushes every child graph line into the form's
 * painter and invalidates the form when the lines, settings or the mouse and target positions
 * change. The overlay callbacks draw vertical cursor lines at the KP nearest those positions, and
 * hovering or double-clicking maps a graph x back to a point on the pipe. Views that share a sync
 * key exchange the camera position and width through getCameraDetails and setCameraDetails.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class PipeGraphsNode : ENMSelectable,  SyncedView, HostedGraphsForm.IOwner
    {
        public static string s_GetTypeName() { return "PipeGraphsNode"; }

        public override string GetTypeName() { return s_GetTypeName(); }

        HostedGraphsForm form = null;

        
        private NMReference<EPipeLine> pipe = new NMReference<EPipeLine>();
        
        public PipeGraphsNode() { }
        /// <summary>
        /// With no pipe, the node is named "Pipe Graphs"; otherwise it takes the pipe's label.
        /// </summary>
        public PipeGraphsNode(EPipeLine pipe)
        {
            this.pipe.Target = pipe;
            EModel.Name = pipe == null ? "Pipe Graphs" : pipe.GetLabel();
        }
        /// <summary>
        /// Asks for the first field before creating anything, so cancelling the dialog adds neither
        /// the node nor a line to the views.
        /// </summary>
        public static void onPipeGraphsView(EPipeLine pipe)
        {
            
            PipeGraphLine line = new PipeGraphLine();
            if (!line.onSelectField(pipe))
                return;
            
            PipeGraphsNode node = new PipeGraphsNode(pipe);
            GlobalSingleton.DataModel.GetViews().AddChild(node,true);
            node.AddChild(line);
        }
        public override EDockForm getForm()
        {
            // The form is created lazily and reused, and OnTimer relies on this call to have it
            // before touching form.control.
            if(form==null) form = new HostedGraphsForm(this,"");
            return form;
        }
		protected override void getPropertyFlags(PropertyFlags pf)
		{
			base.getPropertyFlags(pf);
			pf.hasVisible = false;
		}
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Add Graph...");
            items.Add("Import graph...");
        }
        /// <summary>
        /// The base consumes its own menu indices and returns the remainder, so 0 here is "Add
        /// Graph..." and 1 is "Import graph...". Example: a remainder of 1 fails the first test and
        /// becomes 0, then matches import and returns -1. Whatever is left is returned for any
        /// further handlers.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) onAddGraph();
            if (nIndex-- == 0) onImportGraph();
            return nIndex;
        }
        private void onImportGraph()
        {
            ENMSelectable graph = ImportedGraph.getImportedGraphFromUser();
            if(graph!=null)
            {
                this.AddChild(graph, true);
            }
        }
        private void onAddGraph()
        {
            PipeGraphLine line = new PipeGraphLine();
            if (!line.onSelectField(getPipe()))
                return;
            AddChild(line, true);
        }
        public override bool OnTimer(int ticks)
        {
            bool bChange = base.OnTimer(ticks);
            
            EGraphWindow win = getForm() as EGraphWindow;
            win.painter.Caption = EModel.Name;
            // Collects the graph lines of all selectable children every tick, so added or removed
            // lines appear without any extra bookkeeping.
            win.painter.lines = this.getSelectables<NMGraphLine>(true).Select(x=>x.getGraphLine()).ToList();
            win.painter.invertedY = !positiveup;
            win.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.KPUnitFormatter();

            // Monitor changes in target and mouse cursor positions
            EVector3D tPos = GlobalSingleton.getTargetENZ_cm(null);
            EVector3D cPos = MouseTouchInfo.Position_cm;

            // Target and mouse positions are included because the cursor overlay lines move with
            // them even when the graph data is unchanged.
            bChange |= Alvetro.Common.Utils.DirtyCheck.begin(this,"ghjyv").add(positiveup).add(EModel.Name).add(win.painter.lines.Count).add(tPos).add(cPos).isDirty();
            if(bChange) form.control.Invalidate();

            return bChange;
        }

        private bool positiveup = true;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Pipe",pipe,"");
            dgc.addBool("Positive up","positiveup","");
            dgc.addCategory("Sync");
            dgc.addString("Key","syncedViewsKey","Views with the same name are synced");

        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(pipe,"Pipe");
            ser.SerializeBool(ref positiveup, "PositiveUp");
            ser.SerializeString(ref syncedViewsKey,"SyncedViewKey");
        }
        
        public EPipeLine getPipe()
        {
            return pipe.Target;
        }

        public void onGraphDoubleClick(EVector2D pos)
        {
            try
            {
                GlobalSingleton.setCameraTarget(getCursorAtKP(pos.x));
            }
            catch(Exception) { }
        }

        public void onDrawGraphOverlay(Alvetro.Utils.GraphicsWrapper g, Transform t)
        {
            try
            {
                drawCursorLine(g, t, MouseTouchInfo.Position_cm,GlobalSingleton.getMouseCursorColor(),getPipe());
                drawCursorLine(g, t, GlobalSingleton.getTargetENZ_cm(null), GlobalSingleton.getTargetCursorColor(),getPipe());
            }
            catch(Exception) { }
        }

        public void onGraphMouseHover(EVector2D pos)
        {
           MouseTouchInfo.SetTouch(this,this,getCursorAtKP(pos.x));
        }

        public void onGraphMouseLeave()
        {
            MouseTouchInfo.SetTouchNothing();
        }
        /// <summary>
        /// Returns null when no pipe is set. Otherwise it interpolates a point on the pipe polyline
        /// at the given KP and lowers z by half the pipe diameter at that KP.
        /// </summary>
        private EVector3D getCursorAtKP(double kp)
        {
            EPipeLine pp = getPipe();
            if(pp == null) return null;
            EVector3D p_cm = Alvetro.Common.MGeometry.Geometry.PointAlongLine(pp.m_vPoints_cm,pp.m_vKPList,kp);
            double radius = pp.getPipeDiameterAtKp_cm(kp);
            p_cm.z -= radius * 0.5;
            return p_cm;
        }

        private static void drawCursorLine(Alvetro.Utils.GraphicsWrapper g, Alvetro.Common.MGeometry.Transform t, EVector3D p_cm, System.Drawing.Color c, EPipeLine pp)
        {
            if(pp==null) return;
            int iSeg;
            double fAlpha;
            // Finds the nearest segment index and fraction along it. The KP is then interpolated
            // between that segment's end KPs, so KPs 100 and 200 with a fraction of 0.25 give 125.
            pp.m_polyline.m_TouchTree.FindNearestAlong(p_cm, null, out iSeg, out fAlpha);
            double dz0 = pp.m_vKPList[iSeg];
            double dz1 = pp.m_vKPList[iSeg + 1];
            double dzpoint = (dz1 - dz0) * fAlpha + dz0;

            double x = t.transformX(dzpoint,0);
            // Drawn from y 0 to 10000 in screen units, so the line spans the whole plot height.
            g.DrawLine(g.CreatePen(c),x,0,x,10000);
            
        }

        public string toSaveString()
        {
            return "NAME=" + EModel.Name + "|POSITIVEUP=" + (positiveup ? "YES" : "NO");
        }

        public static PipeGraphsNode fromSaveString(string saveString,EPipeLine pipe)
        {
            PipeGraphsNode node = new PipeGraphsNode(pipe);

            var dict = PipeGraphLine.getKeyValueSetFromString(saveString);
            
            string val;
            if(dict.TryGetValue("name",out val)) node.EModel.Name = val;
            // Any value other than "yes" in any casing turns positive-up off. A missing key keeps
            // the default of true.
            if(dict.TryGetValue("positiveup",out val)) node.positiveup = val.ToLower() == "yes";

            return node;
        }
        ///////////// SYNCED VIEW /////////

        private string syncedViewsKey;

        public string getSyncedViewKey()
        {
            return syncedViewsKey;
        }

        public void getCameraDetails(CameraDetails cd)
        {
            // The view centre x is a KP. It is turned into a point along the pipe in cm, and the
            // 0.01 factor gives metres.
            Alvetro.Utils.GraphPainter.graphCorners corners = form.control.painter.GetView(100);
            if(corners == null) return;
            double meter = corners.centerx;
            cd.pos_m = Alvetro.Common.MGeometry.Geometry.PointAlongLine(getPipe().m_vPoints_cm,getPipe().m_vKPList,meter) * 0.01;
            // The graph width is scaled by 1000 to give width_m. setCameraDetails applies the
            // inverse factor of 0.001 when it sets the width.
            cd.width_m = corners.width * 1000;
        }
        public void setCameraDetails(CameraDetails cd)
        {
            
            try
            {
                if(cd.pos_m != null)
                {
                    double fAlpha;
                    int iSeg;
                    // The incoming position is in metres and is scaled to cm to match the pipe
                    // polyline, then mapped to the KP of the nearest point.
                    getPipe().m_polyline.m_TouchTree.FindNearestAlong(cd.pos_m * 100.0,null,out iSeg,out fAlpha);
                    
                    double km = Alvetro.Common.MGeometry.Geometry.pointAlongLine(getPipe().m_vKPList,iSeg,fAlpha);
                    form.control.setViewCenterX(km);
                }
                if(cd.width_m!=null)
                {
                    form.setViewWidth(cd.width_m.Value * 0.001);
                }
            }
            catch(Exception) {}
        }
    }
}
