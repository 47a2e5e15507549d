/*
 * Declares handling of external command-line arguments, returning a bool result.
 */
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

}
