/*
 * Contract that receives INS offsets as an INSOffsetENU through SetINSOffset.
 */
namespace NaviModel.Photogrammetry
{
    public interface IYAMLWriter
    {
        void SetINSOffset(NavDataProvider.INSOffsetENU offsets);
    }
}
