using static Alvetro.Utils.Extensions;

namespace NaviModel.DeepLearning
{
    /// <summary>
    /// States what should happen to an edge.
    /// </summary>
    public enum DlEdge
    {
        Start, Stop, PosMid, NegMid
    }

    /// <summary>
    /// Kinds of nodes in the deep learning class tree.
    /// </summary>
    public enum DlTreeType
    {
        eventType,
        dlClassType
    }

    /// <summary>
    /// States what should happen after DlModelSetup completed.
    /// </summary>
    public enum DlSetupAction
    {
        Apply, ApplyAndRun, Cancel
    }

    /// <summary>
    /// The form the deep learning setup was opened from.
    /// </summary>
    public enum DlContext
    {
        MainForm, AddEvent, EditEvent, Dialog
    }
}
