/*
 * Declares an empty internal class with no members or behavior.
 */
namespace NaviModel
{
    class NaviPacSupervisor
    {

    }
}
