/*
 * Contract that turns a JSON survey description into a list of path points.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
    public interface IMerlin
    {
        List<EVector3D> getPathForSurvey(JsonRovMissionClasses.JSurvey input);
    }
}
