/*
 * Groups two lists of survey models and a list of selectable boundaries; the constructor keeps the
 * caller's list references as given.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;


namespace NaviModel
{
    public class ModelInformation
    {
        public List<DBSurvey.DBGeo> vModels1;
        public List<DBSurvey.DBGeo> vModels2;
        public List<ENMSelectable> vBoundarys;
        public ModelInformation(List<DBSurvey.DBGeo> vModels1, List<DBSurvey.DBGeo> vModels2, List<ENMSelectable> vBoundarys)
        {
            this.vModels1 = vModels1;
            this.vModels2 = vModels2;
            this.vBoundarys = vBoundarys;
        }
    }
}
