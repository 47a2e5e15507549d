using System.Collections.Generic;
using System.Xml.Linq;

namespace NaviModel
{
    public partial class SyncRoot
    {
        /// <summary>The master's project files as seen in the previous sync pass; null before the first.</summary>
        private ProjectFileState _previousState;

        /// <summary>Child GUID to parent GUID in the previous and in the current pass, rebuilt on every pass.</summary>
        private Dictionary<string, string> _prevGuidToParentMap = new Dictionary<string, string>();
        private Dictionary<string, string> _currGuidToParentMap = new Dictionary<string, string>();

        /// <summary>Full paths of the files being downloaded now (DownloadFile).</summary>
        private readonly HashSet<string> downloadingFiles = new HashSet<string>();
    }

    /// <summary>
    /// One snapshot of the master's project on a remote: the master project file and the runline
    /// and waypoint files it refers to, by relative path.
    /// </summary>
    public class ProjectFileState
    {
        public XDocument MasterProjectFile;
        public Dictionary<string, XDocument> RunlineFiles = new Dictionary<string, XDocument>();
        public Dictionary<string, XDocument> WaypointFiles = new Dictionary<string, XDocument>();
    }

    /// <summary>The master's file listing (filelisting.xml, BSON): relative path to the file's digest (GetFileFingerPrint).</summary>
    public class FileListing
    {
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
    }
}
