namespace NaviModel.BehindTheScene
{
    /// <summary>The quick tests (QuickTestRunner: every public static parameterless bool method of a *QuickTest class), run in turn.</summary>
    public static class QuickTests
    {
        public static void run()
        {
            new QuickTestRunner().runQuickTests();
        }
    }
}
