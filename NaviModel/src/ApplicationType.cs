/*
 * Identifies which application is running. Explicit numbers fix each member's integer value,
 * whatever order the members are declared in.
 */
namespace NaviModel
{
    public enum ApplicationType
    {
        NaviModelProducer = 0,
        NaviModelAnalyser = 1,
        NaviModelViewer = 2,
        Helmsman = 3,
        QuickStitch = 4,
        Uca = 5,
        NMCli = 6,
        Mobula = 7,
        NaviPac = 8,
        NaviEdit = 9,
        NaviScan = 10,
        NaviCat = 11,
        Perio = 12,
        Kuda = 13,
        KudaCore = 14,
        DiscoveryPoweredbyNaviSuite = 15,
        Demo = 16,
        NaviCom = 17,
        ONLINE = 18,
    }
}
