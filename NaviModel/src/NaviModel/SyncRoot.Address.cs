namespace NaviModel
{
    public partial class SyncRoot
    {
        /// <summary>Address of the master this instance synchronises with (set from the settings in InititializeRemote).</summary>
        public static string IpAddress { get; set; }

        /// <summary>Port of the master's file/sync service, as text (it is put into URLs and handed to DownloadFile).</summary>
        public static string Port { get; set; }
    }
}
