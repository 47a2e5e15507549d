/*
 * Base for view overlays that toggle a toolbar. ToggleOverlayAndToolbar turns it off when the
 * current toolbar has content and on otherwise, through virtual turn methods that do nothing here.
 */
using System.Collections.Generic;
using static NaviModel.OverlayToolbar;

namespace NaviModel.Photogrammetry.Overlay
{
   public abstract class ViewButtonOverlay
    {
        protected IOverlayToolbar overlaytb = new NoOverlayToolbar();

        public void ToggleOverlayAndToolbar(ref IOverlayToolbar overlayToolbar)
        {
            if (IsOverlayToolbarOn())
            {
                TurnOverlayOff(ref overlayToolbar);
                return;
            }
            TurnOverlayOn(ref overlayToolbar);
        }

        public virtual void TurnOverlayOff(ref IOverlayToolbar overlayToolbar)
        {
        }

        public virtual void TurnOverlayOn(ref IOverlayToolbar overlayToolbar)
        {
        }

        public virtual IOverlayToolbar getOverlayToolbar()
        {
            return this.overlaytb;
        }

        protected virtual bool IsOverlayToolbarOn()
        {
            return getOverlayToolbar().hasContent();
        }

        /// <summary>
        /// Subclasses add their menu containers to the given list.
        /// </summary>
        protected abstract void AddToOverlay(List<OMenuContainer> gg);
    }
}
