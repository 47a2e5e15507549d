using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public partial class EDigitizedLine
    {
        /// <summary>
        /// Moves the line's node that lies horizontally nearest to a position clicked in a profile
        /// view to that position (centimetres), as a drag of that node would: the KP of the node
        /// is recalculated, an undo event recorded and the changed range notified.
        /// </summary>
        class ProfileClickToMove
        {
            private readonly EDigitizedLine line;
            private readonly EProfile.profileDefinition profile;
            private readonly EVector3D newPosition_cm;

            public ProfileClickToMove(EDigitizedLine line, EProfile.profileDefinition profile, EVector3D newPosition_cm)
            {
                this.line = line;
                this.profile = profile;
                this.newPosition_cm = newPosition_cm;
            }

            public void execute()
            {
                var points = line.m_vPointList_cm;
                int nearest = -1;
                double best = double.MaxValue;
                for (int i = 0; i < points.Count; i++)
                {
                    double dx = points[i].x - newPosition_cm.x, dy = points[i].y - newPosition_cm.y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 < best)
                    {
                        best = d2;
                        nearest = i;
                    }
                }
                if (nearest < 0) return;

                line.m_FromPoint = new EVector3D(points[nearest]);
                points[nearest] = new EVector3D(newPosition_cm);
                line.m_nHitIndex = nearest;
                line.OnPointMoved();
                line.Refresh();
            }
        }
    }
}
