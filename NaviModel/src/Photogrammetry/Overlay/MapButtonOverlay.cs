/*
 * A map-view toolbar overlay that turns on by building a toolbar from five fixed menu containers
 * and turns off by swapping in an empty toolbar.
 */
using System.Collections.Generic;
using Alvetro.Utils.LiveData;
using static NaviModel.OverlayToolbar;

namespace NaviModel.Photogrammetry.Overlay
{
    class MapButtonOverlay : ViewButtonOverlay
    {
        /// <summary>
        /// Both turn methods replace the caller's toolbar through the ref parameter and leave the
        /// inherited overlaytb field unchanged.
        /// </summary>
        public override void TurnOverlayOff(ref IOverlayToolbar overlayToolbar)
        {
            overlayToolbar = new NoOverlayToolbar();
        }

        public override void TurnOverlayOn(ref IOverlayToolbar overlayToolbar)
        {
            List<OMenuContainer> overlayList = new List<OMenuContainer>();
            this.AddToOverlay(overlayList);
            overlayToolbar = new OverlayToolbar(overlayList);
        }

        public override IOverlayToolbar getOverlayToolbar()
        {
            return this.overlaytb;
        }

        protected override bool IsOverlayToolbarOn()
        {
            // On or off is decided from overlaytb, not from the toolbar passed to the toggle.
            if (overlaytb.hasContent())
            {
                return true;
            }

            return false;
        }

        protected override void AddToOverlay(List<OMenuContainer> menuItemsList)
        {
            // Appends to the caller's list in place without clearing it.
            menuItemsList.Add(new PPMenuContainer("newGeoRef", 2, 0, true));
            menuItemsList.Add(new PPMenuContainer("measureButton", 2, 0, true));
            menuItemsList.Add(new PPMenuContainer("newwaypointbutton|addwaypoints|digitizebutton", 2, 0, true));
            menuItemsList.Add(new PPMenuContainer("OnNorthUp", 2, 2, true));
            menuItemsList.Add(new PPMenuContainer("toggle2DButton|toggle3DButton|toggleSideViewButton", 2, 2, true));
        }
    }
}
