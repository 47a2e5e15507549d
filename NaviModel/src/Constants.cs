namespace NaviModel
{
    /// <summary>Values the program's parts share.</summary>
    public static class Constants
    {
        /// <summary>What the supervisor asks the master's service to do with NaviPac.</summary>
        public enum StartStopType { START, STOP }

        /// <summary>The name a line style takes when none is stored: the track's.</summary>
        public const string TRACK = "Track";
    }
}
