using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Utils;

namespace NaviModel
{
    /// <summary>
    /// A node of the Starfix project tree (root, project = session group, session), bound to a
    /// folder on disk. Subclasses decide what their children are. Each node imports the multibeam
    /// .pos files of its sessions (itself, or those under it) into a DTM, as the survey sources
    /// "starfix://" + file.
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

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            new ContextWrap(this, items).add("Import MBE points to DTM...", importSessions);
        }

        /// <summary>
        /// The .pos files of the sessions (this one, or those under this node) as the survey sources
        /// "starfix://" + file, which the importer files under their session's name, into a DTM with
        /// the project's positive-up scale (as NaviEdit blocks are imported).
        /// </summary>
        private void importSessions()
        {
            var sessions = this is StarfixSession ? new[] { this } : getSelectables<StarfixSession>().ToArray<StarfixBaseNode>();
            var paths = sessions.SelectMany(s => Directory.GetFiles(s.directoryName, "*.pos")).Select(f => "starfix://" + f).ToList();
            var st = new SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());
            DBSurveyFactory.CreateDTM_Q(paths.Select(x => new EFileInfo() { fn = x }), paths.Select(k => st).ToList(), GetLabel());
        }
    }

    /// <summary>
    /// The Starfix projects found under one or more folders: every folder (searched recursively)
    /// holding .pos files is a session, and the folder that holds it its project (session group).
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

        /// <summary>Adds the projects and sessions under folder; returns how many session folders were found.</summary>
        public int addProjects(string folder)
        {
            directoryName = folder;
            int count = 0;
            var folders = new[] { folder }.Concat(Directory.GetDirectories(folder, "*", SearchOption.AllDirectories));
            foreach (var dir in folders)
            {
                if (Directory.GetFiles(dir, "*.pos").Length == 0)
                    continue;
                count++;
                string projectDir = Path.GetDirectoryName(dir);
                addChildNode(Path.GetFileName(projectDir), projectDir)?.addChildNode(Path.GetFileName(dir), dir);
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
