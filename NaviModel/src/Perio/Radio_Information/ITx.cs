/*
 * Contract for a transmitting side that holds buoys keyed by Guid. Add, edit and delete each
 * return an ActionResult, while HasBuoyId and GetBuoyIds report the ids it holds. The internal
 * count is read-only, the external count is settable, and instances compare through IEquatable.
 */
using System;
using System.Collections.Generic;
using NaviModel.Perio.Buoy_Information;

namespace NaviModel.Perio.Radio_Information
{
    internal interface ITx : IEquatable<ITx>
    {
        Guid Id { get; set; }
        ConnectionState ConnectionState { get; }
        string Name { get; }
        bool IsFlushable { get; set; }
        int InternalBuoyCount { get; }
        int ExternalBuoyCount { get; set; }
        ActionResult AddBuoy(IBuoy buoy);
        ActionResult EditBuoy(BuoySettings newSettings);
        ActionResult DeleteBuoy(Guid buoyId);
        List<Guid> GetBuoyIds();
        bool HasBuoyId(Guid buoyId);
        bool IsOpen();
        void Flush();
    }
}
