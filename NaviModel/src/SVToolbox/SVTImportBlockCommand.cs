/*
 * Imports one file as a labelled block into the survey held by a shared result container. The
 * import task is created from the container's database and geodesy when the command is
 * constructed. Execute runs the file import into the container's commit map and blocks until it
 * finishes. GetResult echoes the block's inputs, not the import's outcome.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.DBIO;
using Alvetro.Common.Utils;
using Alvetro.DBIO.Filtering;

namespace NaviModel.SVToolbox
{
    class SVTImportBlockCommand : SVTAbstractCommand
    {
        private readonly string _blockLabel;
        private readonly EFileInfo _fileInfo;
        private readonly ImportOptions _options;
        private readonly SourceTransform _sourceTransform;
        private SVTCommandResultContainer _cmdContainer;
        private DBSurveyImportFileTask _fileImportTask;
        private readonly List<ScanFilterBase> _filterList;

        /// <summary>
        /// The command label comes from the file name, for example "Importing block " followed by
        /// fileInfo.fn.
        /// </summary>
        public SVTImportBlockCommand(string blockLabel, EFileInfo fileInfo, ImportOptions options, List<ScanFilterBase> filterList, SourceTransform sourceTransform, SVTCommandResultContainer cmdContainer) : base("Importing block " + fileInfo.fn)
        {
            _cmdContainer = cmdContainer;

            // Because the task is built here, the container's Survey and Geodesy must already be
            // set when the command is created, not only when it runs.
            _fileImportTask = new DBSurveyImportFileTask(_cmdContainer.Survey.tree.db, fileInfo.fn, _cmdContainer.Geodesy, options, filterList);
            _blockLabel = blockLabel;
            _fileInfo = fileInfo;
            _sourceTransform = sourceTransform;
            _filterList = filterList;
            _options = options;
        }

        public override void Execute(progressCallback cb)
        {
            // Waiting keeps the worker busy until the import is done. The handler's completion
            // callback therefore fires only after the file has been written to the commit map.
            _fileImportTask.AddFile(_cmdContainer.CommitMap, _fileInfo.fn, _sourceTransform, _cmdContainer.LogMessageHandler, cb).Wait();
        }

        public override object GetResult()
        {
            return new SVTImportBlockCommandResult(_blockLabel, _fileInfo, _options, _filterList);
        }
    }
}
