/*
 * Undocking steps, each tagged with a FriendlyName attribute giving its display text.
 */
using static Alvetro.Utils.Extensions;

namespace NaviModel
{
    internal enum UndockingState
    {
        [FriendlyName("Undocking 1")]
        Undocking1 = 0,
        [FriendlyName("Undocking 2")]
        Undocking2 = 1,
    }
}
