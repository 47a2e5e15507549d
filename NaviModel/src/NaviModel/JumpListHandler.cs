using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Shell;

namespace NaviModel
{
    /// <summary>
    /// The Windows taskbar jump list of the program: its recent projects, each opening the program with that
    /// project. Where there is no taskbar to hand the list to (no WPF shell, as under Mono) nothing is shown.
    /// </summary>
    public static class JumpListHandler
    {
        public static void createList(List<string> recentProjects)
        {
            try
            {
                apply(recentProjects);
            }
            catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException || e is MissingMemberException || e is PlatformNotSupportedException || e is NotImplementedException)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void apply(List<string> recentProjects)
        {
            var list = new JumpList();
            foreach (var project in recentProjects)
            {
                list.JumpItems.Add(new JumpTask
                {
                    Title = Path.GetFileNameWithoutExtension(project),
                    Description = project,
                    ApplicationPath = System.Windows.Forms.Application.ExecutablePath,
                    Arguments = "\"" + project + "\"",
                    CustomCategory = "Recent projects"
                });
            }
            list.Apply();
        }
    }
}
