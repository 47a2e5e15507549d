/*
 * Circle tool that cleans terrain. A click passes the circle points to execute, which hands them
 * to CleanPlane on the current survey if the spike shooting feature is enabled. Return applies the
 * pending plane cleaning, and Escape falls through to CircleTool. Losing the input listener closes
 * the plane cleaning form.
 */
using System.Collections.Generic;
using Alvetro.Common.Model;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using NaviModel;
using CaltaTec;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using System.Windows.Documents;

namespace NaviModel
{
    /// <summary>
    /// Cleans the terrain inside a circle around the clicked point.
    /// 
    /// </summary>
    class SpikeShootingTool : CircleTool
    {
        public SpikeShootingTool() : base()
        {
        }

        public override string ToString()
        {
            return "Spike Shooting";
        }

        protected override void execute(List<EVector3D> circle)
        {
            // Without the CleaningSpikeShooting feature, nothing is passed on.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningSpikeShooting))
            {
                return;
            }
            BaseSurvey sur = GetDataModel().GetSurvey();
            if (sur == null)
            {
                return;
            }
            sur.CleanPlane(circle, "SpikeShooting");
        }


        /// <summary>
        /// On return, the result of the tool is applied.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                // Return is consumed even when there is no database survey.
                DBSurvey sur = GetDataModel().getDbSurvey(null);
                if (sur != null)
                {
                    sur.ApplyPlaneCleaning("Spike shooting");
                }
                return true;
            }
            // Other keys, including Escape, go to CircleTool.
            return base.OnKeyDown(e);
        }

        public override void LostInputListener()
        {
            DBSurvey sur = GetDataModel().getDbSurvey(null);
            if (sur != null)
            {
                // Ends the survey's plane cleaning state before closing the shared form instance;
                // both steps are skipped when there is no database survey.
                sur.OnPlaneCleaningFormClosing(true);
                PlaneCleaningForm.CloseInstance();
            }
        }

    }
}
