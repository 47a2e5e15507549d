/*
 * Starts SV Toolbox processing from the user's survey selection. It prompts for surveys and stops
 * if the prompt returns null. It shows an error if the list is empty. Otherwise it opens a toolbox
 * UI on the first selected survey, selects all its blocks, and adds the UI to the current project
 * as the selected child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.Utils;

namespace NaviModel.SVToolbox
{
    public class SVToolboxManager
    {
        public static void s_onSVToolbox()
        {
            List<DBSurvey> surveys = GlobalSingleton.DataModel.getSelectablesFromUser<DBSurvey>("Select a survey for SV Toolbox processing");
            if (surveys == null)
            {
                return;
            }
            if (surveys.Count <= 0)
            {
                EMessageBox.ShowError("No survey selected for SV Toolbox processing. Please select or create a DTM to apply.", "No survey selected");
                return;
            }

            // Only the first survey is used, even if the user picks several.
            SVToolboxManagerUI ui = new SVToolboxManagerUI(surveys.First());

            EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
            // Blocks are selected before the UI is attached to the project, so it joins the
            // project with every block already selected.
            ui.ExecuteSelectAllBlocks();

            project.AddChild(ui, true);
            project.Select(ui);
        }

    }
}
