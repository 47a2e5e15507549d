/*
 * Registers a Program instance as the startup program, then passes the command-line arguments to
 * the CLI runner; the overrides supply the application type, plugin assemblies and project file
 * extension.
 */
using System.Collections.Generic;
using System.Reflection;

namespace NMCLI
{
    class Program : NaviModel.RenriNixApplication
    {
        static void Main(string[] args)
        {
            NaviModel.GlobalSingleton.SetStartupProgram(new Program());

            NaviModel.CLIRun.execute(args);
        }



        public override NaviModel.ApplicationType GetApplicationType()
        {
            return NaviModel.ApplicationType.NMCli;
        }

        public override List<Assembly> PluginAssemblies()
        {
            // The plugin list has one entry, the assembly that defines FastCompilePluginHook.
            return new List<Assembly> { typeof(NaviModel.FastCompilePluginHook).Assembly };
        }

        public override string GetProjectExtension()
        {
            return ".nmp";
        }
    }
}
