/*
 * Enumerations naming products, bundles and product brandings. Bundle members carry Description
 * attributes whose text can be read through System.ComponentModel in place of the member name.
 */
using Alvetro.Utils.Annotations;
using System.ComponentModel;

namespace Alvetro.Utils.AboutBox
{
    public enum Product
    {
        Unknown,
        NaviPac,
        NaviModel,
        NaviEdit,
        NaviScan,
        NaviPlot,
        WFM,
        NaviCat,
        DiscoveryPoweredbyNaviSuite,
        Helmsman
    }

    public enum Bundle
    {
        /// <summary>
        /// None is 0 and has no Description attribute, so reading a description for it finds none.
        /// </summary>
        None,
        [Description("NaviSuite Kuda Pro")]
        KudaPro,
        [Description("NaviSuite Kuda Core")]
        KudaCore,
        [Description("NaviSuite Nardoa")]
        Nardoa,
        [Description("NaviSuite Mobula")]
        Mobula,
        [Description("NaviSuite Mobula Core")]
        MobulaCore,
        [Description("NaviSuite Mobula Sonar")]
        MobulaSonar,
        [Description("NaviSuite Mobula Pro")]
        MobulaPro,
        [Description("NaviSuite Uca")]
        Uca
    }

    public enum ProductBranding
    {
        /// <summary>
        /// Uninitialized is 0, the default of an unassigned field, so it stays distinct from an
        /// explicit None, which is 1.
        /// </summary>
        Uninitialized,
        None,
        ScanFish,
        QuickStitch,
        Uca,
        Hydas
    }
}
