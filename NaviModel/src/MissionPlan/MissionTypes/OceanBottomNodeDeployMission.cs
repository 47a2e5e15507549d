/*
 * Records a finished node deployment in the database for this vehicle.
 * OnCreateOceanBottomNodeDeploySurveyMission builds an undock, deploy, dock sequence and links
 * undock to deploy. OnRequestData runs a fixed sequence of steps. It looks up the vehicle by the
 * vessel model name and fetches the nodes reserved for it. It keeps the nodes in DeployInProgress
 * and pairs them in order with DEPLOYNODE lines from a log file the user picks. It then sends the
 * resulting positions and times through DeployNodesAsync. Both database calls block the calling
 * thread, and their failures collect in one error string that is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.OceanBottomNode;
using NaviModel.RovMission;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;
using Newtonsoft.Json.Linq;
using Alvetro.Common.MGeometry;
using IxbeLia.Dto;

namespace NaviModel.MissionPlan.MissionTypes
{
    public class OceanBottomNodeDeployMission : OceanBottomNodeMission
    {
        /// <summary>
        /// Static so the name is available without an instance; GetTypeName returns the same
        /// string.
        /// </summary>
        public static String s_GetTypeName()
        {
            return "OceanBottomNodeDeployMission";
        }

        public override String GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Items are added in the order undock, deploy, dock. Only the undock-to-deploy link is
        /// made here, and that is one of the two pairs the OceanBottomNodeMission override of
        /// AddEvent passes on.
        /// </summary>
        public void OnCreateOceanBottomNodeDeploySurveyMission(RovDeploySabertooth deploy)
        {
            var undock = new RovUndockSabertooth();
            var dock = new RovDockSabertooth();

            AddMissionItem(undock, false);
            AddMissionItem(deploy, false);
            AddMissionItem(dock, false);

            AddEvent(undock, deploy);
        }

        /// <summary>
        /// Stops early in three cases: no matching nodes, a cancelled file dialog (null list), or
        /// error text after the deploy call. The last behavior is completed only if none of these
        /// happen.
        /// </summary>
        public override void OnRequestData()
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            string rovName = _myVessel.EModel.Name;
            string error = "";
            List<OceanBottomNodeDto> obnNodes = new List<OceanBottomNodeDto>();
            List<OceanBottomNodeDto> nodesDeployed = new List<OceanBottomNodeDto>();
            // Blocking with GetResult guarantees obnNodes, nodesDeployed and error are set before
            // they are read below. Only TimeoutException is caught; any other exception is
            // rethrown from GetResult.
            Task.Run(async () =>
            {
                try
                {
                    if (databaseClient.GetVehicleID(rovName, out Guid guid))
                    {
                        var nodeIds = await databaseClient.GetReservedNodesForVehicleAsync(guid);
                        obnNodes = databaseClient.GetNodesFromIds(nodeIds);

                        // Only nodes in the "DeployInProgress" state are passed on for matching.
                        // The empty check below is made on this filtered list.
                        nodesDeployed = obnNodes.Where(o => o.Status == "DeployInProgress").ToList();
                    }
                    else
                    {
                        // error starts empty and is appended to, so texts from both blocks can
                        // join.
                        error += "Vehicle not found";
                    }
                }
                catch (TimeoutException)
                {
                    error += "Timeout";
                }
            }).GetAwaiter().GetResult();

            // Covers both an unknown vehicle and an empty filter result; the collected error text
            // is appended to explain which.
            if (nodesDeployed.Count == 0)
            {
                EMessageBox.ShowError("No DeployInProgress or no RecoverInProgress.  " + error, "Request data");
                return;
            }

            // Null comes back only when the file dialog is cancelled.
            List<DeploymentParametersDto> deploymentParametersDtos = VehicleDataExtractionForDeployment(nodesDeployed);

            if (deploymentParametersDtos == null)
            {
                return;
            }

            Task.Run(async () => {
                try
                {
                    await databaseClient.DeployNodesAsync(deploymentParametersDtos, rovName);
                }
                catch (TimeoutException)
                {
                    error += "Timeout";
                }
            }).GetAwaiter().GetResult();

            // At this point error can only hold the deploy timeout text, because every earlier
            // error path leaves nodesDeployed empty and returns above.
            if (error != "")
            {
                EMessageBox.ShowError("Deploying nodes failed.  " + error, "Request data");
                return;
            }

            // The last behavior is marked completed only after the deploy call has been awaited
            // without a timeout.
            getChildren<MissionBehavior>().LastOrDefault()?.SetCompleted();
        }

        /// <summary>
        /// Pairs nodes with log lines by position: the n-th DEPLOYNODE line gets nodes[n]. Lines
        /// beyond nodes.Count are ignored, and if there are fewer lines, the trailing nodes get no
        /// entry.
        /// </summary>
        private List<DeploymentParametersDto> VehicleDataExtractionForDeployment(List<OceanBottomNodeDto> nodes)
        {
            var fileToRead = EUtil.showOpenFileDialog("c:/", "CFGTY4", "All files (*.*)|*.*");

            if (fileToRead == null)
            {
                return null;
            }

            string[] lines = File.ReadAllLines(fileToRead);

            var deploymentParametersDtos = new List<DeploymentParametersDto>();

            var nodeIndex = 0;
            foreach (var line in lines)
            {
                if (nodeIndex >= nodes.Count)
                {
                    break;
                }

                if (line.Contains("DEPLOYNODE"))
                {
                    //read the time in the input file.
                    //This is the time that is in the beginning of the line and before a colon.

                    var location = getLocationFromLine(line);

                    // For a line of the form "<time>: DEPLOYNODE ...", the text before ":
                    // DEPLOYNODE" is the timestamp, parsed with the current culture. A line
                    // containing DEPLOYNODE without that prefix makes IndexOf return -1 and
                    // Substring throw.
                    string time = line.Substring(0, line.IndexOf(": DEPLOYNODE")).Trim();

                    deploymentParametersDtos.Add(new DeploymentParametersDto
                    {
                        OceanBottomNodeId = nodes[nodeIndex++].Id,
                        ActualX = location.X,
                        ActualY = location.Y,
                        ActualZ = location.Z,
                        ImagePath = $"image ",
                        TimeStamp = DateTime.Parse(time),
                        SerialNumber = "we need to find out how to do this",
                    });
                }
            }

            // The count check only warns. For example, with 10 planned and 8 lines the message
            // reads "8 nodes were deployed, but 10 were planned" and the 8 entries are still
            // returned.
            var nodePlanned = getParent<OceanBottomNodeMissionManager>().NumberOfNodes;
            if (deploymentParametersDtos.Count != nodePlanned)
            {
                EMessageBox.ShowError(string.Format("{0} nodes were deployed, but {1} were planned to be deployed.", deploymentParametersDtos.Count, nodePlanned), "Error");
            }

            return deploymentParametersDtos;
        }

        /// <summary>
        /// Builds parameters without a file. X and Y are the planned values shifted by [-0.5, 0.5),
        /// and Z is node.Z*5+10 with the same shift (Z=2 gives 20 ± 0.5). Image paths are numbered
        /// from 0.
        /// </summary>
        private List<DeploymentParametersDto> MockVehicleDataExtractionForDeployment(List<OceanBottomNodeDto> nodes)
        {
            var deploymentParametersDtos = new List<DeploymentParametersDto>();

            var count = 0;

            foreach (var node in nodes)
            {
                deploymentParametersDtos.Add(new DeploymentParametersDto
                {
                    OceanBottomNodeId = node.Id,
                    ActualX = AddRandomValue(node.X),
                    ActualY = AddRandomValue(node.Y),
                    ActualZ = AddRandomValue((node.Z * 5) + 10),
                    ImagePath = $"image {count++}",
                    TimeStamp = DateTime.UtcNow,
                    SerialNumber = "we need to find out how to do this"
                });
            }

            return deploymentParametersDtos;
        }

        /// <summary>
        /// Supplies a new, empty instance of this exact derived type.
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new OceanBottomNodeDeployMission();
        }
    }
}
