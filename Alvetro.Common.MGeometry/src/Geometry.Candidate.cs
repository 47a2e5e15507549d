/*
 * Plain holder of two distances and an INearestCandidate, without behavior.
 */
namespace Alvetro.Common.MGeometry
{
    public class NearestCandidate
    {
        public double dNear;
        public double dFar;

        public INearestCandidate m_nc;
    }

}
