/*
 * Declares the view contract for a side-scan sonar target classifier: properties that a presenter
 * reads and writes for the selected target, its image and comments, plus the enum of tool modes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NaviModel.Event;
using NaviModel.SideScanSonar.SSSClassifierTool.Presenter;
using SelroNor;

namespace NaviModel.SideScanSonar.SSSClassifierTool.View
{
    public interface ISssClassifierToolView
    {
        string TargetName { get; set; }
        Guid TargetGuid { get; set; }
        double TargetLength { get; set; }
        double TargetWidth { get; set; }
        double TargetHeight { get; set; }
        int TargetSccl { get; set; }
        float TargetOrientation { get; set; }

        string Comments { get; set; }

        List<int> ScclList { get; set; }

        bool ToolFirstClick { get; set; }
        Bitmap EventImage { get; set; }

        SssToolBoxMode CurrentToolBoxMode { get; set; }

        WaterfallEvent SelectedEvent { get; set; }

        EDockForm EDockForm { get; }

        /// <summary>
        /// Write-only, so an implementing view can be handed its presenter but nothing can read it
        /// back through this interface.
        /// </summary>
        SssClassifierToolPresenter Presenter
        {
            set;
        }



    }


    public enum SssToolBoxMode
    {
        Length,
        Width,
        Height,
        Center,
        None
    }
}
