/*
 * Turns a Mission into a JActionList and writes it as JSON. The list holds the mission id, the UTM
 * identifier of the current data model's geodesy, and one new-behaviors action that wraps all of
 * the mission's behaviors.
 */
using Alvetro;
using JsonRovMissionClasses;
using System.Collections.Generic;


namespace NaviModel
{
    /// <summary>
    /// Export format for ROV actionserver
    /// </summary>
    class ActionFormat
    {
        /// <summary>
        /// Saves the mission in a format usable by actionserver (ie. also storing instruments
        /// that doesn't trigger action)
        /// </summary>
        /// <param name="fn"></param>
        internal static void savemission_as_actionformat(Mission rovm, string fn)
        {
            // The action list is built fresh on every save, so nothing is cached between exports.
            JsonUtil.saveasjson(getMissionAsActionList(rovm), fn);
        }

        public static JActionList getMissionAsActionList(Mission rovm)
        {
            return new JActionList()
            {
                mission_id = rovm.Id,
                actions = getMissionActions(rovm),
                geodesy = GlobalSingleton.DataModel.GetGeodesy().getUTMIdentifier()
            };
        }

        private static List<JAction> getMissionActions(Mission rovm)
        {
            // The list always holds exactly one action, so a reader receives every behavior in a
            // single batch.
            return new List<JAction>() { getNewBehaviorsAction(rovm) };
        }

        private static JNewBehaviors getNewBehaviorsAction(Mission rovm)
        {

            return new JNewBehaviors()
            {
                behaviors = JsonUtil.getBehaviors(rovm)
            };
        }
    }
}
