namespace NaviModel
{
    /// <summary>
    /// A connection item a remote loads from the master's project (SyncRoot). StartStop starts it when it is
    /// stopped and stops it when it runs, and returns whether it runs now. No file shows more of it; this
    /// start/stop rule is this program's own.
    /// </summary>
    public class EUConnection : ENMSelectable
    {
        public bool Started;

        public bool StartStop()
        {
            Started = !Started;
            return Started;
        }
    }
}
