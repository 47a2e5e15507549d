using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    /// <summary>
    /// A route made by the route managers (mission plan, runlines): a digitized line through the
    /// given points (cm) that the exclusion route manager follows. It reports a change of its
    /// points and its removal. Max3DLength is the greatest 3D length (m) of one of its segments.
    /// </summary>
    public class Route3D : EDigitizedLine, IChangeableRoute
    {
        public readonly double Max3DLength;

        public event EventHandler<IChangeableRoute> OnRouteChanged;
        public event EventHandler<IChangeableRoute> OnRouteRemoved;

        public Route3D(IList<EVector3D> points_cm, double max3DLength) : base(Types.None, points_cm)
        {
            Max3DLength = max3DLength;
        }

        public Guid GetGuid()
        {
            return GUID;
        }

        public IList<EVector3D> GetRoutePoints()
        {
            return getPolylineCollectionLine();
        }

        public void SetOG_DEBUG()
        {
            EModel.Name += " (OG)";
        }

        public override bool OnTimer(int ticks)
        {
            // Any change of the points (count or a coordinate) is reported once.
            int hash = m_vPointList_cm.Count;
            foreach (var p in m_vPointList_cm)
                hash = hash * 31 + p.GetHashCode();
            if (DirtyCheck.begin(this, "Route3D").add(hash).isDirty())
                OnRouteChanged?.Invoke(this, this);
            return base.OnTimer(ticks);
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            OnRouteRemoved?.Invoke(this, this);
        }
    }
}
