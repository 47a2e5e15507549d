/*
 * Contract for hosting graphs: lists graph names, gives a ValueProvider per data type, draws an
 * overlay, and converts between positions and kp values.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;

namespace NaviModel
{
    public interface GraphHost
    {
        List<string> getAvailableGraphs();
        ValueProvider getValueProvider(string datatype);
        /// <summary>
        /// Paired with kp2pos_m, which converts in the opposite direction.
        /// </summary>
        double pos2kp(EVector3D pos_m);
        void drawHostedGraphOverlay(GraphicsWrapper g, Transform t);
        EVector3D kp2pos_m(double kp);
    }
}
