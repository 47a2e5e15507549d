/*
 * Joins the offset reader and writer contracts and adds a settable INSOffsetENU Offset.
 */
namespace NaviModel.Photogrammetry.Data_Handling
{
    public interface IINSDataHandler : IINSOffsetReader, IINSOffsetWriter
    {
        NavDataProvider.INSOffsetENU Offset { get; set; }
    }
}
