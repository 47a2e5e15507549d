/*
 * Contract whose parameterless Read returns an INSOffsetENU.
 */
namespace NaviModel.Photogrammetry.Data_Handling
{
    public interface IINSOffsetReader
    {
        NavDataProvider.INSOffsetENU Read();
    }
}
