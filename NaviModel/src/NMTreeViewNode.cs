/*
 * Draws a one-level browser over the data model's selectable tree in a docked form and lets clicks
 * move through it. onPaint rebuilds the hit list with the current node as a header row, followed
 * by one 30-pixel row per child. mousedown tests clicks against that list, so it acts on whatever
 * was last painted. A timer hashes the selection, the current node and its child count, and it
 * repaints only when that hash changes.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    //Klasse som skal ha graphics på skjerm og gjøre formen med rediger selektor
    //Speiler dokumentmodellen trestruktur
    internal class NMTreeViewNode : ENMSelectable, FreeDrawGraphicsForm.IOwner
    {
        FreeDrawGraphicsForm form = null;
        /// <summary>
        /// Starts the browser at the data model root and adds it to the views; cur must be set
        /// before the first paint.
        /// </summary>
        public static void s_onNewTree()
        {
            var t = new NMTreeViewNode();
            t.cur = GlobalSingleton.DataModel;
            GlobalSingleton.DataModel.GetViews().AddChild(t);
        }
        public override EDockForm getForm()
        {
            if (form == null)
            {
                // Created on first request and reused after that.
                form = new FreeDrawGraphicsForm(this, DockState.DockRight);
            }
            return form;
        }
        public void keydown(KeyEventArgs e)
        {
        }

        public void keydown(PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>
        /// Filled by onPaint in drawing order; index 0 is the header for cur.
        /// </summary>
        List<item> items = new List<item>();
        private class item
        {
            public ERectangle r;
            public ESelectable k;

            public item(ESelectable k, ERectangle r)
            {
                this.k = k;
                this.r = r;
            }
        }

        ESelectable cur = null;
        public void mousedown(MouseEventArgs e)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Rows are stacked one height apart and don't overlap, so at most one item matches
                // a click.
                if (items[i].r.Contains(e.X, e.Y))
                {
                    // A click on the header steps up to the parent; at the root it stays where it
                    // is.
                    if (i == 0)
                    {
                        if (cur.m_Parent != null)
                        {
                            cur = cur.m_Parent;
                        }
                    }
                    else
                    {
                        var s = items[i].k;
                        // A child with children becomes the new current node, and any clicked
                        // child is also selected.
                        if (s.m_Children.Count > 0)
                        {
                            cur = items[i].k;
                        }
                        GlobalSingleton.DataModel.Select(s);
                    }
                }
            }
            form.Invalidate();
        }

        public void mouseleave()
        {
        }

        public void mousemove(MouseEventArgs e)
        {
        }

        public void mouseup(MouseEventArgs e)
        {
        }

        public void mousewheel(MouseEventArgs e)
        {
        }

        public void onPaint(GraphicsWrapper gw)
        {
            items.Clear();
            var font = gw.CreateFont("Roboto", 12);
            var brush = gw.CreateBrush(Color.White);
            var r = new ERectangle(0, 0, gw.Width, 30);
            items.Add(new item(cur, r));
            gw.FillRectangle(gw.CreateBrush(Color.Blue), r);
            r.SplitInTwoHorizontal(30, -1, 0, out var left, out var middle);
            var text = cur.GetLabel();
            gw.DrawStringLeftClipped(text, font, brush, middle, 0);
            var b1 = ThemeManager.current.GetThemeBitmap("TouchpadLeftArrow", 30, Color.Green);
            gw.DrawBitmap(b1, left);
            var b2 = ThemeManager.current.GetThemeBitmap("TouchpadRightArrow", 30, Color.Green);
            // Each row moves down by its height: the header sits at y 0, the first child at 30 and
            // the third child at 90.
            r = r.offset(0, r.Height);
            foreach (ENMSelectable child in cur.m_Children)
            {
                items.Add(new item(child, r));
                if (child.IsSelected())
                {
                    gw.FillRectangle(gw.CreateBrush(Color.Gray), r);
                }
                gw.DrawStringLeftClipped(child.GetLabel(), font, brush, r, 0);
                // Only children that can be opened get the right-arrow bitmap, drawn in the second
                // part of a 30-wide split.
                if (child.m_Children.Count > 0)
                {
                    r.SplitInTwoHorizontal(-1, 30, 0, out left, out middle);
                    gw.DrawBitmap(b2, middle);
                }
                r = r.offset(0, r.Height);
            }
        }

        public override bool OnTimer(int ticks)
        {
            // The hash stays the same unless the selection, cur or cur's child count changes; null
            // objects hash to 0.
            Hash h = new Hash();
            h.add(gethash(GlobalSingleton.DataModel.GetSelectedItem()));
            h.add(gethash(cur));
            h.add(cur == null ? 0 : cur.m_Children.Count);
            if (DirtyCheck.begin(this).add(h.val).isDirty())
            {
                form?.Invalidate();
            }
            return false;
        }
        int gethash(ESelectable s)
        {
            if (s == null) return 0;
            return s.GetHashCode();
        }

    }
}
