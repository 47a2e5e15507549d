/*
 * Bundles a group's buoy and radio maps with delegates into the group's operations, so an
 * IActionHandler reaches the group through this one object. Owner is the group itself and is sent
 * with most registered cluster changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Channel_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information
{
    /// <summary>
    /// A parameter object, used to pass references of a group
    /// to a <see cref="GroupAction"/>.
    /// </summary>
    internal class GroupUtility
    {
        //------------------------------------------------------------------
        public ConcurrentDictionary<Guid, IRadio> Radios;

        public ConcurrentDictionary<Guid, IBuoy> Buoys;

        /// <summary>
        /// Returns whether the batch of cluster changes was registered; the handlers here only log
        /// or ignore that result.
        /// </summary>
        public Func<List<ClusterChangeObject>, bool> RegisterChanges;

        public Func<Guid, ITx, ActionResult> DeleteBuoyFromTx;

        public Func<ClusterChangeObject, bool> RegisterChange;

        public Func<Guid, ChannelSettings> GetChannelSettings;

        /// <summary>
        /// Can return null when no transmitter is operational; AddBuoyHandler checks for that.
        /// </summary>
        public Func<ITx> GetLeastLoadOperationalTxRadio;
        
        public Func<Guid, ITx> GetTxWithBuoyId;

        public Func<Guid, bool> BuoyOnAnyTx;

        public Func<Guid, FreeResultType> FreeChannelSettings;
        
        public Func<ITx, List<IBuoy>> GetBuoysOnTx;

        public Action<Guid, Guid> DeleteBuoyFromGroupWithRadioInternal;

        public Action<SlotSettings> UpdateChannelSettings;

        public Action<Guid> DeleteBuoyFromGroupInternal;
        
        public Action<Guid> DeleteRadioInternal;

        public PerioManager PerioManager;
        //------------------------------------------------------------------

        public Group Owner;
    }
}
