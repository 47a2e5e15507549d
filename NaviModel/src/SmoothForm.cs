using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The line smoothing window: one at a time, opened for a host (a line, pipe or contour set);
    /// the user picks the axes to smooth and how many smoothing passes to run, and OK smooths the
    /// host's lines with them (Host.OnSmooth). Deselecting the host closes it (CloseInstance).
    /// </summary>
    public class SmoothForm
    {
        /// <summary>What can be smoothed: nAxisMask holds EAxis flags, nNumTimes the passes.</summary>
        public interface Host
        {
            void OnSmooth(int nAxisMask, int nNumTimes);
        }

        private class Settings : AutoForm.Host
        {
            public bool x = true, y = true, z = false;
            public int passes = 1;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Check("Smooth X", ref x);
                v.Check("Smooth Y", ref y);
                v.Check("Smooth Z", ref z);
                v.Int("Number of passes", ref passes, "", 1, passes < 1 ? "At least one pass" : null);
            }

            public int AxisMask => (x ? (int)EAxis.X : 0) | (y ? (int)EAxis.Y : 0) | (z ? (int)EAxis.Z : 0);
        }

        // Kept between openings, so the window offers the values used last.
        private static readonly Settings settings = new Settings();
        private static AutoForm instance;

        public static void OpenInstance(Host host)
        {
            CloseInstance();
            instance = new AutoForm(settings, "Smooth");
            instance.Show(GlobalSingleton.MF, h => host.OnSmooth(settings.AxisMask, settings.passes));
        }

        public static void CloseInstance()
        {
            if (instance != null && !instance.IsDisposed)
                instance.Close();
            instance = null;
        }
    }
}
