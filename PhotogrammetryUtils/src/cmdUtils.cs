namespace PhotogrammetryUtils
{
    /// <summary>
    /// Holds the host's ExecutionPlatform (installed by the program through SetPlatform) and
    /// quotes paths for the command lines of the external tools.
    /// </summary>
    public static class cmdUtils
    {
        static ExecutionPlatform platform;

        public static ExecutionPlatform GetPlatform()
        {
            return platform;
        }

        public static void SetPlatform(ExecutionPlatform executionPlatform)
        {
            platform = executionPlatform;
        }

        public static string quotated(string text)
        {
            return "\"" + text + "\"";
        }
    }
}
