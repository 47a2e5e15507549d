using System.IO;
using System.Linq;

namespace NaviModel
{
    /// <summary>
    /// A node of the Starfix project tree (root, project = session group, session), bound to a
    /// folder on disk. Subclasses decide what their children are.
    /// </summary>
    public abstract class StarfixBaseNode : ENMSelectable
    {
        protected string directoryName;

        protected StarfixBaseNode(string directoryName, string name)
        {
            this.directoryName = directoryName;
            EModel.Name = name;
        }

        protected abstract StarfixBaseNode createChild(string name, bool isSession = true);

        protected abstract StarfixBaseNode createChild(string name, string directory, bool isSession = true);

        /// <summary>Adds the child unless one of that name is there already; returns the node of that name.</summary>
        protected internal StarfixBaseNode addChildNode(string name, string directory)
        {
            var existing = getSelectables<StarfixBaseNode>().FirstOrDefault(o => o.GetName() == name);
            if (existing != null)
                return existing;
            var child = createChild(name, directory);
            if (child != null)
                AddChild(child);
            return child;
        }
    }

    /// <summary>
    /// The Starfix projects found under one or more folders: every folder (searched recursively)
    /// holding .pos files is a project (session group) and each .pos file in it a session.
    /// </summary>
    public class StarfixRoot : StarfixBaseNode
    {
        public StarfixRoot() : base(null, "Starfix")
        {
        }

        public static string s_GetTypeName()
        {
            return "StarfixRoot";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>Adds the projects under folder; returns how many project folders were found.</summary>
        public int addProjects(string folder)
        {
            directoryName = folder;
            int count = 0;
            var folders = new[] { folder }.Concat(Directory.GetDirectories(folder, "*", SearchOption.AllDirectories));
            foreach (var dir in folders)
            {
                var posFiles = Directory.GetFiles(dir, "*.pos");
                if (posFiles.Length == 0)
                    continue;
                count++;
                var project = addChildNode(Path.GetFileName(dir), dir);
                foreach (var pos in posFiles)
                    project?.addChildNode(Path.GetFileNameWithoutExtension(pos), dir);
            }
            return count;
        }

        protected override StarfixBaseNode createChild(string name, bool isSession = true)
        {
            return new StarfixSessionGroup(directoryName, name);
        }

        protected override StarfixBaseNode createChild(string name, string directory, bool isSession = true)
        {
            return new StarfixSessionGroup(directory, name);
        }
    }
}
