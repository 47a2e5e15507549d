using System;
using System.Linq;
using System.Reflection;

[assembly: AssemblyVersion("4.13.0.0")]
[assembly: AssemblyFileVersion("4.13.0.0")]
[assembly: AssemblyProduct("NaviModel")]

namespace Tests
{
    /// <summary>
    /// Runs the [Fact] methods of the test classes whose namespace is the first argument, from Tests.dll beside it,
    /// one after the other on this thread; prints each result and the xunit-like totals that tests/run.sh reads.
    /// </summary>
    static class ProgramRunner
    {
        static int Main(string[] args)
        {
            var tests = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.dll"));
            int passed = 0, failed = 0;
            foreach (var type in tests.GetTypes().Where(t => t.Namespace == args[0] && !t.IsAbstract).OrderBy(t => t.Name))
                foreach (var m in type.GetMethods().Where(m => m.GetCustomAttributes().Any(a => a.GetType().Name == "FactAttribute") && (args.Length < 2 || m.Name == args[1] || type.Name == args[1])))
                {
                    try
                    {
                        m.Invoke(Activator.CreateInstance(type), null);
                        passed++;
                        Console.WriteLine("  Passed " + type.FullName + "." + m.Name);
                    }
                    catch (TargetInvocationException e)
                    {
                        failed++;
                        Console.WriteLine("  [FAIL] " + type.FullName + "." + m.Name + "\n  Error Message:\n" + e.InnerException);
                    }
                }
            Console.WriteLine((failed == 0 ? "Passed!" : "Failed!") + "  - Failed: " + failed + ", Passed: " + passed + ",");
            Console.Out.Flush();
            // The program's peers and devices leave threads running (as the program's own exit path would end
            // them): the process ends here, at once.
            _exit(failed == 0 ? 0 : 1);
            return 0;
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern void _exit(int status);
    }
}
