/*
 * Declares conversion in both directions between plane positions and KP, along with the KP range
 * and whether KP descends.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.GeneralObject
{
    public interface IKpProvider
    {
        #region Methods

        OrthogonalProjection PositionToKp(EVector2D p);
        OrthogonalDisplacement KpToPosition(double kp, EVector2D dolV);

        #endregion

        #region Properties

        double StartKP { get; }
        double EndKP { get; }
        bool DescendingKP();
        #endregion
    }
}
