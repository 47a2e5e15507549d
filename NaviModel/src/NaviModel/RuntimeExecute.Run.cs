using System;
using System.CodeDom.Compiler;
using System.Linq;
using Microsoft.CSharp;

namespace NaviModel
{
    public static partial class RuntimeExecute
    {
        /// <summary>
        /// Evaluates C# expressions typed in the debug console (separated by ',', e.g.
        /// "GlobalSingleton.DataModel.GetSelectedItem()") against the running program and returns their values.
        /// The code is compiled with every assembly the program has loaded; compile errors are thrown.
        /// </summary>
        public static object[] run(string code)
        {
            string source = "using System; using System.Linq; using System.Collections.Generic; using NaviModel;\n" +
                            "public static class RuntimeExecuteSnippet { public static object[] Run() { return new object[] { " + code + " }; } }";
            var parameters = new CompilerParameters { GenerateInMemory = true };
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)))
                parameters.ReferencedAssemblies.Add(assembly.Location);
            using (var provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, source);
                if (results.Errors.HasErrors)
                    throw new InvalidOperationException(string.Join("\n", results.Errors.Cast<CompilerError>().Select(e => e.ErrorText)));
                return (object[])results.CompiledAssembly.GetType("RuntimeExecuteSnippet").GetMethod("Run").Invoke(null, null);
            }
        }
    }
}
