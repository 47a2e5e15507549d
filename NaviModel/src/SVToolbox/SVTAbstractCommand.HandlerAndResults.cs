/*
 * Runs a batch of SVToolbox commands through the global command manager and gathers their results
 * for one callback. SVTCommandHandler registers each command, attaches a completion handler to it,
 * and counts down as the commands finish. The last handler to finish passes the collected results
 * to the caller's action. SVTCommandResultContainer holds the survey, geodesy, commit map, options
 * and filters that the import block commands read while they run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using NaviModel;
using Alvetro.DBIO;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.SVToolbox.GST;

namespace NaviModel.SVToolbox
{
    /// <summary>
    /// SVToolbox Command Class
    /// <code>
    /// Intended to aid the use of the CommandManager with the GUI. Don't forget to include "using NaviModel;"
    /// </code>
    /// </summary>
    public class SVTCommandHandler
    {
        private readonly int _priority = 1;
        /// <summary>
        /// The caller owns this list, and Execute reads it on every call. Changing it while a batch
        /// is running makes the count disagree with the handlers that are registered.
        /// </summary>
        private readonly List<SVTAbstractCommand> _jobList;
        /// <summary>
        /// Shared by every completion handler and passed to the callback as the same instance, not
        /// a copy. Execute clears it at the start of each batch.
        /// </summary>
        private readonly List<object> _jobResultList;
        private readonly string _jobName;
        /// <summary>
        /// Counts jobs that are queued and not yet completed; it is set when the jobs are queued and goes
        /// down when a completion handler runs.
        /// </summary>
        private int resultCounter;
        private Action<bool, List<object>> _jobsProcessedAction;

        public SVTCommandHandler(string jobName, List<SVTAbstractCommand> jobList, Action<bool, List<object>> jobsProcessedAction)
        {
            _jobName = jobName;
            _jobList = jobList;
            _jobResultList = new List<object>();
            _jobsProcessedAction = jobsProcessedAction;
        }

        public SVTCommandHandler(string jobName, int priority, List<SVTAbstractCommand> jobList, Action<bool, List<object>> jobsProcessedAction) : this(jobName, jobList, jobsProcessedAction)
        {
            _priority = priority;
        }

        /// <summary>
        /// With an empty job list the callback fires here. The counter is then set to zero and the
        /// loop does nothing, so the callback fires exactly once. The flag is always true, because
        /// a list count is never negative.
        /// </summary>
        public void Execute()
        {
            if (_jobList.Count <= 0)
            {
                OnCommandsCompleted(_jobResultList.Count >= 0, _jobResultList);
            }

            _jobResultList.Clear();
            // The counter must be set before any command is registered. Otherwise a command that
            // finishes early could decrement the count from its old value.
            resultCounter = _jobList.Count;

            foreach (SVTAbstractCommand svtCommand in _jobList)
            {
                RunAbstractCommand(svtCommand);
            }
        }

        private Command RunAbstractCommand(SVTAbstractCommand cmd)
        {
            // The command manager is given wRunCommand as the work to do and the command as its
            // object. The completion handler below reads the command back from the worker thread's
            // executeObject.
            Command newCommand = GlobalSingleton.CmdManager.Add(cmd.Label, new simpleCommand(wRunCommand), cmd);
            newCommand.CommandCompleted += (Command command, object obj) =>
            {
                SVTAbstractCommand svtAbstractCommand = ((ECmdManager.simpleWorkerThread)command).executeObject as SVTAbstractCommand;
                // If the command cannot be read back, or GetResult returns null, nothing is added
                // but the counter still goes down. The list can therefore hold fewer entries than
                // there are jobs, and entries arrive in completion order, not job order.
                object result = svtAbstractCommand?.GetResult();
                if (result != null)
                {
                    lock (_jobResultList)
                        _jobResultList.Add(result);
                }

                // Completion handlers may run on different threads, so the count is decremented
                // atomically; the last job to complete fires the callback.
                if (Interlocked.Decrement(ref resultCounter) == 0)
                {
                    OnCommandsCompleted(_jobResultList.Count >= 0, _jobResultList);
                }
            };

            return newCommand;
        }

        private void OnCommandsCompleted(bool commandsExecutedSuccessfully, List<object> resultsList)
        {
            _jobsProcessedAction.Invoke(commandsExecutedSuccessfully, resultsList);
        }

        /// <summary>
        /// The worker calls this with the object registered in RunAbstractCommand. The cast fails
        /// if that object is not an SVTAbstractCommand.
        /// </summary>
        private void wRunCommand(object obj, progressCallback cb)
        {
            ((SVTAbstractCommand)obj).Execute(cb);
        }
    }

    /// <summary>
    /// Shared context for one import batch. SVTImportBlockCommand reads Survey, Geodesy, CommitMap
    /// and LogMessageHandler from it, both when it is constructed and when it executes.
    /// </summary>
    public class SVTCommandResultContainer
    {
        private List<EFileInfo> _fileInfoList;
        private List<string> _blockLabelList;
        private commitMapData _commitMap;
        private DBSurvey _survey;
        private SimpleGeodesy _geodesy;
        private Action<string, bool> _logMessageHandler;
        private ImportOptions _options;
        private List<Alvetro.DBIO.Filtering.ScanFilterBase> _filters;

        public List<SVTImportBlockCommandResult> SVTImportBlockCommandResultList = new List<SVTImportBlockCommandResult>();
        public List<SVTBuildSurfacesCommandResult> SVTBuildSurfaceCommandResultList = new List<SVTBuildSurfacesCommandResult>();
        public List<SVTFindPerimeterCommandResult> SVTFindPerimeterCommandResultList = new List<SVTFindPerimeterCommandResult>();

        #region Constructor(s)
        public SVTCommandResultContainer(ImportOptions options, List<Alvetro.DBIO.Filtering.ScanFilterBase> filters, List<EFileInfo> fileInfoList, List<string> blockLabelList, DBSurvey survey, SimpleGeodesy geodesy, Action<string, bool> logMessageHandler)
        {
            _options = options;
            _filters = filters;
            _fileInfoList = fileInfoList;
            _blockLabelList = blockLabelList;
            // The commit map is built from the survey's database, so survey must be non-null with
            // a loaded tree.
            _commitMap = new commitMapData(survey.tree.db);
            _survey = survey;
            _geodesy = geodesy;
            _logMessageHandler = logMessageHandler;

            Abort = false;
        }
        #endregion

        #region Getters/setters
        public bool Abort { get; set; }
        public ImportOptions ImportOptions
        {
            get { return _options; }
        }
        public List<Alvetro.DBIO.Filtering.ScanFilterBase> ImportFilters
        {
            get { return _filters; }
        }
        public List<EFileInfo> FileInfoList
        {
            get { return _fileInfoList; }
        }
        public List<string> BlockLabelList
        {
            get { return _blockLabelList; }
        }
        public commitMapData CommitMap
        {
            get { return _commitMap; }
        }
        public DBSurvey Survey
        {
            get { return _survey; }
        }
        public SimpleGeodesy Geodesy
        {
            get { return _geodesy; }
        }
        public Action<string, bool> LogMessageHandler
        {
            get { return _logMessageHandler; }
        }
        #endregion

    }
}
