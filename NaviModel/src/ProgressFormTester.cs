/*
 * Opens a blocking progress form that reports ten one-second steps.
 */
using Alvetro.Utils;
using System.Threading;
namespace NaviModel {
    class ProgressFormTester {
        public static void s_onTestProgressForm() {
            ProgressForm.StartBlocking("caption", "description", run);
        }
        static void run(ProgressForm.ThreadInfo ti) {
            int n = 10;
            for (int i = 0; i < n; i++) {
                Thread.Sleep(1000);
                string status = i.ToString() + "/" + n.ToString();
                // Dividing by n - 1 makes progress run from 0 at i = 0 to exactly 1 at i = 9,
                // while the status reads 0/10 to 9/10.
                ti.onProgress((double)i / (n - 1), status);
            }
        }
    }
}
