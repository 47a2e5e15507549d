/*
 * Runs debug consistency checks on the loaded project and reports them through log messages or
 * error alerts. One check compares the XY unit in the project settings with the unit held by the
 * global unit scheme. Another requires every selectable element to have a distinct GUID. A third
 * requires 3D view ids to be unique and requires every element's stored view settings to match
 * exactly the set of views in the project.
 */
using Alvetro;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    class SanityChecker
    {
        public static void s_onSystemStatus(ENMSelectable.logWindowParams p)
        {
            GlobalSingleton.LogMessage("XY Unit=" + xyUnit());
        }

        /// <summary>
        /// Returns the shared unit's text only when both sources agree; otherwise it returns a
        /// fixed mismatch message instead of either unit.
        /// </summary>
        public static string xyUnit()
        {
            return (GlobalSingleton.DataModel.projectSettings.unitSettings._xyUnit == Alvetro.Utils.GlobalUnitScheme.GetXYUnit()) ?
                Alvetro.Utils.GlobalUnitScheme.GetXYUnit().ToString() :
                "Unit in project settings differs from unit in EUtils";
        }

        public static void run()
        {
            if (GlobalSingleton.DataModel.projectSettings.unitSettings._xyUnit != Alvetro.Utils.GlobalUnitScheme.GetXYUnit())
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("546_952","DEBUG Project settings unit differ from UnitType unit. Units are out of sync with project settings.");
            }

            // Check for unique
            var allGuids = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Select(x => x.GUID).ToList();

            // For example, GUIDs [a,b,a,c,c] give 3 distinct against 5 total, so the check fails.
            var is_unique = allGuids.Distinct().Count() == allGuids.Count();
            if (!is_unique)
            {
                // For [a,b,a,c,c] this yields a and c once each, so each clashing GUID is reported
                // only once however many times it repeats.
                var badGuids = allGuids.GroupBy(x => x)                       // group identical guids
                    .Where(g => g.Count() > 1)          // retain only duplicates
                    .SelectMany(r => r)
                    .Distinct();

                // Lookup by GUID returns one element per duplicated GUID, so the message shows one
                // label per clash, not every clashing element.
                var badSurveys = badGuids.Select(x => GlobalSingleton.DataModel.GetSelectableByGUID(x));

                Alvetro.Common.AlertCenter.AlertAbout.Error("546_152","DEBUG Project contains elements with the same GUID. This should never happen: " + string.Join(";", badSurveys.Select((x) => $"{x.Label}({x.GUID})")));
            }
        }

        public static void s_onViewIds()
        {
            var viewIds = getViewIds();
            // getViewIds runs twice here, once directly and once through getViewErrorMessage.
            GlobalSingleton.LogMessage("View ids: " + string.Join(", ", viewIds) + " (" + getViewErrorMessage() + ")");
        }

        public static string getViewErrorMessage()
        {
            var error = getViewError();
            return (error == null) ? "No problems" : error;
        }
        /// <summary>
        /// Returns the first problem found as text, or null when all checks pass; the uniqueness
        /// test runs before any element is visited.
        /// </summary>
        public static string getViewError()
        {
            var viewIds = getViewIds();
            if (viewIds.Count != viewIds.Distinct().Count())
            {
                return "Views don't have unique ids";
            }
            foreach (var s in GlobalSingleton.DataModel.getSelectablesLazyBreadth<ENMSelectable>())
            {
                if (!s.hasViewSettingsCorrectlyStored())
                {
                    return (s.GetLabel() + " hasn't got view settings correctly stored.");
                }
                // Receives the ascending-sorted id list from getViewIds.
                if (!s.hasExactlyTheseViewSettingsIds(viewIds))
                {
                    return ("View settings of " + s.GetLabel() + " does not match the actual views in the projcet.");
                }
            }
            return null;
        }

        /// <summary>
        /// Ids are sorted ascending so that callers see them in a fixed order regardless of the
        /// order the model enumerates the view nodes.
        /// </summary>
        static List<int> getViewIds()
        {
            return GlobalSingleton.DataModel.getSelectables<NM3DViewNode>().Select(k => k.glp.id).OrderBy(k => k).ToList();
        }
    }
}
