using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Alvetro.Utils.WPF.Windows
{
    /// <summary>
    /// Loads WPF in the background while the main window starts, so the first WPF window the user opens
    /// does not wait for it. Where WPF is missing (Mono) the background load fails and nothing else changes.
    /// </summary>
    public static class PreLoader
    {
        public static void PreLoad()
        {
            Task.Run(() => Load());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Load()
        {
            RuntimeHelpers.RunClassConstructor(typeof(System.Windows.Window).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(System.Windows.Application).TypeHandle);
        }
    }
}
