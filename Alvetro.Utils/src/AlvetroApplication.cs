using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    /// <summary>
    /// Single-instance start and self-update for a Windows Forms tool.
    /// </summary>
    public class AlvetroApplication
    {
        internal class NativeMethods
        {
            public const int HWND_BROADCAST = 0xffff;
            [DllImport("user32")]
            public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
            [DllImport("user32")]
            public static extern int RegisterWindowMessage(string message);
        }
        /// <summary>
        /// Handles the two registered broadcast messages for the running main form.
        /// </summary>
        private class MSGFilter : System.Windows.Forms.IMessageFilter
        {
            System.Windows.Forms.Form f;
            public MSGFilter(System.Windows.Forms.Form f)
            {
                this.f = f;
            }
            public bool PreFilterMessage(ref System.Windows.Forms.Message m)
            {
				// Another instance of the same version started: bring this window back if
				// minimised and swallow the message.
				if (m.Msg == AlvetroApplication.WM_SHOWME)
				{
					if (f.WindowState == System.Windows.Forms.FormWindowState.Minimized)
					{
						f.WindowState = System.Windows.Forms.FormWindowState.Normal;
						f.Show();
					}
					return true;
				}
				else if (m.Msg == AlvetroApplication.WM_YOUROLD)
				{
					EProcess p = new EProcess();
                    p.StartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                    p.Start();
                    // Set before Close so shutdown code can tell this exit is a handover.
                    AlvetroApplication.NewApplicationExist = true;
					f.Close();
					RobotDiagnostics.log("B6621","PreFilterMessage Exit");
					System.Windows.Forms.Application.Exit();
					return true;
				}
				return false;
			}
		}
		public static bool NewApplicationExist = false;
        public static int WM_YOUROLD;
        public static int WM_SHOWME;

        /// <summary>
        /// use this function in main()
        /// if Application.Run(MainForm) is already running or Mainform is winding down 
        /// an instance of Application.Run(MainForm) will simply be exited.
        /// Applications alive for more than 300ms will NOT be stopped.
        /// However a message will be casted to the first application - indicating that another instance have spawned.
        /// </summary>
        /// <param name="f">mainform</param>
        public static void singleRun(System.Windows.Forms.Form f)
        {
            // Message ids are registered per product name so every instance of the product,
            // whatever its version, gets the same values.
            WM_SHOWME = NativeMethods.RegisterWindowMessage(System.Windows.Forms.Application.ProductName + "/WM_SHOWME");
            WM_YOUROLD = NativeMethods.RegisterWindowMessage(System.Windows.Forms.Application.ProductName + "/WM_YOUROLD");

            // Two mutexes: one per product, one per product and version. The second tells a
            // same-version duplicate from a newer build.
            string ss = "ALVETRO/" + System.Windows.Forms.Application.ProductName;
            string ss2 = "ALVETRO/" + System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion;
            bool created;
            bool created2;
            System.Threading.Mutex forbidRunOfProdName = new System.Threading.Mutex(true, ss, out created);
            System.Threading.Mutex forbidRunOfProdNameVer = new System.Threading.Mutex(true, ss2, out created2);

            if (!created)
            {
                // Time for fallover
                //
                // If we are here - then the previous version was not alive - its trying to run right now - shutting down.
                // IT will soon be running - so we will wait up to 300 ms before aborting run..
                //
                forbidRunOfProdName.Dispose(); // abandon mutex as it is not owned.
                // The existing owner may be on its way out after WM_YOUROLD; wait and retry once
                // before giving up.
                System.Threading.Thread.Sleep(300);
                forbidRunOfProdName = new System.Threading.Mutex(true, "ALVETRO/" + System.Windows.Forms.Application.ProductName, out created);
                //
                forbidRunOfProdNameVer.Dispose(); // abandon mutex as it is not owned.
                forbidRunOfProdNameVer = new System.Threading.Mutex(true, ss2, out created2);
            }
            if (!created)
            {
                // If this version's mutex was new, a different version holds the product, so ask
                // it to hand over; otherwise ask it to show itself.
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, created2 ? WM_YOUROLD : WM_SHOWME,  IntPtr.Zero, IntPtr.Zero);
                f.Dispose();
                return;
            }
            System.Windows.Forms.Application.AddMessageFilter(new MSGFilter(f));
            System.Windows.Forms.Application.Run(f);

            // Keeps both mutexes from being collected, and so released, while Run is active.
            GC.KeepAlive(forbidRunOfProdName);
            GC.KeepAlive(forbidRunOfProdNameVer);
        }
        /// <summary>
        /// If a new version of this tool is found - the filename + '.update' will be started instead of this prgram.
        /// </summary>
        /// <param name="newFileName">check new filename first - if it is larger then copy content to current filename - and 'restart' on current filename.</param>
        /// <returns>returns true if new version copied and restart.</returns>
        public static bool versionUpdate(string newFileName)
        {
            // Never self-updates under a debugger.
            if (Debugger.IsAttached == true)
                return false;

            // Leftover from the previous update; deletion may fail while locked, which is ignored
            // and retried next start.
            if (System.IO.File.Exists(System.Windows.Forms.Application.ExecutablePath + ".update_old"))
            {
                try
                {
                    System.IO.File.Delete(System.Windows.Forms.Application.ExecutablePath + ".update_old");
                }
                catch (Exception)
                {
                }
            }
            // Skips the update when the first 10 characters of newFileName match the start of the
            // running path. Throws if newFileName is shorter than 10.
            if (!System.Windows.Forms.Application.ExecutablePath.StartsWith(newFileName.Substring(0, 10)))
            {
                FileVersionInfo f = FileVersionInfo.GetVersionInfo(newFileName);
                Version current = Version.Parse(System.Windows.Forms.Application.ProductVersion);

                Version next2;
                if (Version.TryParse(f.ProductVersion, out next2))
                {
                    // Only a strictly newer product version triggers the swap; an unparsable
                    // version is ignored.
                    if (next2 > current)
                    { 
                        // The running exe cannot be overwritten but can be renamed, so it is moved
                        // aside before the copy.
                        System.IO.File.Move(System.Windows.Forms.Application.ExecutablePath, System.Windows.Forms.Application.ExecutablePath + ".update_old");
                        System.IO.File.Copy(newFileName, System.Windows.Forms.Application.ExecutablePath, true);
                        EProcess p2 = new EProcess();
                        p2.StartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                        p2.Start();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
