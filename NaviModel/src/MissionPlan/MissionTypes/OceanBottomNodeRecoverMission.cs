/*
 * Records a finished node recovery in the database, in the same way the deploy mission records
 * deployments. A recover item is placed between undock and dock, with undock linked to recover.
 * OnRequestData fetches the vehicle's reserved nodes and keeps those in RecoverInProgress. It
 * pairs them in order with successful recovery lines from a user-chosen log file and stores the
 * positions through RecoverNodesAsync. Both database calls block, and any timeout text is shown to
 * the user at the end.
 */
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxbeLia.Dto;
using NaviModel.OceanBottomNode;

namespace NaviModel.MissionPlan.MissionTypes
{
    public class OceanBottomNodeRecoverMission : OceanBottomNodeMission
    {
        public static String s_GetTypeName()
        {
            return "OceanBottomNodeRecoverMission";
        }

        public override String GetTypeName()
        {
            return s_GetTypeName();
        }


        /// <summary>
        /// Same item order and single undock-to-recover link as the deploy variant, and accepted by
        /// the base AddEvent filter.
        /// </summary>
        public void OnCreateOceanBottomNodeRecoverSurveyMission(RovRecoverSabertooth recover)
        {
            var undock = new RovUndockSabertooth();
            var dock = new RovDockSabertooth();

            AddMissionItem(undock, false);
            AddMissionItem(recover, false);
            AddMissionItem(dock, false);

            AddEvent(undock, recover);
        }

        /// <summary>
        /// Same flow as the deploy OnRequestData, but unlike it this method does not return on a
        /// cancelled dialog. It also never marks a behavior completed.
        /// </summary>
        public override void OnRequestData()
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            string rovName = _myVessel.EModel.Name;
            string error = "";
            List<OceanBottomNodeDto> obn = new List<OceanBottomNodeDto>();
            List<OceanBottomNodeDto> nodesDeployed = new List<OceanBottomNodeDto>();

			// Blocking guarantees the lists and error are set before being read; only
			// TimeoutException is caught, and other exceptions are rethrown here.
			Task.Run(async () =>
            {
                try
                {
                    if (databaseClient.GetVehicleID(rovName, out Guid guid))
                    {
                        var nodeIds = await databaseClient.GetReservedNodesForVehicleAsync(guid);
                        obn = databaseClient.GetNodesFromIds(nodeIds);

                        // Despite its name, nodesDeployed holds the nodes whose status is
                        // RecoverInProgress.
                        nodesDeployed = obn.Where(o => o.Status == "RecoverInProgress").ToList();
                    }
					else
                    {
                        error += "Vehicle not found";
                    }

				}
                catch (TimeoutException)
                {
                    error += "Timeout";
                }

            }).GetAwaiter().GetResult();

            // Uses the same message text as the deploy mission, followed by any vehicle or timeout
            // error.
            if (nodesDeployed.Count == 0)
			{
                EMessageBox.ShowError("No DeployInProgress or no RecoverInProgress.  " + error, "Request data");
                return;
            }


            List<PickUpParametersDto> pickupParametersDtos = VehicleDataExtractionForRecovery(nodesDeployed);

            Task.Run(async () =>
            {
                try
                {
                    await databaseClient.RecoverNodesAsync(pickupParametersDtos, rovName);
                }
                catch (TimeoutException)
                {
                    error += "Timeout";
                }

            }).GetAwaiter().GetResult();

            // As in deploy, only the recovery-call timeout can reach here, because earlier error
            // paths leave the list empty and return.
            if (!string.IsNullOrEmpty(error))
            {
                EMessageBox.ShowError("Recovery data was not stored.  " + error, "Request data");
            }
        }

        /// <summary>
        /// Only lines with "RECOVERNODE (SUCCESS)" count, so other recovery lines are skipped and
        /// the next success line takes the next node. Pairing is positional, and extra lines beyond
        /// nodes.Count are ignored.
        /// </summary>
        private List<PickUpParametersDto> VehicleDataExtractionForRecovery(List<OceanBottomNodeDto> nodes)
        {
            var fileToRead = EUtil.showOpenFileDialog("c:/", "CFGTY4", "All files (*.*)|*.*");

            if (fileToRead == null)
            {
                return null;
            }

            string[] lines = File.ReadAllLines(fileToRead);

            var pickupParameterDtos = new List<PickUpParametersDto>();

            var nodeIndex = 0;
            foreach (var line in lines)
            {
                if (nodeIndex >= nodes.Count)
                {
                    break;
                }

                if (line.Contains("RECOVERNODE (SUCCESS)"))
                {
                    //read the time in the input file.
                    //This is the time that is in the beginning of the line and before a colon.

                    var location = getLocationFromLine(line);

                    //Keep only the timestamp at the start of the line:
                    string time = line.Substring(0, line.IndexOf(": RECOVERNODE")).Trim();

                    pickupParameterDtos.Add(new PickUpParametersDto()
                    {
                        OceanBottomNodeId = nodes[nodeIndex++].Id,
                        RecoverX = location.X,
                        RecoverY = location.Y,
                        RecoverZ = location.Z,
                        TimeStamp = DateTime.Parse(time),
                        SerialNumber = "we need to find out how to do this",
                    });

                }

            }


            // Only a warning; for example, 3 recovered against 4 planned still returns the 3
            // entries.
            var nodePlanned = getParent<OceanBottomNodeMissionManager>().NumberOfNodes;
            if (pickupParameterDtos.Count != nodePlanned)
            {
                EMessageBox.ShowError(string.Format("{0} nodes were recovered, but {1} were planned to be recovered.", pickupParameterDtos.Count, nodePlanned), "Error");
            }

            return pickupParameterDtos;
        }

        /// <summary>
        /// Uses each node's stored actual position unchanged, with no random offset, and the
        /// current UTC time.
        /// </summary>
        private List<PickUpParametersDto> MockVehicleDataExtractionForRecovery(List<OceanBottomNodeDto> nodes)
        {
            var pickupParameterDtos = new List<PickUpParametersDto>();

            foreach (var node in nodes)
            {
                pickupParameterDtos.Add(new PickUpParametersDto()
                {
                    OceanBottomNodeId = node.Id,
                    RecoverX = node.ActualX,
                    RecoverY = node.ActualY,
                    RecoverZ = node.ActualZ,
                    TimeStamp = DateTime.UtcNow,
                    SerialNumber = "we need to find out how to do this",
                });
            }

            return pickupParameterDtos;
        }

        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new OceanBottomNodeRecoverMission();
        }
    }
}
