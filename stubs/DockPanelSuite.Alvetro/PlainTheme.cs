// Stands for the theme the maker's fork of DockPanelSuite sets by itself: the served package (3.1.1) refuses to
// show a form until DockPanel.Theme is set, and its own plain theme (DefaultTheme) is internal. This theme takes
// that plain theme's parts from the package and the skin the program's designer code builds.
using System;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class PlainTheme : ThemeBase
    {
        public PlainTheme(DockPanelSkin skin = null)
        {
            var plain = (ThemeBase)Activator.CreateInstance(typeof(DockPanel).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme"), true);
            Extender.AutoHideStripFactory = plain.Extender.AutoHideStripFactory;
            Extender.AutoHideWindowFactory = plain.Extender.AutoHideWindowFactory;
            Extender.WindowSplitterControlFactory = plain.Extender.WindowSplitterControlFactory;
            Extender.DockWindowFactory = plain.Extender.DockWindowFactory;
            Extender.DockPaneSplitterControlFactory = plain.Extender.DockPaneSplitterControlFactory;
            Extender.DockPaneCaptionFactory = plain.Extender.DockPaneCaptionFactory;
            Extender.DockPaneStripFactory = plain.Extender.DockPaneStripFactory;
            Extender.DockIndicatorFactory = plain.Extender.DockIndicatorFactory;
            Extender.DockOutlineFactory = plain.Extender.DockOutlineFactory;
            Extender.PaneIndicatorFactory = plain.Extender.PaneIndicatorFactory;
            Extender.PanelIndicatorFactory = plain.Extender.PanelIndicatorFactory;
            Skin = skin ?? new DockPanelSkin();
        }
    }
}
