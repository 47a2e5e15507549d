using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>A dockable view holding one graph (GraphPainterControl filling the window).</summary>
    public class EGraphWindow : EDockForm
    {
        public GraphPainterControl control = new GraphPainterControl();

        public EGraphWindow(string caption) : base(null, caption)
        {
            TabText = caption;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }

        /// <summary>The control under the name some windows use for it.</summary>
        public GraphPainterControl graphCtrl => control;
        public GraphPainter painter => control.painter;

        public bool allowEdit { get => control.allowEdit; set => control.allowEdit = value; }

        /// <summary>Without the licensed feature the graph cannot be exported.</summary>
        public bool isDemoVersion { get => !control.allowExport; set => control.allowExport = !value; }

        public void setDoubleClickMethod(Action<EVector2D> m) => control.setDoubleClickMethod(m);
        public void zoomAll() => control.zoomAll();
        public GraphLines1D AddLine() => control.AddLine();
    }

    /// <summary>A floating window with one graph and its axis labels.</summary>
    public class EGraphForm : Form
    {
        public GraphPainterControl control = new GraphPainterControl();

        public EGraphForm(string caption)
        {
            Text = caption;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }

        public EGraphForm(string caption, string xLabel, string yLabel) : this(caption)
        {
            painter.XLabel = xLabel;
            painter.YLabel = yLabel;
        }

        public GraphPainter painter => control.painter;

        public void setDoubleClickMethod(Action<EVector2D> m) => control.setDoubleClickMethod(m);
    }
}
