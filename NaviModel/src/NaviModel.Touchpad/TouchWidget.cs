using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Linq;

namespace NaviModel.Touchpad
{
    /// <summary>
    /// Base of the touch panel widgets (a tree node). A widget tells its size in px for a paint pass (-1: takes
    /// what its container gives), paints itself into its rectangle, records its touch zones in pa.touch, and
    /// gets the presses on them. getPaintHash changes whenever the painted image would (Painter caches by it).
    /// </summary>
    class TouchWidget : ENMSelectable
    {
        public virtual double getwidth(PaintArgs pa) => -1;
        public virtual double getheight(PaintArgs pa) => -1;

        public virtual void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa) { }

        public virtual void onLeftMouseDown(TouchMouseArgs e) { }

        /// <summary>The press that began on the widget has ended (a held button lets go).</summary>
        public virtual void onMouseUp() { }

        /// <summary>The widget's kind, the name its layouts and the add menu give it.</summary>
        public virtual string type() => GetType().Name;

        /// <summary>True when no confirmation is needed or the user answers yes to message().</summary>
        protected bool getConfirmFromUser(bool needsConfirmation, System.Func<string> message)
        {
            if (!needsConfirmation)
                return true;
            return EMessageBox.Show(message(), EModel.Name, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
        }

        /// <summary>The project property the widget shows (null: none).</summary>
        public virtual IProjectProperty getModel() => null;

        /// <summary>
        /// Widgets holding native controls (a browser) swap them for a still picture while frozen (a menu
        /// lies over them) and hide them when their tab closes; the others pass it on to their children.
        /// </summary>
        public virtual void freeze(bool v)
        {
            foreach (var w in m_Children.OfType<TouchWidget>())
                w.freeze(v);
        }

        public virtual void hidecontrols()
        {
            foreach (var w in m_Children.OfType<TouchWidget>())
                w.hidecontrols();
        }

        public virtual int getPaintHash(ERectangle r, PaintArgs pa)
        {
            int h = r.Width.GetHashCode();
            h = h * 397 ^ r.Height.GetHashCode();
            h = h * 397 ^ pa.caph.GetHashCode();
            h = h * 397 ^ pa.bglevel;
            h = h * 397 ^ (EModel?.Name?.GetHashCode() ?? 0);
            return h;
        }
    }
}
