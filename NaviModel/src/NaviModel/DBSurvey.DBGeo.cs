using Alvetro.Common.DTM.Maps;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>
        /// A survey together with the geometry map of it to use (a DB survey has several, e.g. average,
        /// min, max); other surveys have none. Listed by name in the model choosers.
        /// </summary>
        public class DBGeo
        {
            public BaseSurvey sur;
            public GeometryMapDisplayer geo;

            public DBGeo(BaseSurvey sur, GeometryMapDisplayer geo)
            {
                this.sur = sur;
                this.geo = geo;
            }

            public override string ToString()
            {
                string name = sur?.EModel.Name ?? "";
                return geo == null ? name : name + " - " + geo.name();
            }

            /// <summary>The name a report gives this surface: the survey's, with the geometry map's when there is one.</summary>
            public string getSurfaceName() => ToString();
        }
    }
}
