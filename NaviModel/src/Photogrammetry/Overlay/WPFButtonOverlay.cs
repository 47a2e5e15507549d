/*
 * Wraps a list of menu containers in an overlay toolbar and keeps the current toolbar in overlaytb
 * as well as handing it to the caller. TurnOverlayOn reuses the list given to the constructor when
 * it has entries.
 */
using System.Collections.Generic;
using static NaviModel.OverlayToolbar;

namespace NaviModel.Photogrammetry.Overlay
{
   public class WPFButtonOverlay : ViewButtonOverlay
    {
        private List<OMenuContainer> menuItemsList;

        public WPFButtonOverlay()
        {

        }

        public WPFButtonOverlay(List<OMenuContainer> menuItemsList)
        {
            this.menuItemsList = menuItemsList;
        }

        ~WPFButtonOverlay()
        {
            this.menuItemsList = null;
        }

        public override void TurnOverlayOff(ref IOverlayToolbar overlayToolbar)
        {
            // The base field and the caller's reference get the same empty toolbar, so the two
            // agree.
            this.overlaytb = new NoOverlayToolbar();
            overlayToolbar = this.overlaytb;
        }

        public override void TurnOverlayOn(ref IOverlayToolbar overlayToolbar)
        {
            // A null or empty list is swapped for a new one that AddToOverlay fills. AddToOverlay
            // adds nothing here, so that toolbar stays empty.
            if (this.menuItemsList == null || this.menuItemsList.Count <= 0)
            {
                this.menuItemsList = new List<OMenuContainer>();
                this.AddToOverlay(this.menuItemsList);
            }

            this.overlaytb = new OverlayToolbar(this.menuItemsList);
            overlayToolbar = this.overlaytb;
        }

        protected override void AddToOverlay(List<OMenuContainer> gg)
        {
        }
    }
}
