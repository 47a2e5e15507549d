/*
 * Contract for launching and monitoring external processes, either with a status flag or with
 * cancellation, and for logging messages.
 */
using Alvetro.Utils;
using System;
using System.Threading;

namespace PhotogrammetryUtils
{
    public interface ExecutionPlatform
    {
        void MonitorProcess(EProcess p, ref bool processStatus, Action loopAction);
        void MonitorProcess(EProcess p, CancellationToken cancellationToken, Action cb);
        void SetupAndRunProcess(EProcess p, string exeFullPath, string args);
        void LogMessage(string info);
    }
}
