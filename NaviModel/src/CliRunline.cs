/*
 * CliRunline loads a runline container from a file and converts a 3D position to a KP on its
 * reference runline, dropping z first.
 */
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using NaviModel.Runline;

namespace NaviModel
{
    public class CliRunline
    {
        RunlineContainer rc;

        private CliRunline(RunlineContainer rc) 
        {
            this.rc = rc;
        }

        public static CliRunline fromFile(string fn)
        {
            return new CliRunline(RunlineLoader.load(fn));
        }

        public double getKp(EVector3D p_m)
        {
            var pp = rc.ReferenceRunline.PositionToKp(p_m.to2D());
            // A position that cannot be placed on the runline gets KP 0.
            if (pp == null)
            {
                return 0;
            }
            return pp.KP;
        }
    }
}
