/*
 * Provides a hidden WPF window that tracks a Windows Forms control and lays an offscreen bitmap
 * over it. InitOverlayForm binds the control once. After that, each UpdateOverlay call asks for a
 * repaint and, if the control is still live, reads its docking form and sets visibility from the
 * control and any auto-hide state. It then moves and resizes the window to the control's screen
 * bounds. Subclasses draw into the shared bitmap during OnRender and pass it to
 * BitmapToImageSource, and Kill hides the window and drops the bitmap and control reference.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using SelroNor;
using Alvetro.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel;

/// <summary>
/// Interaction logic for OverlayWPF.xaml
/// </summary>
public partial class OverlayWPF : Window
{
    internal Control _controller;
    internal EDockForm parentManagerForm;
    internal bool _isInitiated = false;
    public bool isInitiated { get => _isInitiated; }
    internal bool isParentManagerWindowAutoHiden;
    internal bool isWindowFloating;
    protected Bitmap bm = null;

    public OverlayWPF(Point pos, Size size)
    {
        InitializeComponent();
        this.Height = size.Height;
        this.Width = size.Width;
        this.Left = pos.X;
        this.Top = pos.Y;
        this.Visibility = Visibility.Hidden;
        // Starts hidden and not hit-testable; UpdateOverlay decides when it appears.
        this.IsHitTestVisible = false;
    }
    ~OverlayWPF()
    {
        Kill();
    }
    public virtual void InitOverlayForm(Control controller)
    {
        // Only the first controller is kept; later calls do nothing until Kill clears the
        // reference.
        if(_controller != null) return;

        _controller = controller;
        _isInitiated = true;
    }
    public virtual void UpdateOverlay()
    {        
        // The repaint is requested before the guards, so rendering still happens when the control
        // is gone or not yet bound.
        InvalidateVisual();

        if (_controller == null) return;
        if (_controller.IsDisposed) return;
        if (!isInitiated) return;

        parentManagerForm = GetManagerForm();
        isParentManagerWindowAutoHiden = IsAutoHiden(parentManagerForm);
        isWindowFloating = IsWindowFloating();
        ChangeVisibility();
        ResizeForm();
    }
    internal void ChangeVisibility()
    {
        // Outside auto-hide, the window simply mirrors the control's Visible flag. When the pane
        // is auto-hidden and docked, the overlay shows only while that form is the panel's active
        // auto-hide content, matched by ToString text. A floating auto-hidden form leaves
        // visibility unchanged.
        if (IsVisible != _controller.Visible && !isParentManagerWindowAutoHiden)
        {
            if (_controller.Visible) this.Visibility = Visibility.Visible;
            else this.Visibility = Visibility.Hidden;
        }
        else if (isParentManagerWindowAutoHiden && !isWindowFloating)
        {
            if (ReturnActiveHidenForm() == parentManagerForm.ToString()) this.Visibility = Visibility.Visible;
            else this.Visibility = Visibility.Hidden;
        }
    }
    internal virtual void ResizeForm()
    {
        Size size = new(_controller.Size.Width, _controller.Size.Height);
        // Accessibility bounds are in screen coordinates, so the overlay lands over the control
        // however deeply it is nested.
        Point pos = new(_controller.AccessibilityObject.Bounds.Location.X, _controller.AccessibilityObject.Bounds.Location.Y);

        // Returning early when nothing moved avoids reallocating the bitmap on every update.
        if (pos == new Point(Left, Top) && size == new Size(this.Width, this.Height)) return;

        Left = pos.X;
        Top = pos.Y;
        this.Height = size.Height;
        this.Width = size.Width;

        UpdateOverlayBitmap();
    }
    internal bool IsAutoHiden(EDockForm form)
    {
        DockState dock = form.DockState;
        if (dock == DockState.DockBottomAutoHide || dock == DockState.DockTopAutoHide || dock == DockState.DockLeftAutoHide || dock == DockState.DockRightAutoHide) return true;

        return false;
    }
    internal virtual bool IsWindowFloating() => parentManagerForm.DockState == DockState.Float;
    string ReturnActiveHidenForm()
    {
        // Returns empty text when no auto-hide pane is open.
        if (parentManagerForm.DockPanel.ActiveAutoHideContent == null) return "";

        return parentManagerForm.DockPanel.ActiveAutoHideContent.ToString();
    }
    internal virtual EDockForm GetManagerForm() => _controller.FindForm() as EDockForm;
    internal void UpdateOverlayBitmap()
    {
        // A zero or negative size keeps the old bitmap, since a Bitmap cannot be created with
        // those dimensions.
        if (this.Width <= 0 || this.Height <= 0) return;

        bm?.Dispose();
        bm = new Bitmap((int)this.Width, (int)this.Height, PixelFormat.Format32bppArgb);
    }
    internal bool newBitmap()
    {
        if (bm == null) return true;
        if (bm.Width != this.Width || bm.Height != this.Height) return true;
        return false;
    }
    internal ImageSource BitmapToImageSource(Bitmap bm)
    {
        if (bm == null || this.Width == 0 || this.Height == 0) return null;
        // The locked data is read as 32-bit ARGB, whose byte order in memory matches WPF Bgra32,
        // so the pixels pass across unchanged. The buffer size is width × height × 4 bytes; for
        // example, 200 × 40 gives 32000.
        System.Drawing.Imaging.BitmapData bitmapData = bm.LockBits(new System.Drawing.Rectangle(0, 0, (int)this.Width, (int)this.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

        try
        {
            int size = bm.Width * bm.Height * 4;
            return BitmapSource.Create(bm.Width, bm.Height, bm.HorizontalResolution, bm.VerticalResolution, System.Windows.Media.PixelFormats.Bgra32, null, bitmapData.Scan0, size, bitmapData.Stride);
        }
        finally
        {
            // Unlocking in finally also runs when Create throws.
            bm.UnlockBits(bitmapData);
        }
    }
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
    }
    internal void SetOverlappedAreaToNoDrawArea(System.Drawing.Graphics g, Rectangle graphicRec)
    {
        IDockContent pinedManagerForm = GetPinedManagerForm();
        if (pinedManagerForm == null) return;

        if (ShouldPinedFormBeCheckedForOverlapping())
        {
            if (pinedManagerForm.ToString() == parentManagerForm.ToString()) return;

            var form = pinedManagerForm as System.Windows.Forms.Form;
            Rectangle pinedMangerFormRect = new(form.AccessibilityObject.Bounds.Location, form.AccessibilityObject.Bounds.Size);
            if (pinedMangerFormRect.IntersectsWith(graphicRec))
            {
                pinedMangerFormRect.Intersect(graphicRec);
                Rectangle overlapRect = new((int)(pinedMangerFormRect.Location.X - form.Bounds.X - Left), (int)(pinedMangerFormRect.Location.Y - form.Bounds.Y - Top), pinedMangerFormRect.Size.Width + form.Bounds.X, pinedMangerFormRect.Size.Height + form.Bounds.Y);
                // Excluding the overlap from the clip keeps the subclass drawing out of the area
                // covered by the open auto-hide pane.
                g.ExcludeClip(overlapRect);
            }
        }
    }
    internal virtual IDockContent GetPinedManagerForm()
    {
        var form = GetManagerForm() as DockContent;
        return form.DockPanel.ActiveAutoHideContent;
    }
    internal virtual bool ShouldPinedFormBeCheckedForOverlapping()
    {
        var form = GetManagerForm() as DockContent;
        if (form.DockState == DockState.Float) return false;
        return true;
    }
    /// <summary>
    /// Any exception during teardown is swallowed; both finalizers call this method.
    /// </summary>
    public virtual void Kill()
    {
        try
        {
            this.Visibility = Visibility.Collapsed;
            if (bm != null)
            {
                bm.Dispose();
                bm = null;
            }

            _controller = null;            
        }
        catch { }
    }
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Runs once the native handle exists, which the interop helper needs.
        WindowsServices.SetWindowExTransparent(new WindowInteropHelper(this).Handle);
    }
}
