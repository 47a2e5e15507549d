namespace NaviModel
{
    /// <summary>
    /// The text blocks of a StarfixNG drawing exchange file, one per tag (top/bottom of pipe,
    /// mean adjacent, mean seabed, cover, profile, pipe), each built line by line by StarfixExport.
    /// </summary>
    public class ExportData
    {
        public string s_topofpipe = "";
        public string s_bottomofpipe = "";
        public string s_meanadjacent = "";
        public string s_meanseabed = "";
        public string s_cover = "";
        public string s_profile = "";
        public string s_pipe = "";
    }
}
