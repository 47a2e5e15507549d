using MahApps.Metro.Controls;

namespace Alvetro.Common.Licence.WPF.Controls
{
    /// <summary>
    /// Base window of the licence dialogs; a MetroWindow, so the dialogs can show their in-window popups.
    /// </summary>
    public class AlvetroWindow : MetroWindow
    {
    }
}
