/*
 * Contract for an overlay on a camera feed, set up through Initialize and InitOverlayForm with a
 * WinForms Control. It creates, shows and hides a space indicator, toggles a pilot overlay,
 * refreshes through UpdateOverlay and adds itself to a dynamicGridContent.
 */
using System.Windows.Forms;
using SelroNor;

namespace NaviModel.Photogrammetry.Overlay
{
    public interface ICameraFeedOverlayDashboard
    {
        void Initialize();
        void ShowSpaceIndicator();
        void HideSpaceIndicator();
        bool HasSpaceIndicator();
        void CreateSpaceIndicator();
        void ShowPilotOverlay();
        void HidePilotOverlay();
        bool IsPilotOverlayShown();
        void InitOverlayForm(Control control);
        void UpdateOverlay();
        void AddToDynamicGridContent(dynamicGridContent dynamicGridContent);
        void Dispose();
        void Delete();
    }
}
