/*
 * A mission vehicle set up for SaberTooth missions. The constructor builds a default vessel
 * configuration (local address, port 1234, SaberToothV1.xml instruments) and names the vehicle by
 * counting the SaberTooth managers already in the global data model. CreateMission adds numbered
 * SaberTooth missions as children and switches the primary vessel to sequential surveying.
 */
using ENMSelectable = NaviModel.ENMSelectable;
using ESelectable = SelroNor.ESelectable;
using System.Linq;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;

namespace NaviModel.MissionPlan.SaberToothMissionPlan
{
    public class SaberToothMissionManager : MissionVehicle
    {

        public SaberToothMissionManager()
            : base()
        {
            var vesselConfiguration = new VesselConfiguration
            {
                IPAddress = "127.0.0.1",
                Port = 1234,
                MissionType = typeof(SaberTooth),
                InstrumentConfigurationFileName = "SaberToothV1.xml"
            };

            Initialize(vesselConfiguration);

            // If two managers are found, n is 2 and this vehicle is named "SaberTooth 3".
            int n = GlobalSingleton.DataModel.getSelectables<SaberToothMissionManager>().Count;

            EModel.Name = $"SaberTooth {n + 1}";
        }

        /// <summary>
        /// Opens SaberTooth mission control; the log-window parameters are not used.
        /// </summary>
        public new static void s_onSaberToothMissionControl(ENMSelectable.logWindowParams p)
        {
            MissionPlan.StartSaberToothMissionControl();
        }

        public override void CreateMission()
        {
            // The name follows the current child count, so a vehicle with 2 missions names the
            // next one "Mission 3".
            string name = $"Mission {m_Children.Count + 1}";

            // Only the vessel with ObjectNo 0 is switched to sequential surveying; if there is
            // none, the mission is still created.
            Vessel pVessel = GlobalSingleton.DataModel.getSelectables<Vessel>().FirstOrDefault(o => o.ObjectNo == 0);
            SaberTooth m = new SaberTooth(false);

            if (pVessel == null)
            {
            }
            else
            {
                pVessel.SetSurveyingMode(SurveyingMode.Sequential);
            }

            // Stores the mission's class name under "MissionVesselType" in the recent settings.
            Alvetro.Utils.Recent.setString("MissionVesselType", m.GetType().Name);

            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            m.EModel.Name = name;

            // The mission is attached to this vehicle, then initialized, and then the tree is
            // refreshed from this vehicle.
            AddChild(m);
            m.InitializeMission();
            Refresh(this);
        }

        public new static string s_GetTypeName()
        {
            return "SaberToothMission";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
} // namespace NaviModel.MissionPlan.SaberToothMissionPlan
