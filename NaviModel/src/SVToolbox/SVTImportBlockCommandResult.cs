/*
 * Records which file was imported under which block label, with the options and filters used. The
 * constructor stores each reference as given, so later changes to the filter list or options are
 * visible through this result.
 */
using System.Collections.Generic;
using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;

namespace NaviModel.SVToolbox
{
    public class SVTImportBlockCommandResult
    {
        private string _blockLabel;
        private EFileInfo _fileInfo;
        private ImportOptions _importOptions;
        private List<ScanFilterBase> _filterList;

        public SVTImportBlockCommandResult(string blockLabel, EFileInfo fileInfo, ImportOptions importOptions, List<ScanFilterBase> filterList)
        {
            _blockLabel = blockLabel;
            _fileInfo = fileInfo;
            _filterList = filterList;
            _importOptions = importOptions;
        }

        public string BlockLabel
        {
            get { return _blockLabel; }
        }
        public EFileInfo FileInfo
        {
            get { return _fileInfo; }
        }
        public ImportOptions ImportOptions
        {
            get { return _importOptions; }
        }
        public List<ScanFilterBase> FilterList
        {
            get { return _filterList;
        }
    }
}
}
