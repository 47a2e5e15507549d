/*
 * Factory contract whose parameterless Create returns an ICameraFeedForm.
 */
namespace NaviModel.Photogrammetry.Interface
{
    public interface ICameraFeedFormFactory
    {
        ICameraFeedForm Create();
    }
}
