/*
 * Holds three fixed name strings; being static readonly, they are set once on first use and cannot
 * be reassigned.
 */
namespace IxbeLia.Dto.Communication
{
    public static class QueuesNames
    {
        public static readonly string NodeReadRequestsQueue = "nodereadrequestsqueue";
        public static readonly string NodeModifyRequestsQueue = "nodemodifyrequestsqueue";
        public static readonly string NodeUpdatedBroadCastQueue = "nodeupdatebroadcastqueue";
    }
}
