/*
 * Hosts several dockable forms in one window: the constructor fills the form with a DockPanel, and
 * addContent shows the first child as a document and splits each later child to the right of the
 * one before it.
 */
using Alvetro.Common.BasicStructure;
using SelroNor;
using System.Collections.Generic;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    internal class MultiDockPanel : EDockForm
    {
        private DockPanel dockPanel;
        public MultiDockPanel(string name) : base((IDocument)null, name)
        {
            this.Size = new System.Drawing.Size(1300, 500);
            this.dockPanel = new DockPanel();
            this.dockPanel.Theme = new PlainTheme();
            this.dockPanel.ActiveAutoHideContent = null;
            this.dockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
            this.dockPanel.Location = new System.Drawing.Point(0, 0);
            this.dockPanel.Name = "dockPanel1";
            this.dockPanel.Size = new System.Drawing.Size(1300, 500);
            this.dockPanel.TabIndex = 1;
            this.Controls.Add(dockPanel);
        }
        public void addContent(List<EDockForm> childs)
        {
            EDockForm anchor = null;
            int shownCount = 0;
            foreach (EDockForm child in childs)
            {
                child.ShowHint = DockState.DockBottom;
                // Starting from zero means only the areas OR-ed in below are allowed.
                child.DockAreas = 0;
                child.DockAreas |= DockAreas.Float;
                child.DockAreas |= DockAreas.Document;
                child.DockAreas |= DockAreas.DockTop;
                child.DockAreas |= DockAreas.DockBottom;
                child.DockAreas |= DockAreas.DockLeft;
                child.DockAreas |= DockAreas.DockRight;
                if (anchor == null)
                {
                    child.Show(this.dockPanel, DockState.Document);
                }
                else
                {
                    // remaining counts the children not yet split off. 100/remaining is integer
                    // division, times (remaining−1) and 0.01, giving the proportion. With 3
                    // children the second gets 33·2·0.01 = 0.66 and the third 50·1·0.01 = 0.5.
                    int remaining = childs.Count - shownCount;
                    child.Show(anchor.Pane, DockAlignment.Right, 100 / remaining * (remaining - 1) * 0.01);
                    shownCount++;
                }
                // Each child becomes the anchor, so the next one is split beside its pane.
                anchor = child;
            }
        }
    }
}
