using System.Collections.Generic;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.GeoFences.ConfinementZones
{
    /// <summary>
    /// A zone its vessel must stay inside, the counterpart of an exclusion zone: the outline of a
    /// host object (cm). When the confined vessel leaves it, a warning is raised once and the
    /// zone shows a red bulb until the vessel is back inside. Without a vessel or an outline the
    /// vessel counts as inside.
    /// </summary>
    public abstract class ConfinementZone : ENMSelectable
    {
        protected NMReference<Vessel> _vesselRef = new NMReference<Vessel>();
        protected NMReference<ENMSelectable> _hostRef = new NMReference<ENMSelectable>();
        private bool _outside;

        protected ConfinementZone()
        {
        }

        protected ConfinementZone(ENMSelectable host)
        {
            _hostRef.Target = host;
            EModel.Name = (host?.EModel.Name ?? "") + " Confinement Zone";
        }

        public static string s_GetMenuName()
        {
            return "Confinement Zone";
        }

        public Vessel ConfinedVessel
        {
            get => _vesselRef.Target;
            set => _vesselRef.Target = value;
        }

        public ENMSelectable Host => _hostRef.Target;

        /// <summary>The zone's outline in cm; null while the host gives none.</summary>
        protected abstract List<EVector2D> GetBoundary_cm();

        public bool IsVesselInside()
        {
            var boundary = GetBoundary_cm();
            var position = ConfinedVessel?.GetCenterPositionENZ_cm();
            if (boundary == null || boundary.Count < 3 || (object)position == null)
                return true;
            return new EPolygon2D(boundary).pointInside(position.x, position.y);
        }

        public override bool OnTimer(int ticks)
        {
            bool outside = !IsVesselInside();
            if (outside && !_outside)
                AlertAbout.Warning("ConfinementZone_" + GUID, $"{ConfinedVessel?.GetLabel()} has left {EModel.Name}");
            if (outside != _outside)
            {
                _outside = outside;
                Refresh(this);
            }
            return base.OnTimer(ticks);
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (ConfinedVessel != null)
                tni.status_bulps.Add(!_outside, "Vessel inside", "Vessel outside");
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Vessel", _vesselRef, "The vessel kept inside the zone");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_vesselRef, "Vessel");
            ser.SerializeReference(_hostRef, "Host");
        }
    }

    /// <summary>A confinement zone inside a waypoint's ellipse.</summary>
    public class ConfinementZoneWaypoint : ConfinementZone
    {
        public ConfinementZoneWaypoint()
        {
        }

        public ConfinementZoneWaypoint(ENMSelectable host) : base(host)
        {
        }

        public override string GetTypeName() => "ConfinementZoneWaypoint";

        protected override List<EVector2D> GetBoundary_cm()
        {
            return (Host as Waypoint)?.GetEllipseBoundary_cm()?.getPoints();
        }
    }

    /// <summary>
    /// A confinement zone inside the outline of a shape (a line or polygon object), taken at the
    /// given resolution (m).
    /// </summary>
    public class ConfinementZoneShapes : ConfinementZone
    {
        private double _resolution_m = 1;

        public ConfinementZoneShapes()
        {
        }

        public ConfinementZoneShapes(ENMSelectable host, double resolution_m) : base(host)
        {
            _resolution_m = resolution_m;
        }

        public override string GetTypeName() => "ConfinementZoneShapes";

        protected override List<EVector2D> GetBoundary_cm()
        {
            return Host?.getPolylineCollectionBoundary(_resolution_m)?.getPoints();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref _resolution_m, "Resolution", 1);
        }
    }
}
