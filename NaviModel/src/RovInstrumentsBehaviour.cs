/*
 * Defines a behavior that has no settings of its own and exports only the instrument signal line
 * as its command.
 */
using NaviModel.RovMission;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using System.Drawing.Design;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace NaviModel
{
    internal class RovInstrumentsBehaviour : MissionBehavior, ISpiceBehavior, IAlvetroRovBehavior
    {
        
        public static string s_GetTypeName()
        {
            return "InstrumentsBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

       
        public override bool isvalid()
        {
            return true;
        }
        public override void GetHeaderActions(ActionCollection ac)
        {

            base.GetHeaderActions(ac);
            
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon") { });
            Mission.GetUploadAction(this, ac);

        }

      
        /// <summary>
        /// Returns an empty string when there are no instrument signals. Otherwise it returns
        /// "SIGNAL &lt;signals&gt;" followed by a newline, the trailing newline coming from the
        /// empty command part.
        /// </summary>
        public string GetSpiceExportString()
        {
             

            string exportString = "";
          
            string signalString = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(signalString))
            {
                exportString = $"SIGNAL {signalString}\n{exportString}";
            }
           

            return exportString;
        }

        public static string GetMenuName()
        {
            return "Instruments";
        }
    }
}
