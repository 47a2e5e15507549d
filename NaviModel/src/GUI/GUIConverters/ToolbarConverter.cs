/*
 * Builds WinForms toolbars from EMenuContainer trees and keeps them in step with the model.
 * GetToolbar creates a ClickOnceHackToolStrip and fills it through GetToolStripItem, which maps
 * buttons, separators, sliders and nested containers to ToolStripButton, a separator,
 * ToolStripSlider and ToolStripDropDownButton. The toolbar refills whenever the container raises
 * UpdateItemsEvent. Model events (onUpdateStatus, OnVisibilityChanged) push state into the
 * controls, and control events (Click, ValueChanged) call back into the model. After a toolbar is
 * dragged, the visible toolbars in every panel of the host ToolStripContainer are packed against
 * each other.
 */
using SelroNor;
using NaviModel.GUI.Menu;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.GUI.GUIConverters
{
    public class ToolbarConverter
    {
        public static ToolStrip GetToolbar(EMenuContainer toolStrip)
        {
            ToolStrip toolstrip = new ClickOnceHackToolStrip()
            {
                Name = toolStrip.Name
            };

            Populate(toolstrip, toolStrip.GetItems());
            // Visibility is copied now and again on each OnVisibilityChanged.
            toolstrip.Visible = toolStrip.Visible;
            toolStrip.OnVisibilityChanged += () => toolstrip.Visible = toolStrip.Visible;
            // The built toolbar keeps a reference to its source container in Tag.
            toolstrip.Tag = toolStrip;
            toolstrip.EndDrag += (sender, args) =>
            {
                // The expected parent chain is toolbar, then ToolStripPanel, then
                // ToolStripContainer. If either step is missing, the cast gives null and
                // ReorderToolbars returns at once.
                ReorderToolbars((toolstrip.Parent as ToolStripPanel)?.Parent as ToolStripContainer);
            };
            // Matches the 32-pixel height used for text-only button placeholders and sliders.
            toolstrip.ImageScalingSize = new Size(32, 32);
            toolstrip.AutoSize = true;
            toolStrip.UpdateItemsEvent += () =>
            {
                Populate(toolstrip, toolStrip.GetItems());
            };

            toolstrip.ContextMenuStrip = new ContextMenuStrip();

            return toolstrip;
        }

        private static void ReorderToolbars(ToolStripContainer container)
        {
            if (container == null)
                return;

            ReorderTopBottomToolPanel(container.TopToolStripPanel);
            ReorderTopBottomToolPanel(container.BottomToolStripPanel);
            ReorderLeftRightToolPanel(container.LeftToolStripPanel);
            ReorderLeftRightToolPanel(container.RightToolStripPanel);
        }

        private static void ReorderTopBottomToolPanel(ToolStripPanel panel)
        {
            // Toolbars with the same Top form one row and are laid out left to right from the row
            // margin, so gaps left by a drag close up. For example, with a margin of 3 and visible
            // widths of 100 and 80, the Left values become 3 and 103. A hidden toolbar keeps its
            // position and takes no space.
            foreach (IGrouping<int, ToolStrip> g in panel.Controls.OfType<ToolStrip>().GroupBy(x => x.Top))
            {
                int left = panel.RowMargin.Left;
                foreach (ToolStrip t in g.OrderBy(x => x.Left))
                {
                    if (t.Visible && t.Left != left)
                        t.Left = left;
                    if (t.Visible)
                        left += t.Width;
                }
            }
        }

        private static void ReorderLeftRightToolPanel(ToolStripPanel panel)
        {
            // Same packing for side panels: toolbars with the same Left form one column and are
            // stacked by Top from RowMargin.Top.
            foreach (IGrouping<int, ToolStrip> g in panel.Controls.OfType<ToolStrip>().GroupBy(x => x.Left))
            {
                int top = panel.RowMargin.Top;
                foreach (ToolStrip t in g.OrderBy(x => x.Top))
                {
                    if (t.Visible && t.Top != top)
                        t.Top = top;
                    if (t.Visible)
                        top += t.Height;
                }
            }
        }

        private static void Populate(ToolStrip toolstrip, IEnumerable<EMenuItem> items)
        {
            // Rebuilt from scratch on every call. Null entries and unmapped types give null from
            // GetToolStripItem and are skipped.
            toolstrip.Items.Clear();

            foreach (EMenuItem item in items)
            {
                ToolStripItem toolstripItem = GetToolStripItem(item);
                if (toolstripItem != null)
                    toolstrip.Items.Add(toolstripItem);
            }
        }

        /// <summary>
        /// Hosts a TrackBar on a toolstrip and passes each change of its value to setSpeed, when
        /// one was given.
        /// </summary>
        public class ToolStripSlider : ToolStripControlHost
        {
            public ToolStripSlider(Action<int> setSpeed, int minimum, int maximum, int tickFrequency, TickStyle style) : base(new TrackBar())
            {
                TrackBar trackBar;
                // Control is the TrackBar handed to the base constructor, so this test holds for
                // every instance built here.
                if ((trackBar = Control as TrackBar) != null)
                {
                    CreateTrackBar(ref trackBar, minimum, maximum, tickFrequency, style, setSpeed);
                }
            }

            private void CreateTrackBar(ref TrackBar trackbar, int minimum, int maximum, int tickFrequency, TickStyle style, Action<int> setSpeed)
            {
                trackbar.TickStyle = style;
                trackbar.TickFrequency = tickFrequency;
                trackbar.Minimum = minimum;
                trackbar.Maximum = maximum;
                // AutoSize is turned off so the fixed 32-pixel height is kept.
                trackbar.AutoSize = false;
                trackbar.Size = new Size(trackbar.Width, 32);
                trackbar.ValueChanged +=
                    (sender, e) =>
                    {
                        if (setSpeed != null && sender is TrackBar)
                            setSpeed((sender as TrackBar).Value);
                    };
            }
        }

        private static ToolStripItem GetDropdownMenu(EMenuContainer container)
        {
            ToolStripDropDownButton output = new ToolStripDropDownButton(container.Text, container.Image);

            // Only the image is shown, and a container without an image gets DisplayStyle None.
            if (container.Image != null) output.DisplayStyle = ToolStripItemDisplayStyle.Image;
            else output.DisplayStyle = ToolStripItemDisplayStyle.None;

            // On each status update, a set DynamicImage that differs from the current image
            // replaces it. Visibility and enabled state are re-read from their functions when
            // those are present.
            container.onUpdateStatus += () =>
            {
                if (container.DynamicImage != null && output.Image != container.DynamicImage)
                {
                    // Layout on the owning toolstrip is suspended around the image swap and
                    // resumed afterwards. The parent may be null, for example before the button is
                    // placed.
                    ToolStrip parent = output.GetCurrentParent();
                    parent?.SuspendLayout();
                    output.Image = container?.DynamicImage;
                    parent?.ResumeLayout();
                }
                if (container.VisibilityFunc != null)
                {
                    output.Visible = container.VisibilityFunc(null);
                }
                if (container.EnableFunc != null)
                {
                    output.Enabled = container.EnableFunc(null);
                }
            };

            Populate(output, container.GetItems());

            container.UpdateItemsEvent += () =>
            {
                Populate(output, container.GetItems());
            };

            return output;
        }

        private static void Populate(ToolStripDropDownButton output, IEnumerable<EMenuItem> items)
        {
            output.DropDownItems.Clear();

            List<ToolStripItem> list = new List<ToolStripItem>();
            // Running maximum of image width and height across all children.
            Size size = new Size(0, 0);
            output.ImageScaling = ToolStripItemImageScaling.None;
            foreach (EMenuItem item in items.Where(x => x != null))
            {
                ToolStripItem child = GetToolStripItem(item);
                child.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                child.ImageScaling = ToolStripItemImageScaling.None;
                // Each child is sized to its preferred size under a 1000-pixel width constraint.
                child.Size = child.GetPreferredSize(new Size(1000, 0));
                output.DropDownItems.Add(child);
                list.Add(child);
                if (child.Image != null)
                {
                    //pad all of the button images so they look the same on the dropdown because buttons when not created as a dropdown button cannot have padding
                    size.Width = Math.Max(size.Width, child.Image.Width);
                    size.Height = Math.Max(size.Height, child.Image.Height);
                }
            }
            // For example, children with 16x16 and 24x20 images plus one without an image: the
            // child without an image gets a blank 24x20 bitmap. If no child has an image, no
            // blanks are added.
            bool isAtleastOneImageIsPresentAtDropDown = list.Any(x => x.Image != null);
            foreach (ToolStripItem t in list)
            {
                // We do this at the end as we need to know the maximum size in advance
                if (isAtleastOneImageIsPresentAtDropDown && t.Image == null)
                {
                    t.Image = new Bitmap(size.Width, size.Height);
                }
            }

            //Now add the buttons to the dropdown
            output.DropDownItems.AddRange(list.ToArray());
        }

        /// <summary>
        /// Type checks run in order and a later match overrides an earlier one. A null item or an
        /// unknown type gives null.
        /// </summary>
        private static ToolStripItem GetToolStripItem(EMenuItem item)
        {
            ToolStripItem output = null;
            if (item is EMenuButton) output = GetButton(item as EMenuButton);
            if (item is EMenuSeparator) output = Converter.GetSeparator();
            if (item is EMenuSlider) output = GetSlider(item as EMenuSlider);
            if (item is EMenuContainer) output = GetDropdownMenu(item as EMenuContainer);
            return output;
        }

        private static ToolStripItem GetButton(EMenuButton button)
        {
            var btn = new ToolStripButton(button.Text)
            {
                DisplayStyle = GetDisplayStyle(button.IconDisplayStyle),
                ImageScaling = ToolStripItemImageScaling.None,
                Tag = button.Tag,
                Enabled = button.Enabled,
                Checked = button.Checked,
                Visible = button.Visible,
                Name = button.Name,
                AutoSize = true,
                Image = button.Image
            };
            // The tooltip is rebuilt on every hover, for example "Save (Ctrl+S)", or just the text
            // when no shortcut is set.
            btn.MouseEnter += (object sender, System.EventArgs e)=>
            {
                string text = btn.Text;
                string keys = Converter.getShortcutString(btn.Text);
                if (!string.IsNullOrEmpty(keys))
                    text = text + " (" + keys + ")";

                btn.ToolTipText = text;
            };

            // Text-only buttons get a blank 1x32 image and show image and text, so they take the
            // same height as 32-pixel icon buttons.
            if (button.IconDisplayStyle == EMenuButton.DisplayStyle.Text)
            {
                btn.Image = new Bitmap(1, 32);
                btn.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            }

            button.onUpdateStatus += () =>
            {
                btn.Enabled = button.Enabled;
                btn.Checked = button.Checked;
                btn.Visible = button.Visible;
                // The image is only swapped while the button is visible.
                if (button.Visible)
                {
                    if (button.DynamicImage != null && btn.Image != button.DynamicImage)
                    {
                        ToolStrip parent = btn.GetCurrentParent();
                        parent?.SuspendLayout();
                        btn.Image = button?.DynamicImage;
                        parent?.ResumeLayout();
                    }
                }
            };
            // In order: log the click, run the model action with its Parameters, update all views,
            // then refresh the currently selected item in the data model.
            btn.Click += (object sender, System.EventArgs args) =>
            {
                GlobalSingleton.MF.LogToolStripItemClick(sender as ToolStripItem);
                button.OnClickEvent(button.Parameters);
                GlobalSingleton.updateAllViews();
                GlobalSingleton.DataModel.Refresh(GlobalSingleton.DataModel.GetSelectedItem());
            };

            return btn;
        }

        /// <summary>
        /// One-to-one mapping, and any value outside the four named ones falls back to Text.
        /// </summary>
        private static ToolStripItemDisplayStyle GetDisplayStyle(EMenuButton.DisplayStyle displayStyle)
        {
            switch (displayStyle)
            {
                case EMenuButton.DisplayStyle.Image:
                    return ToolStripItemDisplayStyle.Image;

                case EMenuButton.DisplayStyle.ImageAndText:
                    return ToolStripItemDisplayStyle.ImageAndText;

                case EMenuButton.DisplayStyle.None:
                    return ToolStripItemDisplayStyle.None;

                case EMenuButton.DisplayStyle.Text:
                    return ToolStripItemDisplayStyle.Text;
            }

            return ToolStripItemDisplayStyle.Text;
        }

        /// <summary>
        /// Tick style maps one-to-one and defaults to Both. Range, tick frequency and the SetSpeed
        /// callback go straight to the hosted TrackBar.
        /// </summary>
        private static ToolStripItem GetSlider(EMenuSlider slider)
        {
            System.Windows.Forms.TickStyle style = System.Windows.Forms.TickStyle.Both;
            switch (slider.Style)
            {
                case EMenuSlider.TickStyle.Both:
                    style = System.Windows.Forms.TickStyle.Both;
                    break;

                case EMenuSlider.TickStyle.BottomRight:
                    style = System.Windows.Forms.TickStyle.BottomRight;
                    break;

                case EMenuSlider.TickStyle.None:
                    style = System.Windows.Forms.TickStyle.None;
                    break;

                case EMenuSlider.TickStyle.TopLeft:
                    style = System.Windows.Forms.TickStyle.TopLeft;
                    break;
            }
            return new ToolStripSlider(slider.SetSpeed, slider.Minimum, slider.Maximum, slider.TickFrequency, style);
        }
    }
}
