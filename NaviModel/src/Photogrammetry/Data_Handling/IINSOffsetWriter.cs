/*
 * Contract with a parameterless void Write, so anything written comes from the implementer's own
 * state.
 */
namespace NaviModel.Photogrammetry.Data_Handling
{
    public interface IINSOffsetWriter
    {
        void Write();
    }
}
