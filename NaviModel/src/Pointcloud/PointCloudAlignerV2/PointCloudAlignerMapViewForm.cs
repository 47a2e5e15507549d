/*
 * Hosts two side-by-side 3D map views, one for a source node and one for a target node, in a
 * dockable form that callers reach through IAlignViewMapsForm. The constructor builds the layout
 * and places each node's map view in its own panel. The interface then exposes the nodes, the
 * panels' back colours, and the show and close calls. On every Paint notification both views are
 * pointed at the global data model and ticked, so they redraw with what the model currently holds.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public class PointCloudAlignerMapViewForm : EDockForm, IAlignViewMapsForm
    {
        GLParameters glp = GlobalSingleton.glp;
        MapView3D _srcMap;
        MapView3D _targetMap;
        NM3DViewNode _srcNode = new NM3DViewNode();
        NM3DViewNode _targetNode = new NM3DViewNode();



        MapForm _srcMapView = new MapForm();

        System.Windows.Forms.TableLayoutPanel View_3D;
        private IContainer components;
        private Panel TargetPanel;
        private Panel SourcePanel;


        public eList<EVector3D> targetList = new eList<EVector3D>();

        public PointCloudAlignerMapViewForm()
        {
            InitializeComponent();
            DockAreas = (DockAreas)(DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document);
            ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Document;

            // With HideOnClose off, closing this dock content disposes the form rather than hiding
            // it, so it is not shown again after Close.
            HideOnClose = false;

            _srcNode.EModel.Name = "Source View";
            _targetNode.EModel.Name = "Target View";

            _srcMap = _srcNode.mapView;
            _targetMap = _targetNode.mapView;

            _targetNode.m_bVisible = false;

            SourcePanel.Controls.Add(_srcMap);
            TargetPanel.Controls.Add(_targetMap);

            // The fixed border and 2-pixel padding frame each map. The panel's BackColor is what
            // the interface's sourceborder and targetborder properties read and write.
            SourcePanel.BorderStyle = BorderStyle.Fixed3D;
            SourcePanel.Padding = new Padding(2);

            TargetPanel.BorderStyle = BorderStyle.Fixed3D;
            TargetPanel.Padding = new Padding(2);

        }

        NM3DViewNode IAlignViewMapsForm._srcNode => _srcNode;

        NM3DViewNode IAlignViewMapsForm._targetNode => _targetNode;

        Color IAlignViewMapsForm.targetborder { get => TargetPanel.BackColor; set => TargetPanel.BackColor = value; }
        Color IAlignViewMapsForm.sourceborder { get => SourcePanel.BackColor; set => SourcePanel.BackColor = value; }


        private void View_3D_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Only Paint is handled. The draw root is set on every paint so both views follow the
        /// current global data model, and each map is ticked before its node.
        /// </summary>
        public override void Notify(NotifyCode nCode, IDocument doc)
        {
            switch (nCode)
            {
                case NotifyCode.Paint:
                    DataModel dm = GlobalSingleton.DataModel;
                    _srcMap.SetDrawRoot(dm);
                    _srcMap.OnTimer();
                    _srcNode.OnTimer(1);

                    _targetMap.SetDrawRoot(dm);
                    _targetMap.OnTimer();
                    _targetNode.OnTimer(1);
                    break;
                default: break;
            }

        }




        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.View_3D = new System.Windows.Forms.TableLayoutPanel();
            this.SourcePanel = new System.Windows.Forms.Panel();
            this.TargetPanel = new System.Windows.Forms.Panel();
            this.View_3D.SuspendLayout();
            this.SuspendLayout();
            // 
            // View_3D
            // 
            this.View_3D.ColumnCount = 2;
            this.View_3D.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.View_3D.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.View_3D.Controls.Add(this.TargetPanel, 1, 0);
            this.View_3D.Controls.Add(this.SourcePanel, 0, 0);
            this.View_3D.Dock = System.Windows.Forms.DockStyle.Fill;
            this.View_3D.Location = new System.Drawing.Point(0, 0);
            this.View_3D.Name = "View_3D";
            this.View_3D.RowCount = 1;
            this.View_3D.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.View_3D.Size = new System.Drawing.Size(1534, 961);
            this.View_3D.TabIndex = 2;
            this.View_3D.Paint += new System.Windows.Forms.PaintEventHandler(this.View_3D_Paint);
            // 
            // SourcePanel
            // 
            this.SourcePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SourcePanel.Location = new System.Drawing.Point(3, 3);
            this.SourcePanel.Name = "SourcePanel";
            this.SourcePanel.Size = new System.Drawing.Size(761, 955);
            this.SourcePanel.TabIndex = 0;
            // 
            // TargetPanel
            // 
            this.TargetPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TargetPanel.Location = new System.Drawing.Point(770, 3);
            this.TargetPanel.Name = "TargetPanel";
            this.TargetPanel.Size = new System.Drawing.Size(761, 955);
            this.TargetPanel.TabIndex = 1;
            // 
            // PointCloudAlignerMapViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1534, 961);
            this.Controls.Add(this.View_3D);
            this.Name = "PointCloudAlignerMapViewForm";
            this.Text = "PointCloudAlignerMapViewForm";
            this.View_3D.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// These explicit interface members forward to the dock content's Show on the given panel
        /// and to Form.Close, so holders of the interface alone can open and close the form.
        /// </summary>
        void IAlignViewMapsForm.Show(DockPanel d)
        {
            Show(d);
        }

        void IAlignViewMapsForm.Close()
        {
            this.Close();
        }
    }
}
