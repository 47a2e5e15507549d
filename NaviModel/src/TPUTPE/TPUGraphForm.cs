/*
 * Dock form holding one graph control; setControl makes it draw with another control's painter,
 * and invalidateGraph requests a repaint.
 */
using SelroNor;
using Alvetro.Utils.Properties;
using System.Windows.Forms;

namespace NaviModel.TPUTPE
{
    public partial class TPUGraphForm : EDockForm
    {
        public TPUGraphForm()
        {
            InitializeComponent();
            this.Icon = Resources.bulletListIcon; 
        }

        public void setControl(GraphPainterControl gpc)
        {
            graphPainterControl1.painter = gpc.painter;
            graphPainterControl1.Update();
        }

        public void invalidateGraph()
        {
            graphPainterControl1.Invalidate();
        }
    }
}
