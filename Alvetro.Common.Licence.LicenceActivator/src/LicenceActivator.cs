/*
 * Exposes static entry points for licence activation and keeps no state of its own: each method
 * passes its arguments unchanged to LicenceActivatorHelper and returns that helper's boolean
 * result.
 */
using System;
using Alvetro.Common.Licence.WPF.Windows;

namespace Alvetro.Common.Licence.LicenceActivator
{

    public class LicenceActivator
    {
        public static bool ShowStartUpActivationDialog(int product, bool hasDemoMode)
        {
            return LicenceActivatorHelper.ShowCDialog(product, hasDemoMode);
        }

        /// <summary>
        /// Takes a product number but goes through the helper's StartActivator rather than a dialog
        /// method.
        /// </summary>
        public static bool ShowActivationDialog(int product)
        {
            return LicenceActivatorHelper.StartActivator(product);
        }

        /// <summary>
        /// Callers that omit waitForExit get true.
        /// </summary>
        public static bool StartActivator(string programName, bool waitForExit = true)
        {
            return LicenceActivatorHelper.StartActivator(programName, waitForExit);
        }

        public static bool ShowDialog(string programName, Func<bool> shouldClose)
        {
            return LicenceActivatorHelper.ShowDialog(programName, shouldClose);
        }

        /// <summary>
        /// Matches the two-argument overload except that it also forwards hasDemoMode.
        /// </summary>
        public static bool ShowDialog(string programName, Func<bool> shouldClose, bool hasDemoMode)
        {
            return LicenceActivatorHelper.ShowDialog(programName, shouldClose, hasDemoMode);
        }
    }

}
