using System.IO;
using System.Linq;

namespace NaviModel
{
    /// <summary>
    /// The CARIS HIPS projects found under one or more folders (HDCS_Data layout: project\vessel\day\line,
    /// a line being a folder with its ProcessedDepths, which HipsIO reads as "hips://" + the line folder).
    /// Children: one CarisProject per project folder, holding its lines as "vessel\day\line".
    /// </summary>
    public class CarisRoot : ENMSelectable
    {
        public CarisRoot()
        {
            EModel.Name = "CARIS HIPS";
        }

        public static string s_GetTypeName()
        {
            return "CarisRoot";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>Adds the projects (and their lines) under folder that are not here yet; returns how many projects were found.</summary>
        public int addProjects(string folder)
        {
            var lines = Directory.GetFiles(folder, "ProcessedDepths", SearchOption.AllDirectories).Select(Path.GetDirectoryName);
            int count = 0;
            foreach (var project in lines.GroupBy(l => Path.GetFullPath(Path.Combine(l, "..", "..", ".."))))
            {
                count++;
                var node = getSelectables<CarisProject>().FirstOrDefault(p => p.Directory == project.Key);
                if (node == null)
                {
                    node = new CarisProject(project.Key);
                    AddChild(node);
                }
                foreach (var line in project)
                    node.addLine(line);
            }
            return count;
        }
    }

    /// <summary>A HIPS project folder and its lines (CarisLine).</summary>
    public class CarisProject : ENMSelectable
    {
        public readonly string Directory;

        public CarisProject(string directory)
        {
            Directory = directory;
            EModel.Name = Path.GetFileName(directory);
        }

        internal void addLine(string lineDirectory)
        {
            if (getSelectables<CarisLine>().Any(l => l.Directory == lineDirectory))
                return;
            AddChild(new CarisLine(lineDirectory, lineDirectory.Substring(Directory.Length).TrimStart('\\', '/')));
        }
    }

    /// <summary>A HIPS line: its folder, read as the DTM source "hips://" + folder.</summary>
    public class CarisLine : ENMSelectable
    {
        public readonly string Directory;

        public CarisLine(string directory, string name)
        {
            Directory = directory;
            EModel.Name = name;
        }
    }
}
