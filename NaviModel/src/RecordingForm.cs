namespace NaviModel
{
    /// <summary>
    /// The test menu's "New Feature Recording" window: the screen recording panel of the camera paths
    /// (CameraPathManager.RecordingPanel: start, stop and cancel, full window or 3D view only) in a window of
    /// its own. Closing it cancels a running recording, as the panel's window does.
    /// </summary>
    public class RecordingForm : SelroNor.AutoForm
    {
        public RecordingForm() : base(new ProjectTree.CameraPathManager.RecordingPanel(), "Recording", 300, false, null, null, 600)
        {
            onCancelClick = h => GlobalSingleton.DataModel.stopRecording(false);
        }
    }
}
