/*
 * Lays out and paints a set of overlay widgets on a graphics surface, and lets the user add, copy,
 * paste, rename, show, hide and delete them. OverlayDashboard keeps the widgets as its children.
 * Each paint builds a fresh DrawInfo skin from the font, opacity and margin settings and calls
 * prepare on every widget. It then groups the widgets by horizontal and vertical alignment and
 * places each group along a row or column, carved from the whole surface rectangle.
 * BaseWidget.paint draws a translucent background box and records where it was drawn, so
 * getTouchedWidget can hit-test mouse points against the last paint. A timer hook hashes each
 * widget's GetValue text into a dirty check.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using static CaltaTec.Overlay;
using NaviModel.Photogrammetry.Interface;
using NaviModel.VideoDisplay;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public class OverlayDashboard : ENMSelectable
    {
        /// <summary>
        /// Font family and base point size; getSkin builds the second font at twice this size.
        /// </summary>
        private string fontname = "Roboto";
        private double fontsize = 12;
        public double opacity_pct = 32.0;
        /// <summary>
        /// Percent of the widget height used as the gap between widgets and between widgets and the
        /// surface edges.
        /// </summary>
        private double margin_pct = 10.0;
        public DrawInfo.WidgetHOptions startAlignH = DrawInfo.WidgetHOptions.Center;
        public DrawInfo.WidgetVOptions startAlignV = DrawInfo.WidgetVOptions.Top;
        /// <summary>
        /// Static, so a layout copied on one dashboard can be pasted on any other. It holds the
        /// widget objects themselves, and copies are made only at paste time.
        /// </summary>
        static List<BaseWidget> copiedWidgetListForCopying;

        /// <summary>
        /// Returns the skin from the most recent onPaint, or null before the first paint.
        /// </summary>
        public DrawInfo GetDrawInfo()
        {
            return di;
        }

        /// <summary>
        /// These strings serve as menu labels by index in GetContextMenuItems and as list entries
        /// matched by the switch in GetDynamicGrid. Renaming an entry here makes that switch stop
        /// adding the widget.
        /// </summary>
        private string[] widgetArr = { "Audio", "Compass", "Date", "Horizon", "Image", "Numeric", "Scale", "Slider", "Text", "Turns", "Water column", "PitchRoll" };
        /// <summary>
        /// Placeholder shown in the "Add Widget" list. It is reset after every pick so the same
        /// entry can be chosen again.
        /// </summary>
        private string addWidget = "Widgets";

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // The order of these two items must match the index counting in OnContextMenuCommand.
            items.Add("Copy layout...");
            if (copiedWidgetListForCopying != null)
            {
                items.Add("Paste layout...");
            }

            new ContextWrap(this, items).addMenu("Add Widget")
                .add(widgetArr[0], (Action)(() =>
                {
                    AddChild(new AudioWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[1], (Action)(() =>
                {
                    AddChild(new CompassOverlayWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[2], (Action)(() =>
                {
                    AddChild(new DateWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[3], (Action)(() =>
                {
                    AddChild(new HorizonWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[4], (Action)(() =>
                {
                    AddChild(new ImageWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[5], (Action)(() =>
                {
                    AddChild(new NumericWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[6], (Action)(() =>
                {
                    AddChild(new ScaleWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[7], (Action)(() =>
                {
                    AddChild(new SliderWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[8], (Action)(() =>
                {
                    AddChild(new TextWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[9], (Action)(() =>
                {
                    AddChild(new TurnsWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[10], (Action)(() =>
                {
                    AddChild(new DepthColumnWidget(startAlignH, startAlignV));
                }))
                .add(widgetArr[11], (Action)(() =>
                {
                    AddChild(new PitchRollWidget(startAlignH, startAlignV));
                }));

        }
        /// <summary>
        /// The base consumes its own items and returns the index relative to the items added here.
        /// 0 means copy, and 1 means paste, but only while a copied list exists, as in
        /// GetContextMenuItems. Example: the base returns 1 and a layout is copied. The first test
        /// compares 1 to 0 and decrements to 0, so the second test matches and pastes. The
        /// remainder, here -1, is returned to the caller.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                CopyWidgetLayout();
            }

            if (copiedWidgetListForCopying != null)
            {
                if (nIndex-- == 0)
                {
                    PasteWidgetLayout();
                }
            }

            return nIndex;
        }

        // Temporary hack to be able to touch widgets...
        private DrawInfo di;
        /// <summary>
        /// Each call replaces the stored skin read by GetDrawInfo. Widgets are prepared before any
        /// layout because the layout methods read each widget's w_px and h_px.
        /// </summary>
        public void onPaint(GraphicsWrapper g, Parameters vi)
        {
            di = getSkin(g);


            // One margin value is used for edge gaps and inter-widget gaps alike.
            double dx_px = di.margin_px;

            var widgetList = getSelectables<BaseWidget>(true);
            foreach (var w in widgetList)
                w.prepare(g, di);

            ERectangle totalRect = new ERectangle(0, 0, g.Width, g.Height);
            // Runs once each for Left, Center and Right. Top and Bottom rows are laid out in every
            // pass. The vertically centred row is laid out only in the Center pass. Left and Right
            // widgets with vertical Center are stacked as columns instead.
            foreach (DrawInfo.WidgetHOptions horizontalEnumVal in Enum.GetValues(typeof(DrawInfo.WidgetHOptions)))
            {
                WidgetHorizontalRowAlignment(widgetList.Where(k => k.alignV == DrawInfo.WidgetVOptions.Top && k.alignH == horizontalEnumVal).ToList(), dx_px, g, di, horizontalEnumVal.ToString(), totalRect);
                WidgetHorizontalRowAlignment(widgetList.Where(k => k.alignV == DrawInfo.WidgetVOptions.Bottom && k.alignH == horizontalEnumVal).ToList(), dx_px, g, di, horizontalEnumVal.ToString(), totalRect);
                if (horizontalEnumVal == DrawInfo.WidgetHOptions.Center)
                {
                    // Do center center here
                    WidgetHorizontalRowAlignment(widgetList.Where(k => k.alignV == DrawInfo.WidgetVOptions.Center && k.alignH == horizontalEnumVal).ToList(), dx_px, g, di, horizontalEnumVal.ToString(), totalRect);
                }
                if (horizontalEnumVal != DrawInfo.WidgetHOptions.Center)
                {
                    WidgetVerticalCenteredColoumAlignment(widgetList.Where(k => k.alignV == DrawInfo.WidgetVOptions.Center && k.alignH == horizontalEnumVal).ToList(), dx_px, g, di, totalRect);

                }
            }
        }

        /// <summary>
        /// Builds a height list with one slot per widget, each slot being the widget height plus
        /// the margin, padded with a -1 entry at each end. The two outer rectangles from the split
        /// are removed, leaving one rectangle per widget in the order of v.
        /// </summary>
        private void WidgetVerticalCenteredColoumAlignment(List<BaseWidget> v, double dx_px, GraphicsWrapper g, DrawInfo di, ERectangle r)
        {
            if (v.Count == 0)
                return;

            var widgetHeights = new List<double>();
            widgetHeights.Add(-1);
            foreach (var widgetWithSameVHAlignment in v)
            {
                widgetHeights.Add(widgetWithSameVHAlignment.h_px + dx_px);
            }
            widgetHeights.Add(-1);

            var widgetRectangles = r.SplitVertical(widgetHeights.ToArray()).ToList();
            widgetRectangles.RemoveAt(widgetRectangles.Count - 1);
            widgetRectangles.RemoveAt(0);

            double x = 0;
            double y = 0;
            int k = 0;
            foreach (var element in widgetRectangles)
            {
                // Only Left and Right widgets reach this method. Example for Right: a width of
                // 1920, w_px 200 and a margin of 5 give x = 1715, so the widget ends one margin
                // before the right edge.
                if (v[k].alignH == DrawInfo.WidgetHOptions.Left)
                {
                    x = dx_px;
                }
                else if (v[k].alignH == DrawInfo.WidgetHOptions.Right)
                {
                    x = g.Width - (v[k].w_px + dx_px);
                }
                y = element.Top;

                v[k].paint(g, x, y, di);
                k++;
            }

        }

        /// <summary>
        /// rowAlignment is the enum name. "Left" pads only after the slots, so widgets pack from
        /// the left edge. "Right" pads only before, and "Center" pads both sides. Each slot is the
        /// widget width plus one margin, and the padding rectangles are removed after the split.
        /// </summary>
        private void WidgetHorizontalRowAlignment(List<BaseWidget> v, double dx_px, GraphicsWrapper g, DrawInfo di, string rowAlignment, ERectangle r)
        {
            if (v.Count == 0)
                return;

            List<double> widgetWidths = new List<double>();
            if (rowAlignment == "Right" || rowAlignment == "Center")
                widgetWidths.Add(-1);
            foreach (var widgetWithSameVHAlignment in v)
            {
                widgetWidths.Add(widgetWithSameVHAlignment.w_px + dx_px);
            }
            if (rowAlignment == "Left" || rowAlignment == "Center")
                widgetWidths.Add(-1);

            var widgetRectangles = r.SplitHorizontal(widgetWidths.ToArray()).ToList();

            if (rowAlignment == "Left" || rowAlignment == "Center")
                widgetRectangles.RemoveAt(widgetRectangles.Count - 1);
            if (rowAlignment == "Right" || rowAlignment == "Center")
                widgetRectangles.RemoveAt(0);

            double x = 0;
            double y = 0;
            int k = 0;
            foreach (var element in widgetRectangles)
            {
                x = element.Left;
                // Left puts the spare margin before the widget, Center splits it evenly, and Right
                // leaves it after. With Right, the last widget therefore ends one margin from the
                // right edge.
                if (v[k].alignH == DrawInfo.WidgetHOptions.Left)
                {
                    x += dx_px;
                }
                else if (v[k].alignH == DrawInfo.WidgetHOptions.Center)
                {
                    x += dx_px / 2;
                }

                if (v[k].alignV == DrawInfo.WidgetVOptions.Top)
                {
                    y = dx_px;
                }
                else if (v[k].alignV == DrawInfo.WidgetVOptions.Center)
                {
                    // Example: a height of 1080 and h_px 40 give y = 520 for Center. Bottom with a
                    // margin of 5 gives y = 1035.
                    y = (g.Height - v[k].h_px) / 2;
                }
                else if (v[k].alignV == DrawInfo.WidgetVOptions.Bottom)
                {
                    y = g.Height - (v[k].h_px + dx_px);
                }

                v[k].paint(g, x, y, di);
                k++;
            }
        }


        /// <summary>
        /// A new skin is created on every paint, so setting changes take effect on the next paint.
        /// Line heights come from measuring a single "[" in each font.
        /// </summary>
        private DrawInfo getSkin(GraphicsWrapper g)
        {
            DrawInfo di = new DrawInfo();
            di.opacity_pct = opacity_pct;
            di.backgroundcolor = 0x132C36;
            di.f1 = g.CreateFont(fontname, fontsize);
            di.f2 = g.CreateFont(fontname, fontsize * 2);
            di.margin_pct = margin_pct;

            var s = g.MeasureString("[", di.f1);
            di.f1h = s.y;

            var s2 = g.MeasureString("[", di.f2);
            di.f2h = s2.y;

            return di;
        }

        public List<BaseWidget> GetWidgets()
        {
            return GetChildren<BaseWidget>();
        }

        /// <summary>
        /// Null is ignored. The widget goes through the same copy path as a list, so a copy is
        /// added rather than the given instance.
        /// </summary>
        public void AddWidget(BaseWidget widget)
        {
            if (widget == null)
            {
                return;
            }
            AddWidgets(new List<BaseWidget>() { widget });
        }

        /// <summary>
        /// Matching uses the exact runtime type. A widget whose type is not listed here, including
        /// a subclass of a listed type, adds nothing. Null or empty lists return at once.
        /// </summary>
        public void AddWidgets(List<BaseWidget> widgets)
        {
            if (widgets == null || widgets.Count <= 0)
            {
                return;
            }

            foreach (var widget in widgets)
            {
                var type = widget.GetType();

                if (type.Equals(typeof(HorizonWidget)))
                {
                    AddChild(new HorizonWidget(widget as HorizonWidget));
                }
                else if (type.Equals(typeof(NumericWidget)))
                {
                    AddChild(new NumericWidget(widget as NumericWidget));
                }
                else if (type.Equals(typeof(TextWidget)))
                {
                    AddChild(new TextWidget(widget as TextWidget));
                }
                else if (type.Equals(typeof(ImageWidget)))
                {
                    AddChild(new ImageWidget(widget as ImageWidget));
                }
                else if (type.Equals(typeof(ScaleWidget)))
                {
                    AddChild(new ScaleWidget(widget as ScaleWidget));
                }
                else if (type.Equals(typeof(AudioWidget)))
                {
                    AddChild(new AudioWidget(widget as AudioWidget));
                }
                else if (type.Equals(typeof(DateWidget)))
                {
                    AddChild(new DateWidget(widget as DateWidget));
                }
                else if (type.Equals(typeof(DepthColumnWidget)))
                {
                    AddChild(new DepthColumnWidget(widget as DepthColumnWidget));
                }
                else if (type.Equals(typeof(CompassOverlayWidget)))
                {
                    AddChild(new CompassOverlayWidget(widget as CompassOverlayWidget));
                }
                else if (type.Equals(typeof(TurnsWidget)))
                {
                    AddChild(new TurnsWidget(widget as TurnsWidget));
                }
                else if (type.Equals(typeof(SliderWidget)))
                {
                    AddChild(new SliderWidget(widget as SliderWidget));
                }
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("OverlayDashboard");
            dgc.addList("Font", "fontname", new[] { "AktivGrotesk", "Roboto", "Gadugi", "NotoSans" }, "");
            dgc.addSlider("Size", "fontsize", "", 1, 6, 20, "", false);
            dgc.addSlider("Opacity", "opacity_pct", "%", 1, 0, 100, "", false);
            dgc.addSlider("Margin", "margin_pct", "%", 1, 0, 100, "", false);
            dgc.addEnum("Start align Horizontal", "startAlignH", "");
            dgc.addEnum("Start align Vertical", "startAlignV", "");
            var widgetDEC = dgc.addList("Add Widget", "addWidget", widgetArr, "");
            // Reads addWidget, which the list entry above is bound to by field name. The
            // placeholder or any unknown string adds nothing.
            widgetDEC.onChanged += () =>
            {
                switch (addWidget)
                {
                    case "Audio":
                        AddChild(new AudioWidget(startAlignH, startAlignV));
                        break;
                    case "Date":
                        AddChild(new DateWidget(startAlignH, startAlignV));
                        break;
                    case "Image":
                        AddChild(new ImageWidget(startAlignH, startAlignV));
                        break;
                    case "Numeric":
                        AddChild(new NumericWidget(startAlignH, startAlignV));
                        break;
                    case "Scale":
                        AddChild(new ScaleWidget(startAlignH, startAlignV));
                        break;
                    case "Text":
                        AddChild(new TextWidget(startAlignH, startAlignV));
                        break;
                    case "Horizon":
                        AddChild(new HorizonWidget(startAlignH, startAlignV));
                        break;
                    case "Turns":
                        AddChild(new TurnsWidget(startAlignH, startAlignV));
                        break;
                    case "Water column":
                        AddChild(new DepthColumnWidget(startAlignH, startAlignV));
                        break;
                    case "Compass":
                        AddChild(new CompassOverlayWidget(startAlignH, startAlignV));
                        break;
                    case "Slider":
                        AddChild(new SliderWidget(startAlignH, startAlignV));
                        break;
                    case "PitchRoll":
                        AddChild(new PitchRollWidget(startAlignH, startAlignV));
                        break;
                }

                // The field is reset to the placeholder, and the camera's grid is rebuilt so the
                // new widget's section appears.
                addWidget = "Widgets";
                var cam = getParent<CameraInstance>();
                if (cam != null)
                    cam.RefreshDynamicGrid();
            };
            // Each widget contributes its own section below the dashboard settings.
            foreach (var widget in getChildren<BaseWidget>())
            {
                dgc.addClass(widget);
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // These defaults match the field initializers above.
            ser.SerializeString(ref fontname, "fontname", "Roboto");
            ser.SerializeDouble(ref fontsize, "fontsize", 12);
            ser.SerializeDouble(ref opacity_pct, "opacity_pct", 32);
            ser.SerializeDouble(ref margin_pct, "margin_pct", 10);
            ser.SerializeEnum<DrawInfo.WidgetHOptions>(ref startAlignH, "startAlignH", DrawInfo.WidgetHOptions.Center);
            ser.SerializeEnum<DrawInfo.WidgetVOptions>(ref startAlignV, "startAlignV", DrawInfo.WidgetVOptions.Top);
        }

        public override bool OnTimer(int ticks)
        {
            // The non-short-circuit | makes isdirty run on every tick, even when the base already
            // reports true.
            return base.OnTimer(ticks) | isdirty();
        }

        /// <summary>
        /// Folds the hash of each widget's value text, with null treated as empty, into one key.
        /// The key goes to DirtyCheck under this object and a fixed tag, and its isDirty result is
        /// returned.
        /// </summary>
        private bool isdirty()
        {
            Hash dirty_key = new Hash();
            foreach (var w in getSelectablesLazyBreadth<BaseWidget>())
            {
                string val = w.GetValue();
                if (val == null)
                    val = string.Empty;

                dirty_key.add(val.GetHashCode());
            }

            return DirtyCheck.begin(this, "52hg").add(dirty_key.val).isDirty();
        }

        /// <summary>
        /// Edits made to these widgets after copying and before pasting show up in the pasted
        /// copies, because only references are stored here.
        /// </summary>
        public void CopyWidgetLayout()
        {
            copiedWidgetListForCopying = GetWidgets();
        }
        /// <summary>
        /// Does nothing until a layout has been copied, since AddWidgets ignores a null list.
        /// </summary>
        public void PasteWidgetLayout()
        {
            AddWidgets(copiedWidgetListForCopying);
        }

        /// <summary>
        /// Uses the boxes recorded by the last paint. The first child whose box contains the point
        /// wins, and null means no hit.
        /// </summary>
        public BaseWidget getTouchedWidget(int mousex, int mousey)
        {
            var widgetList = m_Children.OfType<BaseWidget>();
            foreach (var w in widgetList)
            {
                if (w.touched(mousex, mousey))
                    return w;
            }

            return null;

        }
    }
    /// <summary>
    /// Per-paint settings that the dashboard hands to every widget's prepare and paint calls.
    /// </summary>
    public class DrawInfo
    {
        public enum WidgetHOptions
        {
            Left,
            Center,
            Right
        }
        public enum WidgetVOptions
        {
            Top,
            Center,
            Bottom
        }
        public GraphicsWrapper.GraphicsFont f1;
        public GraphicsWrapper.GraphicsFont f2;
        public int backgroundcolor;
        public double opacity_pct;
        public double margin_pct;
        public double f1h;
        public double f2h;

        /// <summary>
        /// A widget is tall enough for one line of the base font plus one line of the double-size
        /// font.
        /// </summary>
        public double widgeth_px { get { return f1h + f2h; } }
        /// <summary>
        /// Example: f1h 15 and f2h 30 give a height of 45. At 10 percent that is 4.5, which
        /// Math.Round's default to-even rounding turns into 4.
        /// </summary>
        public double margin_px { get { return Math.Round(widgeth_px * margin_pct * 0.01); } }
    }
    /// <summary>
    /// Base for every overlay widget. It holds the alignment, the size used by the dashboard layout
    /// and the box drawn at the last paint. Subclasses extend prepare, paint and GetValue.
    /// </summary>
    public class BaseWidget : ENMSelectable, IWidget
    {
        public DrawInfo.WidgetHOptions alignH = DrawInfo.WidgetHOptions.Center;
        /// <summary>
        /// With no value given, this stays at the enum's first member, Top.
        /// </summary>
        public DrawInfo.WidgetVOptions alignV;
        public bool shouldBeRecorded = true;

        /// <summary>
        /// Width is read by the dashboard layout before painting. x_px, y_px and h_px are
        /// overwritten on each paint.
        /// </summary>
        public double w_px;
        public double x_px, y_px, h_px;

        private IGlobalSingletonWrapper globalSingletonWrapper;


        /// <summary>
        /// A null alignment keeps the field default. The wrapper is used only by Hide and Show.
        /// </summary>
        public BaseWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV, IGlobalSingletonWrapper globalSingletonWrapper)
        {
            if (alignH != null)
            {
                this.alignH = (DrawInfo.WidgetHOptions)alignH;
            }
            if (alignV != null)
            {
                this.alignV = (DrawInfo.WidgetVOptions)alignV;
            }

            this.globalSingletonWrapper = globalSingletonWrapper;
        }

        /// <summary>
        /// Copies settings and the last geometry. Assigning WidgetName goes through the numbering
        /// setter, so the copy gets a numbered name rather than the same one.
        /// </summary>
        public BaseWidget(BaseWidget bw, IGlobalSingletonWrapper globalSingletonWrapper)
        {
            this.alignH = bw.alignH;
            this.alignV = bw.alignV;
            this.w_px = bw.w_px;
            this.x_px = bw.x_px;
            this.y_px = bw.y_px;
            this.h_px = bw.h_px;
            this.shouldBeRecorded = bw.shouldBeRecorded;
            this.WidgetName = bw.WidgetName;
            this.globalSingletonWrapper = globalSingletonWrapper;
        }

        /// <summary>
        /// Reads the model name directly, but every assignment passes through
        /// AddIndexToNameofWidget.
        /// </summary>
        public string WidgetName {
            get
            {
                return EModel.Name;
            }
            set
            {
                AddIndexToNameofWidget(value);
            }
        }
        public virtual void prepare(GraphicsWrapper g, DrawInfo di)
        {

        }
        /// <summary>
        /// Example: 32 percent gives an alpha of 81 (255 × 0.32 = 81.6, truncated). Selection
        /// doubles it to 162, capped at 255. The drawn box is stored for touched.
        /// </summary>
        public virtual void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            int opacityWithColor = (int)(255.0 * di.opacity_pct * 0.01);
            if (IsSelected())
            {
                opacityWithColor = Math.Min(255, (opacityWithColor * 200) / 100);
            }

            // & binds tighter than |, so the colour keeps its low 24 bits and the computed alpha
            // fills the top byte. Red's own alpha is discarded here as well.
            int backColor = getBackColor(di) & 0xffffff | (opacityWithColor << 24);

            x_px = x;
            y_px = y;
            h_px = di.widgeth_px;

            g.FillRectangle(g.CreateBrush(Color.FromArgb(backColor)), x_px, y_px, w_px, h_px);
        }

        /// <summary>
        /// Subclasses that report invalid through isvalid are drawn with a red background instead
        /// of the skin colour.
        /// </summary>
        private int getBackColor(DrawInfo di)
        {
            if (isvalid())
            {
                return di.backgroundcolor;
            }
            return CoreColors.Red.ToArgb();
        }

        protected virtual bool isvalid()
        {
            return true;
        }

        /// <summary>
        /// The parent camera is fetched before Delete, so the grid can still be refreshed once the
        /// widget is gone.
        /// </summary>
        private void OnDeleteClick()
        {
            CameraInstance camInst = getParent<CameraInstance>();
            Delete();
            if (camInst != null)
                camInst.RefreshDynamicGrid();
        }

        /// <summary>
        /// Only valid after a paint, because x_px, y_px and h_px are set there.
        /// </summary>
        public bool touched(int mousex, int mousey)
        {
            var r = new ERectangle(x_px, y_px, w_px, h_px);
            if (r.Contains(mousex, mousey))
                return true;

            return false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory(Label + " Widget");
            dgc.addBool("Visible", "m_bVisible", "Toggle shown/hidden state of this object.");
            dynamicEntry nameWidget = (dynamicEntry)dgc.addString("Name", "WidgetName", "Name of this object");
            nameWidget.onChanged += OnNameChangedFromGUI;
            dgc.addEnum("Start align Horizontal", "alignH", "");
            dgc.addEnum("Start align Vertical", "alignV", "");
            dgc.addBool("Record", "shouldBeRecorded", "Set widget to be recorded");
            dgc.addTextButton("Delete", () => "Delete Widget", OnDeleteClick, "Delete Widget");


        }

        /// <summary>
        /// Only alignment is stored here. Position and height are recomputed on every paint.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEnum<DrawInfo.WidgetHOptions>(ref alignH, "alignH", DrawInfo.WidgetHOptions.Center);
            ser.SerializeEnum<DrawInfo.WidgetVOptions>(ref alignV, "alignV", DrawInfo.WidgetVOptions.Top);
        }

        /// <summary>
        /// The returned text feeds the dashboard's dirty check, so a subclass whose value changes
        /// should report it here.
        /// </summary>
        public virtual string GetValue()
        {
            return "";
        }

        public virtual void SetValue(string value)
        {

        }

        public virtual bool IsSubtitlePlaybackWidget()
        {
            return false;
        }

        public virtual bool ForOutsideSourcesMediePlayer()
        {
            return false;
        }

        /// <summary>
        /// A blank or all-space name is stored unchanged. Otherwise the method collects widgets
        /// from every dashboard, sorts them, and bumps the index each time it meets the bare name
        /// or the name with the current index. Example: with "Depth" and "Depth 2" present, the
        /// index goes 1 to 2 to 3, giving "Depth 3". Because the scan is a single pass, the result
        /// depends on order, which is why the list is sorted first.
        /// </summary>
        private void AddIndexToNameofWidget(string name)
        {
            int index = 1;
            if (name == null || name == string.Empty || name.All(x => x == ' '))
            {
                index = 0;
            }
            else
            {
                List<BaseWidget> widgets = new List<BaseWidget>();

                foreach (ENMSelectable child in GlobalSingleton.DataModel.getChildsOfType(typeof(OverlayDashboard)))
                {
                    List<BaseWidget> widgetsOnDashboard = ((OverlayDashboard)child).getChildren<BaseWidget>();
                    if (widgetsOnDashboard != null)
                    {
                        widgets.AddRange(widgetsOnDashboard);
                    }
                }

                widgets.Sort();

                foreach (BaseWidget widget in widgets)
                {
                    if (widget.WidgetName.Equals(name) || widget.WidgetName.Equals(name + " " + index.ToString()))
                    {
                        index++;
                    }
                }
            }
            // An index of 1 means no clash was found, so no suffix is added.
            EModel.Name = name + (index > 1 ? " " + index.ToString() : "");
            CameraInstance camInst = getParent<CameraInstance>();
            if (camInst != null)
                camInst.RefreshDynamicGrid();
        }

        /// <summary>
        /// Without a wrapper this does nothing. When called off the UI thread, it re-invokes itself
        /// through the wrapper so the visibility flag is set on that thread. Show works the same
        /// way.
        /// </summary>
        public void Hide()
        {
            if (globalSingletonWrapper == null)
            {
                return;
            }
            if (globalSingletonWrapper.MF_InvokeRequired)
            {
                globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(Hide));
            }
            else
            {
                m_bVisible = false;
            }
        }

        public void Show()
        {
            if (globalSingletonWrapper == null)
            {
                return;
            }
            if (globalSingletonWrapper.MF_InvokeRequired)
            {
                globalSingletonWrapper.Invoke(new GlobalSingleton.voidDel(Show));
            }
            else
            {
                m_bVisible = true;
            }
        }
    }
}
