/*
 * A Buoy subtype whose constructor fixes BuoyType to Virtual; everything else comes from Buoy.
 */
using System;

namespace NaviModel.Perio.Buoy_Information.Virtual_Buoy_Information
{
    internal class VirtualBuoy : Buoy
    {
        public VirtualBuoy(Guid groupId, BuoySettings settings, PerioManager manager) : base(groupId, settings, manager)
        {
            BuoyType = BuoyType.Virtual;
        }
    }
}
