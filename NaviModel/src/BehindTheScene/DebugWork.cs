/*
 * Starts three named background threads through EUtil.startThread: one runs QuickTests, one runs
 * SourceCodeChecker, and the third runs AssertLogger and then CopyInstallers, one after the other.
 */
using NaviModel.SourceCodeChecking;
using Alvetro.Utils;

namespace NaviModel.BehindTheScene
{
    public class DebugWork
    {
        internal static void start()
        {
            EUtil.startThread(t1, "QuickTests");
            EUtil.startThread(t2, "SourceCodeChecker");
            EUtil.startThread(t3, "AssertLog");
        }

        static void t1()
        {
            QuickTests.run();
        }

        static void t2()
        {
            SourceCodeChecker.run();
        }

        static void t3()
        {
            AssertLogger.run();
            CopyInstallers.run();
        }
    }
}
