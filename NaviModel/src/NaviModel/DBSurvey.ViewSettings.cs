using System.Collections.Generic;
using Alvetro.Common.Model.Survey;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>
        /// A survey's settings for one view: the surface and colour mode shown (model
        /// DBSurveyViewSettings), the survey instance that draws in that view and its colour modes.
        /// </summary>
        public class ENMDBSurveyViewSettings : ENMSelectableViewSettings
        {
            /// <summary>The instance drawing in this view (the first view's is the survey itself); null until first asked.</summary>
            public DBSurvey sur;

            /// <summary>The colour modes of this view (filled by DBSurvey.updateColorModes).</summary>
            public List<NMColorMode> cmodes = new List<NMColorMode>();

            /// <summary>The contour lines drawn in this view.</summary>
            public CaltaTec.Maps.ContourSettings contourSettings = new CaltaTec.Maps.ContourSettings();

            new public DBSurveyViewSettings EModel
            {
                get { return (DBSurveyViewSettings)base.EModel; }
                set { base.EModel = value; }
            }

            public ENMDBSurveyViewSettings() : base()
            {
                EModel = new DBSurveyViewSettings()
                {
                    visible = base.EModel.visible,
                    syncVisibility = base.EModel.syncVisibility,
                    viewIndex = base.EModel.viewIndex,
                    colormode = "Depth"
                };
            }

            public override string GetTypeName()
            {
                return "ENMDBSurveyViewSettings";
            }
        }
    }
}
