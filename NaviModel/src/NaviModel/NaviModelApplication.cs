using System;
using System.Collections.Generic;
using System.Reflection;

namespace NaviModel
{
    /// <summary>
    /// The start of NaviModel.exe: the hooks of the NaviModel tool, handed to Program.Main, which
    /// checks the licence for this application type before the main window opens.
    /// </summary>
    public class NaviModelApplication : RenriNixApplication
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Program.Main(args, new NaviModelApplication());
        }

        public override ApplicationType GetApplicationType()
        {
            return ApplicationType.NaviModelProducer;
        }

        /// <summary>
        /// This assembly holds the plugin hooks (FastCompilePluginHook) that Program.Main wires up.
        /// </summary>
        public override List<Assembly> PluginAssemblies()
        {
            return new List<Assembly> { typeof(FastCompilePluginHook).Assembly };
        }

        public override string GetProjectExtension()
        {
            return ".nmp";
        }
    }
}
