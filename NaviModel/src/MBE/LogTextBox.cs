/*
 * Shows an MBECalibration's log items in reversed order by polling them every 100 ms. The timer
 * reaches the calibration only through a WeakReference, so the text box does not keep it alive.
 */
using NaviModel.MBE;
using System;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.MBE
{
    public class LogTextBox : TextBox
    {
        public LogTextBox(MBECalibration w)
        {
            int lastCount = 0;
            var wr = new WeakReference(w);
            System.Timers.Timer t = new System.Timers.Timer(100);
            t.Elapsed += (a, b) =>
            {

                // The timer is off during each tick and back on at the end, so ticks never
                // overlap. Once the calibration has been collected, the early return leaves the
                // timer off for good.
                t.Enabled = false;
                var x = wr.Target as MBECalibration;
                if (x == null) return;
                var items = x.GetLogItems();
                // Only a change in the number of items refreshes the text.
                if (items.Count != lastCount)
                {
                    items.Reverse();
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        Text = string.Join(Environment.NewLine, items);
                    });
                    lastCount = items.Count;
                }

                t.Enabled = true;
            };
            t.Enabled = true;
        }

        internal void kill()
        {
        }
    }
}
