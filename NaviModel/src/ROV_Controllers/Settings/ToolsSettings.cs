/*
 * Builds a quick-tools panel from a fixed list of names. Entries starting with "--" become section
 * headers with their dashes trimmed. Every other entry is looked up in the workspace function
 * table by its lowercased name and shown as a button carrying that function's text and icon.
 * Pressing the button calls the function with null. A name missing from the table makes the
 * dictionary indexer throw KeyNotFoundException while the panel is drawn.
 */
using System;
using System.Collections.Generic;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.Workspace;

namespace NaviModel.ROV_Controllers.Settings
{
    internal class ToolsSettings : Host
    {
        public void ExposeGui(Handler handler)
        {
            var toolsOptions = new[]
            {
                "--File--",
                "newmobulaconfiguration",
                "openToolStripButton",
                "saveToolStripButton",
                "OnConnect",

                "--View--",
                "toggle3DButton",
                "toggle2DButton",
                "OnNorthUp",
                "newbackgroundmap",

                "--Create--",
                "AddWaypoints",

                "--Camera--",
                "Record",
                "StopRecording",

                "--ROV Control--",
                "SonarSetup",
                "SonarLogging"
            };
            Dictionary<string, Functions.WorkspaceFunction> functions = Functions.getFunctions();
            foreach (var option in toolsOptions)
            {
                if (option.StartsWith("--"))
                {
                    // Example: "--ROV Control--" becomes the header "ROV Control".
                    handler.LabelHeader(option.Trim('-'));
                    continue;
                }

                // Keys are matched in lower case, so "OnConnect" is looked up as "onconnect".
                var quickfunction = functions[option.ToLower()];
                // The foreach variable is fresh on each iteration, so each button's lambda calls
                // its own function.
                handler.Button(quickfunction.Text, () => quickfunction.Functionality(null), false, true, quickfunction.IconName);
            }
        }
    }
}
