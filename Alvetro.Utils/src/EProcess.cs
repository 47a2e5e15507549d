using System.Diagnostics;

namespace Alvetro.Utils
{
    /// <summary>
    /// The program's way of starting other programs, documents and web pages (Process.Start and
    /// StartInfo as in System.Diagnostics).
    /// </summary>
    public class EProcess : Process
    {
    }
}
