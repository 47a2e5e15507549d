/*
 * View contract for the aligner window. It has settable cancel and preview texts, events for
 * cancel, preview, load, export, close and the scaling checkbox, and read-only scaling, SelectMode
 * and EditStyle values. It also exposes source and target names, a help text and two
 * DataGridViews, and it can be shown in a DockPanel or closed.
 */
using System;
using System.Windows.Forms;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public interface IAlignView
    {
        string CancelText { get; set; }
        event EventHandler Cancel_click;
        string PreviewText { get; set; }
        event EventHandler Preview_click;

        event EventHandler OnCloseForm;
        event EventHandler OnLoadClick;
        event EventHandler OnExportClick;
        bool Scaling_bool { get; }
        event EventHandler Scaling_checkBox;
        SelectMode SelectMode { get; }
        string srcName { get; set; }
        string tgtName { get; set; }
        EditStyle EditStyle { get; }
        string HelpBox { get; set; }
        DataGridView target_grid { get; set; }
        DataGridView source_grid { get; set; }
        void Show(WeifenLuo.WinFormsUI.Docking.DockPanel d);
        void Close();

    }
}
