namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// The live "snake" drawn behind the camera: a track of the poses since the latest keyframe,
    /// cleared and restarted by its owner at each new keyframe.
    /// </summary>
    public class SnakeTrack : ETrack
    {
    }
}
