using System;

namespace NaviModel
{
    /// <summary>
    /// The file (or NaviEdit block, "naviedit://server;database;block") a pipetracker record was
    /// read from. Two sources are equal when path and name are, so records of one file share one
    /// node in the files folder.
    /// </summary>
    public class PtSource : IEquatable<PtSource>
    {
        public string path;
        public readonly string name;

        public PtSource(string path, string name)
        {
            this.path = path;
            this.name = name;
        }

        /// <summary>The NaviEdit block of a naviedit:// path; int.MinValue for any other path.</summary>
        public int blockid
        {
            get
            {
                NaviEditExternalPath ne = NaviEditExternalPath.fromString(path);
                return ne == null ? int.MinValue : ne.block;
            }
        }

        public bool Equals(PtSource other) => other != null && path == other.path && name == other.name;

        public override bool Equals(object obj) => Equals(obj as PtSource);

        public override int GetHashCode() => ((path ?? "").GetHashCode() * 397) ^ (name ?? "").GetHashCode();

        public override string ToString() => name;
    }
}
