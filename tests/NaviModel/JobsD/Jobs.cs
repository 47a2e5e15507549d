using System.IO;
using Tests.NaviModelProgram;

namespace Tests.JobsD
{
    // Steps of the D/E/G job tests beside the main window's own: an input file.
    static class Jobs
    {
        public static string File(string name, string text)
        {
            string fn = Path.Combine(MainWindow.Dir(), name);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }
    }
}
