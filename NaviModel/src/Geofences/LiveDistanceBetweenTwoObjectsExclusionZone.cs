/*
 * An exclusion zone shaped as a flat corridor along the straight line between the two ends of a
 * live distance provider. On each SetHost call it reads both ends' centre positions and rebuilds
 * host as a single corridor ring, but only when the position and width hashes change or host is
 * empty. SetPolyPainter hands that host to the painter, and GetHostBoundaryPolygon_cm flattens it
 * into a 2D polygon. A width of zero or a missing end clears the host, so no zone exists.
 * Serialize stores the provider reference under "Host" together with the width.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using NaviModel.Live_Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Geofences
{
    public class LiveDistanceBetweenTwoObjectsExclusionZone : ExclusionZone
    {
        private readonly NMReference<LiveDistanceProviderGen2> ldpRef = new NMReference<LiveDistanceProviderGen2>();
        public double CorridorWidth_m = 0; //set 0 turns of exclusion zone

        public LiveDistanceBetweenTwoObjectsExclusionZone()
        {
        }

        /// <summary>
        /// Null when the provider reference has no target, which makes SetHost clear the zone.
        /// </summary>
        public E3DLink From => ldpRef?.Target?.From;
        public E3DLink To => ldpRef?.Target?.To;

        public LiveDistanceBetweenTwoObjectsExclusionZone(LiveDistanceProviderGen2 ldp)
        {
            EModel.Name = ldp.EModel.Name + " Exclusion Zone";
            ldpRef.Target = ldp;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "LiveDistanceBetweenTwoObjects_ExclusionZone";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The grid entry edits the field through its name, so renaming CorridorWidth_m must
            // keep nameof in step.
            dgc.addDoubleWithXYUnit("Corridor Width", nameof(this.CorridorWidth_m), 1, "");
        }

        public override EPolygon2D GetHostBoundaryPolygon_cm()
        {
            if (this.CorridorWidth_m == 0)
                return null;
            if (host == null)
                return null;

            // Every ring of host is merged into one point list before it is flattened to 2D.
            var l2 = host?.SelectMany(o => o)?.ToList();
            var l = l2?.ConvertTo2D()?.ToList();

            // An empty host gives no polygon rather than an empty one.
            if (l?.Count == 0)
                return null;
            return new EPolygon2D(l);
        }

        protected override void SetHost()
        {
            if (this.CorridorWidth_m == 0)
            {
                host?.Clear();
                return;
            }

            var f = From;
            var t = To;

            if(f == null || t == null)
            {
                host?.Clear();
                return;
            }
            
            var fromPos = f.GetCenterPositionENZ_cm();
            var toPos = t.GetCenterPositionENZ_cm();

            // The corridor is rebuilt when either end position or the width changes, judged by
            // their hash codes, or when the host has been cleared.
            var hash = new Hash();
            hash.add(fromPos.GetHashCode());
            hash.add(toPos.GetHashCode());
            hash.add(this.CorridorWidth_m.GetHashCode());

            // The host == null and Count == 0 checks force a rebuild after a clear, even when the
            // hash is unchanged.
            if (DirtyCheck.begin(this, nameof(this.host)).add(hash.val).isDirty() || host == null || host.Count == 0)
            {
                List<EVector3D> corridorMiddle = new List<EVector3D>
                {
                    fromPos,
                    toPos,
                };

                // The width is in metres and the corridor is built in centimetres, so a 5 m width
                // is passed as 500.
                var ps = Geometry.createCorridor(this.CorridorWidth_m *100, corridorMiddle, 10);

                this.host = new List<List<EVector3D>> {ps};
            }
        }

        protected override void SetPolyPainter()
        {
            // Skipped while host is null, so the painter keeps whatever polygon it last had.
            if (host != null)
                polyPainter.setPolygon(host);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(this.ldpRef, "Host");
            ser.SerializeDouble(ref this.CorridorWidth_m, "CorridorWidth", 0);
        }
    }
}
