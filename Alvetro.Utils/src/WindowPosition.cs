/*
 * Saves a form's position, size and maximized state to the local settings file MainWindow.txt and
 * restores them at startup. ListSettings serves both loading and saving through ESettingsFile,
 * with int.MinValue and maximized true as fallbacks. Each load and save uses a throwaway instance.
 */
using System;
using System.Windows.Forms;
using Alvetro.Utils;

namespace Alvetro.Utils
{
    public class WindowPosition : ISettingsObject
    {
        int x, y, w, h;
        bool maximized;
        public void ListSettings(ESettingsFile sf)
        {
            sf.Int(ref x, "x", int.MinValue);
            sf.Int(ref y, "y", int.MinValue);
            sf.Int(ref w, "w", int.MinValue);
            sf.Int(ref h, "h", int.MinValue);
            sf.Boolean(ref maximized, "maximized", true);
        }

        const string filename = "MainWindow.txt";
        public static void load(Form f)
        {
            new WindowPosition().loadsettings(f);
        }

        private void loadsettings(Form f)
        {
            // If loading fails or makesSense rejects the stored position, the form simply opens
            // maximized with its default size and location.
            if (ESettingsFile.LoadLocal(filename, this) && makesSense())
            {
                var cent = new System.Drawing.Point(x, y);

                f.StartPosition = FormStartPosition.Manual;
                f.Location = cent;
                f.Size = new System.Drawing.Size(w, h);
                f.WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;
            }
            else
                f.WindowState = FormWindowState.Maximized;
        }

        private bool makesSense()
        {
            if (x == -32000) return false;
            if (y == -32000) return false;
            return true;
        }

        public static void save(Form f)
        {
            new WindowPosition().savesettings(f);
        }

        private void savesettings(Form f)
        {
            // A minimized form is not saved, so the file keeps the last stored values.
            if (f.WindowState == FormWindowState.Minimized)
                return;
            maximized = f.WindowState == FormWindowState.Maximized;
            var s = f.Size;
            w = s.Width;
            h = s.Height;
            x = f.Location.X;
            y = f.Location.Y;
            // A maximized form's size is halved before storing: for example, 1920x1040 is stored
            // as 960x520, which becomes the normal size when the user restores the window.
            if (maximized)
            {
                w /= 2;
                h /= 2;
            }
            ESettingsFile.SaveLocal(filename, this);
        }
    }
}
