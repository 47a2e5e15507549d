/*
 * Shows the licence activator window one at a time. A program's demo mode can be accepted, and
 * that choice is stored per program name in the current user's registry. A single static window
 * field blocks a second dialog and is cleared when the modal dialog returns. When a shouldClose
 * predicate is passed, its answer decides the result; otherwise the dialog result does.
 * StartActivator prefers an external activator program reported by the licence server before
 * falling back to this dialog.
 */
using Alvetro.Common.Licence;
using Alvetro.Common.Licence.EUtil;
using Alvetro.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Alvetro.Common.Licence.WPF.Windows
{
    public static class LicenceActivatorHelper
    {
        public delegate void LicenceActivatorShowingEventHandler(object sender, EventArgs e);

		public static event LicenceActivatorShowingEventHandler? OnLicenceActivatorShowing = (sender, args) =>
		{

		};

		public enum CProduct 
		{ 
			NaviPac = 1,
			NaviModel = 2, 
			NaviEdit = 3, 
			NaviScan = 4,
			NaviPlot = 5,
		}

        #region ShowDialog
        /// <summary>
        /// Non-null only while the modal dialog is open; ShowDialog and IsOpen both test it.
        /// </summary>
        private static LicenceActivator? _window;


        /// <summary>Shows the activator
        /// Returns true if activation is successful.
        /// Throws if activator is already running
        /// </summary>
        public static bool ShowDialog(string programName, Func<bool>? shouldClose, bool hasDemoMode)
        {
            if (_window != null)
            {
                throw new Exception("Activator already running");
            }

            string registryKey = @"HKEY_CURRENT_USER\Software\Alvetro";
            // The value name includes the program name, so accepting demo mode for one program
            // does not skip the dialog for another.
            string registryKeyName = "AcceptDemoMode" + programName;

            if (hasDemoMode)
            {
                try
                {
                    // A stored true skips the dialog entirely; a missing or unreadable value just
                    // leads on to the dialog.
                    object demoValue_ = Registry.GetValue(registryKey, registryKeyName, false);

                    if (demoValue_ != null && Convert.ToBoolean(demoValue_))
                    {
                        return true;
                    }
                }
                catch
                {
                    //dont care!
                }
            }


            _window = new LicenceActivator(programName, shouldClose);

            _window.Topmost = true;

            LicenceActivatorHelper.OnLicenceActivatorShowing?.Invoke(_window, new EventArgs());

            bool? result;
            if (hasDemoMode)
            {
                _window.ExitButtonText = "Demo";
            }

            result = _window.ShowDialog();

            // Cleared after the modal call returns so a later ShowDialog is allowed again.
            _window = null;

            //Always allow exit
            if (result == true)
            {
                // With demo mode, a true dialog result while the predicate still reports no
                // licence is stored as demo acceptance, so later calls return true at once.
                // Writing the registry value is best effort.
                if (hasDemoMode && shouldClose?.Invoke() == false)
                {
                    try
                    {
                        Registry.SetValue(registryKey, registryKeyName, true);
                    }
                    catch
                    {

                    }
                    return true;
                }
            }

            // With a predicate, its fresh answer wins even over a false or null dialog result;
            // without one, only an explicit true counts. Example: no predicate and a null result
            // give false.
            return shouldClose?.Invoke() ?? result == true;
        }

        /// <summary>Shows the activator
        /// Returns true if activation is successful.
        /// Throws if activator is already running
        /// </summary>
        public static bool ShowDialog(string programName, Func<bool>? shouldClose)
        {
            return ShowDialog(programName, shouldClose, false);
        }

        public static bool ShowDialog(string programName)
		{
			return ShowDialog(programName, null);
		}

		#endregion

        public static bool ShowDialogAsStandAlone(bool dark)
		{
			ECrashLog.Attach();

			if (Application.Current == null)
			{
				new Application();
			}

			if (dark)
			{
				AlvetroThemeColors.Theme = AlvetroThemeColors.Themes.Dark;
			}

			LicenceActivatorHelper.CheckForLicenceUpdates();

			ECrashLog.sLogMessage("Started dialog");

			return ShowDialog(null);
		}


		public static bool StartActivator(string programName, bool waitForExit = true)
		{
			// Licences are refreshed before the server is asked for an external activator. When
			// one is found, it is launched and true is returned whatever its outcome.
			LicenceServer.UpdateLicences();

			string? res = LicenceServer.GetActivatorProgram();

			if (res != null)
			{
				System.Diagnostics.Process? p = System.Diagnostics.Process.Start(res);

				if (waitForExit)
				{
					p?.WaitForExit();
				}
				return true;
			}

			return ShowDialog(programName);
		}

		public static bool StartActivator(int C_program)
		{
			// The enum name becomes the program name; an integer with no matching member is named
			// by its digits. This overload does not wait for the launched process.
			return StartActivator(((CProduct)C_program).ToString(), false);
		}

		/// <summary>
		/// Open the dialog with the specified product. 
		/// This can be used to open the dialog from some C++ workspaces.
		/// Returns a true if licenced correctly
		/// throws if the dialog is already open
		/// </summary>
		/// <param name="program">The product to check licence for: 1 = NaviPac, 2 = NaviModel, 3 = NaviEdit, 4 = NaviScan</param>
		/// <param name="hasDemoMode">Lets the user choose demo mode; the choice is remembered for the product</param>
		/// <returns>Returns true if the product is licenced or the user chooses demo mode</returns>
		public static bool ShowCDialog(int program, bool hasDemoMode)
        {
			
			CProduct product = (CProduct)program;
			AlvetroLock.Flags programFlag = GetKeyForProduct(product);

			// Checked once before showing anything, so an already licensed product skips the
			// dialog; ShowDialog then reuses it for its final result.
			Func<bool> shouldClose = () =>
			{
				return LicenceCheckout.HasLegalKey_keepServerLicence(programFlag);
			};

			if (shouldClose())
			{
				return true;
			}
			return ShowDialog(product.ToString(), shouldClose, hasDemoMode);
        }

		public static bool IsOpen()
		{
			return _window != null;
		}

		/// <summary>
		/// Only three products have their own lock flag; every other value, including unknown
		/// numbers, maps to the workspace flag.
		/// </summary>
		private static AlvetroLock.Flags GetKeyForProduct(CProduct product)
		{
			if (product == CProduct.NaviPac)
			{
				return AlvetroLock.Flags.NaviPac;
			}
			if (product == CProduct.NaviEdit)
			{
				return AlvetroLock.Flags.NaviEdit;
			}
			if (product == CProduct.NaviScan)
			{
				return AlvetroLock.Flags.NaviScan;
			}

			return AlvetroLock.Flags.SOLUTION_WORKSPACE;
		}


		/// <summary> Deletes soft dongle keys that have been revoked </summary>
		public static void CheckForLicenceUpdates()
		{        
			// Only soft dongle keys are inspected; a revoked one has its source file deleted and
			// logged, and a failed delete is ignored so the loop goes on.
			foreach (AlvetroLock.key item in AlvetroLock.getAllKeys(true, System.Windows.Forms.Application.StartupPath))
			{
				string keySourcePath = null;
				if (item is AlvetroLock.SoftDongleKey sKey)
				{
					keySourcePath = sKey.SourcePath;

					if (sKey.IsRevoked)
					{
						try
						{
							File.Delete(keySourcePath);
							ECrashLog.sLogMessage("Softdongle revoked: " + keySourcePath);
						}
						catch
						{
							//bad luck...
						}
						
					}	
				}				
			}  
		}
    }
}
