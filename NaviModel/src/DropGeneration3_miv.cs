/*
 * Finds every public method named _GetDropActions on the plugin assemblies' types and on the types
 * of DataModel's assembly. It invokes each one with a shared DropInfo and DropActions so that each
 * can register actions, then executes them. execute returns true only if some action was
 * registered and, after Execute, every dropped file's name is covered by a remaining action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvetro.Utils;

namespace NaviModel
{
    public class DropGeneration3_miv
    {
        private string[] vFiles;
        private bool userDrop;

        public DropGeneration3_miv(string[] vFiles, bool userDrop)
        {
            this.vFiles = vFiles;
            this.userDrop = userDrop;
        }

        public bool execute()
        {
            // The same list goes into the DropInfo and into the final handled check.
            var files = vFiles.Select(x => new EFileInfo {fn = x}).ToList();
            var meths = new List<MethodInfo>();
            foreach (var type in gettypes())
            {
                // GetMethods without binding flags returns public static and instance methods,
                // inherited ones included.
                var mis = type.GetMethods();
                foreach (var mi in mis)
                {
                    if (mi.Name != "_GetDropActions")
                    {
                        continue;
                    }

                    meths.Add(mi);
                }
            }

            var dropActions = collectActions(meths, new DropInfo(files, userDrop));
            if (dropActions.HasActions())
            {
                RobotDiagnostics.log("H4361", "Dropping");
                dropActions.Execute();
                return dropActions.AllFilesHandled(files);
            }

            return false;
        }

        private static List<Type> gettypes()
        {
            var res = new List<Type>();
            var loadedAssemblyTypes = GlobalSingleton.RenriNixApplication.PluginAssemblies()
                .SelectMany(x => x.GetTypesSafe()).ToList();
            res.AddRange(loadedAssemblyTypes);
            // DataModel's assembly is added after the plugin types, so its handlers register after
            // the plugins' handlers.
            res.AddRange(typeof(DataModel).Assembly.GetTypesSafe());
            return res;
        }

        private static DropActions collectActions(List<MethodInfo> dropMethods, DropInfo di)
        {
            var ret = new DropActions();
            foreach (var mi in dropMethods)
            {
                // The null target means each method is called as static, and the argument array
                // fixes the signature to (DropInfo, DropActions).
                mi.Invoke(null, new object[] {di, ret});
            }

            return ret;
        }
    }
}
