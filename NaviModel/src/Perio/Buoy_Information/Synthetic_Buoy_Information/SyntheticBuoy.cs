/*
 * A Buoy subtype whose constructor fixes BuoyType to Synthetic; everything else comes from Buoy.
 */
using System;

namespace NaviModel.Perio.Buoy_Information.Synthetic_Buoy_Information
{
    internal class SyntheticBuoy : Buoy
    {
        public SyntheticBuoy(Guid groupId, BuoySettings settings, PerioManager manager) : base(groupId, settings, manager)
        {
            BuoyType = BuoyType.Synthetic;
        }
    }
}
