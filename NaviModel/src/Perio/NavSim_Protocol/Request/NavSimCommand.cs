/*
 * Request commands Add, Remove and Edit, numbered 0, 1 and 2 by declaration order.
 */
namespace NaviModel.Perio.NavSim_Protocol.Request
{
    public enum NavSimCommand
    {
        Add,
        Remove,
        Edit
    }
}
