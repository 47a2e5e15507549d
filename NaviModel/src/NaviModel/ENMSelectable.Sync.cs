namespace NaviModel
{
    public partial class ENMSelectable
    {
        /// <summary>
        /// The largest project element (bytes) a remote loads from the master's project in one piece
        /// (64 MiB; this program's own limit).
        /// </summary>
        public const int ch_max_byte_array_length = 64 * 1024 * 1024;
    }
}
