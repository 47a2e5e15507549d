/*
 * Wraps perimeter finding as a toolbox command. Execute builds an OverlapItem from the selected
 * survey database and file, reporting progress through the callback. GetResult wraps that item,
 * which is null if Execute has not run.
 */
using System;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public class SVTFindPerimeterCommand : SVTAbstractCommand
    {
        private NaviModelBaseDB _surveySelected;
        private DBSurveyFile _surveyFile;
        private IOverlapItem _overlapItem;

        public SVTFindPerimeterCommand(string cmdName, NaviModelBaseDB surveySelected, DBSurveyFile surveyFile) : base(cmdName)
        {
            _surveySelected = surveySelected;
            _surveyFile = surveyFile;
        }

        public override void Execute(progressCallback cb)
        {
            _overlapItem = new OverlapItem(_surveySelected, _surveyFile, cb);
        }

        public override Object GetResult()
        {
            return new SVTFindPerimeterCommandResult(_overlapItem);
        }
    }
}
