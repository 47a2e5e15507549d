/*
 * Shows the licence checkout window modally, one at a time, guarded by a static field that is
 * cleared when it closes. The standalone entry point first attaches crash logging, creates a WPF
 * Application if none exists and can switch to the dark theme.
 */
using Alvetro.Common.Licence.EUtil;
using Alvetro.Utils;
using System;
using System.Windows;

namespace Alvetro.Common.Licence.WPF.Windows
{
    public static class LicenceCheckoutHelper
    {
        #region ShowDialog
        private static LicenceCheckout? _window;

        /// <summary>Shows the activator
        /// </summary>
        public static void ShowDialog()
        {
            if (_window != null)
            {
                throw new Exception("Activator already running");
            }

            _window = new LicenceCheckout();

            _window.Topmost = true;

            _window.ShowDialog();

            _window = null;
        }

        #endregion

        public static void ShowDialogAsStandAlone(bool dark)
        {
            ECrashLog.Attach();

            if (Application.Current == null)
            {
                // Creating an Application makes it Application.Current, which WPF windows and
                // resources need when no host application exists.
                new Application();
            }

            if (dark)
            {
                AlvetroThemeColors.Theme = AlvetroThemeColors.Themes.Dark;
            }

            ECrashLog.sLogMessage("Started dialog");

            ShowDialog();
        }        
    }
}
