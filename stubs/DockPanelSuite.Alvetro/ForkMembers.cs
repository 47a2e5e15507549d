// Stands for the members that the maker's fork of DockPanelSuite adds to the served package (3.1.1): extension
// members over the package's DockContent, DockPanel and DockPane, each done with the package's own members.
using System;

namespace WeifenLuo.WinFormsUI.Docking
{
    public static class AlvetroDockExtensions
    {
        private static bool s_defaultSideBySideDocking;
        private static bool s_applyParentFontOnDockFloatAction = true;
        private static Func<string, bool> s_userAllowsClosing;

        extension(DockContent)
        {
            /// <summary>
            /// The program's choice of side-by-side docking as the default. The package has no setting for it: its
            /// drop targets already offer docking beside a pane, so the value is only kept.
            /// </summary>
            public static bool ALVETRO_DefaultSideBySideDocking
            {
                get => s_defaultSideBySideDocking;
                set => s_defaultSideBySideDocking = value;
            }

            /// <summary>
            /// Whether a floated dock form takes its parent's font. The package never applies the parent's font to
            /// a float window, which is what the program asks for when it sets this to false; the value is kept.
            /// </summary>
            public static bool ALVETRO_applyParentFontOnDockFloatAction
            {
                get => s_applyParentFontOnDockFloatAction;
                set => s_applyParentFontOnDockFloatAction = value;
            }
        }

        extension(DockPanel)
        {
            /// <summary>
            /// Asked with a dock form's name when the user clicks its close button: true lets the form close. The
            /// package has no hook before its close button closes a form, and the plain theme (PlainTheme) draws
            /// no close buttons, so the value is only kept.
            /// </summary>
            public static Func<string, bool> userAllowsClosing
            {
                get => s_userAllowsClosing;
                set => s_userAllowsClosing = value;
            }
        }

        extension(DockPanel panel)
        {
            /// <summary>A locked panel lets the user neither dock nor undock: the package's AllowEndUserDocking.</summary>
            public bool IsLocked
            {
                get => !panel.AllowEndUserDocking;
                set => panel.AllowEndUserDocking = !value;
            }
        }

        extension(DockPane pane)
        {
            /// <summary>Lays the pane out again and repaints it, so its caption buttons follow a changed lock state.</summary>
            public void RefreshChanges()
            {
                pane.PerformLayout();
                pane.Refresh();
            }
        }
    }
}
