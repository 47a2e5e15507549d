/*
 * Installs handlers on PluginActions: three outline-creation actions, plus the range-bearing
 * measurement tool's start action and its running-state query.
 */
using System;
using Alvetro.MGeodesy;

namespace NaviModel
{
    public static class FastCompilePluginHook
    {
        public static void wireup()
        {
            PluginActions.onCreateOutlineOfFiles = new Action<Alvetro.Common.DTM.NaviModelBaseDB, SimpleGeodesy>(NaviModel.Outline.CreateOutlineOfFiles_UI.onCreateOutlineOfFiles);
            PluginActions.onCreateOutlineOfFile = new Action<DBSurveyFile, SimpleGeodesy>(NaviModel.Outline.CreateOutlineOfFile_UI.onCreateOutlineOfFile);
            PluginActions.onCreateOutline = new Action<DBSurvey>(NaviModel.Outline.CreateOutlineOfDTM_UI.onCreateOutline);
            PluginActions.onRbMeasure = new Action(NaviModel.RangeBearingTool.RangeBearingMeasure.s_onrbmeasure);
            // The query is bound as a Func so callers can read whether a range-bearing measurement
            // is active.
            PluginActions.isRbMeasureRunning = new Func<bool>(NaviModel.RangeBearingTool.RangeBearingMeasure.isRbMeasureRunning);
        }

    }
}
