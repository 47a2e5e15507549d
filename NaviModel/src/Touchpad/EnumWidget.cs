/*
 * Shows an enum project property and lets the user pick one of its choices, using one of three
 * interchangeable designs: a dropdown button, a stacked list of radio-style rows, or a list of
 * check buttons. `d` is the active design, chosen from this widget's own `designs` array by the
 * property grid and by serialization. Painting splits the area into an optional name label and the
 * design's content. Clicks go to the design, which writes the chosen index back to the model.
 * Designs that list choices register each row as a hit area with id 100 plus its index, and their
 * click handlers use that id to recover the index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    class EnumWidget : TouchWidget
    {
        public string id;
        private enumdesign d;
        /// <summary>
        /// Each widget owns its own design instances, because the designs hold per-widget state
        /// such as hit rectangles and click animations.
        /// </summary>
        private enumdesign[] designs = new enumdesign[] { new dropdown(), new radio(), new check() };
        /// <summary>
        /// Also controls how much height the label takes in `getheight`.
        /// </summary>
        protected bool drawname = true;

        public static string s_GetTypeName()
        {
            return "EnumWidget|RadioButtonWidget";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public EnumWidget()
        {
            // New widgets start with the dropdown design.
            d = designs[0];
        }

        private IProjectEnum getEnumModel()
        {
            IProjectEnum ie = PropertyManager.getProperty(id) as IProjectEnum;
            if (ie != null)
                return ie;
            return new NullEnum();
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            ERectangle labelRect, contentRect;
            // With `drawname` false the label area can collapse, and the content gets the space
            // instead.
            pa.label.getRectangles(r, out labelRect, out contentRect, pa, drawname);
            pa.label.paintLabel(gw, EModel.Name, labelRect, pa);
            d.paint(gw, contentRect, pa, getEnumModel(), this);
        }

        public override int getPaintHash(ERectangle r, PaintArgs pa)
        {
            // Mixing in the selected index makes a change of choice alter the hash.
            return base.getPaintHash(r, pa) * 397 ^ getEnumModel().getSelectedItem();
        }

        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            base.onLeftMouseDown(e);
            d.onClick(e, getEnumModel());
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref id, "id", "");
            // Stores which of the three designs is active, chosen from the `designs` array.
            ser.SerializeOptions<enumdesign>("Design", ref d, designs, null);
            ser.SerializeBool(ref drawname, "DrawName", true);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Enum ID", () => id, onSelectEnumProperty, "");
            dgc.addBool("Draw name", "drawname", "");
            dgc.addList("Design", "d", designs, "");
            // Appends the active design's own grid entries below the widget's.
            dgc.addClass(d);
        }

        private void onSelectEnumProperty()
        {
            ProjectPropertyInfo info = PropertyManager.getProjectPropertyFromUser(new string[] { "Enum" });
            if (info == null)
                return;
            id = info.id;
            EModel.Name = info.name;
        }

        public override double getheight(PaintArgs pa)
        {
            double h = d.getheight(pa, getEnumModel());
            // The design's content height is passed in, and the label height is added to it
            // according to `drawname`.
            return pa.label.getHeight(h, pa, drawname);
        }

        public override double getwidth(PaintArgs pa)
        {
            // Returns -1 rather than a fixed width.
            return -1;
        }

        public override string type()
        {
            return "Enum";
        }

        public override IProjectProperty getModel()
        {
            return getEnumModel();
        }

        private abstract class enumdesign : DynamicGridOption
        {
            public abstract void paint(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectEnum m, EnumWidget owner);
            public abstract void onClick(TouchMouseArgs e, IProjectEnum m);
            public abstract double getheight(PaintArgs pa, IProjectEnum m);
        }

        private class radio : enumdesign
        {
            /// <summary>
            /// The rows painted last; `onClick` relies on the ids registered with them rather than
            /// on these rectangles.
            /// </summary>
            private ERectangle[] rects;

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override void Serialize(ESerializer ser)
            {
            }

            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectEnum m, EnumWidget owner)
            {
                Color backColor = pa.skin.bg1;
                Color selectedColor = pa.skin.bg3;
                Color textColor = pa.skin.textColor;
                GraphicsWrapper.GraphicsBrush textBrush = gw.CreateBrush(textColor);
                List<string> choices = m.getChoices();
                int selected = m.getSelectedItem();
                pa.drawPanel(gw, R, backColor, pa.skin.buttonBorderColor);
                // With no choices, or a selected index outside the list, only the empty panel is
                // drawn and no rows are registered, so clicks do nothing until the model becomes
                // valid.
                if (choices == null)
                    return;
                if (selected < 0)
                    return;
                if (selected >= choices.Count)
                    return;
                R = R.inflate(-3);
                rects = R.SplitVertical(choices.Count, 0);
                ERectangle selRect = rects[selected];
                for (int i = 0; i < rects.Length; i++)
                {
                    if (i == selected)
                        gw.FillRectangleRounded(gw.CreateBrush(selectedColor), selRect, 4);
                    gw.DrawStringCenteredClipped(choices[i], pa.font, textBrush, rects[i], pa.caph);
                    // The hit id encodes the row: row 2 registers id 102.
                    pa.addRect(owner, rects[i], 100 + i);
                }
            }

            public override void onClick(TouchMouseArgs e, IProjectEnum m)
            {
                // Ids below 100 come from the widget's other hit areas and are ignored.
                if (100 <= e.id)
                {
                    int index = e.id - 100;
                    m.setSelectedItem(index);
                }
            }

            public override double getheight(PaintArgs pa, IProjectEnum m)
            {
                // Each choice gets four caph of height: three choices with caph 10 give 120.
                return 4.0 * m.getChoices().Count * pa.caph;
            }
        }

        private class dropdown : enumdesign
        {
            private clickanim ca = new clickanim();

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override void Serialize(ESerializer ser)
            {
            }

            public override double getheight(PaintArgs pa, IProjectEnum m)
            {
                return 4.0 * pa.caph;
            }

            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectEnum m, EnumWidget owner)
            {
                // Shown when the model is not valid or its selection is out of range.
                string text = "OFFLINE";
                if (m.isValid())
                {
                    List<string> choices = m.getChoices();
                    int selected = m.getSelectedItem();
                    if (0 <= selected && selected < choices.Count)
                        text = choices[selected];
                }
                Bitmap icon = ThemeManager.current.GetThemeBitmap("TouchpadSlideinDown", null, pa.skin.textColor, null);
                // Draws the current choice as a button with a down-arrow icon and this design's
                // click animation.
                ButtonWidget.drawButton(gw, R, pa, text, true, icon, ca);
            }

            public override void onClick(TouchMouseArgs e, IProjectEnum m)
            {
                ca.onClick();
                ContextMenuStrip menu = new ContextMenuStrip();
                List<string> choices = m.getChoices();
                int selected = m.getSelectedItem();
                // Each menu item gets its own `clickobject`, which holds the index value, so every
                // item sets its own choice; the current choice is shown checked.
                for (int i = 0; i < choices.Count; i++)
                {
                    ToolStripMenuItem item = menu.Items.Add(choices[i], null, new clickobject(i, m).onclick) as ToolStripMenuItem;
                    item.Checked = i == selected;
                }
                menu.Show(Cursor.Position);
            }

            /// <summary>
            /// Binds one fixed index to the model for one menu item's click handler.
            /// </summary>
            private class clickobject
            {
                private int i;
                private IProjectEnum m;

                public clickobject(int i, IProjectEnum m)
                {
                    this.i = i;
                    this.m = m;
                }

                public void onclick(object sender, EventArgs e)
                {
                    m.setSelectedItem(i);
                }
            }
        }

        private class check : enumdesign
        {
            private ERectangle[] rects;
            private clickanim ca = new clickanim();

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
            }

            public override double getheight(PaintArgs pa, IProjectEnum m)
            {
                int count = m.getChoices().Count;
                // Counts a font2 margin at the top and at the bottom, four font1 caph per row, and
                // one font2 gap between neighbouring rows. With 3 rows, font1 caph 10 and font2
                // caph 5: 5+5+120+10 = 140.
                return pa.font2.caph + pa.font2.caph + (count * 4 * pa.font1.caph + (count - 1) * pa.font2.caph);
            }

            public override void onClick(TouchMouseArgs e, IProjectEnum m)
            {
                if (100 <= e.id)
                {
                    // The animation starts only for clicks on a row, and it tints whichever row is
                    // selected on the next paints.
                    ca.onClick();
                    int index = e.id - 100;
                    m.setSelectedItem(index);
                }
            }

            public override void paint(GraphicsWrapper gw, ERectangle R, PaintArgs pa, IProjectEnum m, EnumWidget owner)
            {
                // The cast applies before doubling: caph 10.7 gives 10*2 = 20.
                int iconSize = (int)pa.caph * 2;
                Bitmap checkIcon = ThemeManager.current.GetThemeBitmap("check_glow", iconSize, pa.skin.green, null);
                List<string> choices = m.getChoices();
                int selected = m.getSelectedItem();
                // Rows are separated by a font2-caph gap, matching the gaps counted in
                // `getheight`.
                rects = R.SplitVertical(choices.Count, pa.font2.caph);
                Color selectedBorder = pa.skin.enumSelectedBorder;
                for (int i = 0; i < rects.Length; i++)
                {
                    Color backColor = i == selected ? pa.skin.boolOnBackColor : pa.skin.buttonColor;
                    Color borderColor = i == selected ? selectedBorder : pa.skin.buttonBorderColor;
                    if (i == selected)
                        backColor = ca.getClickedColor(pa.skin.buttonClicked, backColor);
                    pa.drawPanel(gw, rects[i], backColor, borderColor);
                    gw.DrawStringCenteredClipped(choices[i], pa.font1.font, pa.textbrush, rects[i], pa.font1.caph);
                    pa.addRect(owner, rects[i], 100 + i);
                    if (i == selected)
                    {
                        // The check mark sits in a square at the row's left end, as tall as the
                        // row, and is sized to the icon size.
                        ERectangle iconRect = rects[i].takeLeft(rects[i].Height);
                        iconRect = iconRect.inflateTo(iconSize);
                        gw.DrawBitmap(checkIcon, iconRect);
                    }
                }
            }

            public override void Serialize(ESerializer ser)
            {
            }
        }
    }
}
