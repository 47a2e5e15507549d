/*
 * Holds in-memory mock mission-planning data: a concurrent map of ocean bottom nodes keyed by
 * Guid, lists of vehicles, deployment and pickup parameters, and vessel and project IDs. The
 * constructor starts every collection empty and both IDs at Guid.Empty, so readers can enumerate
 * right away, and each setter swaps in the given reference as it is.
 */
using IxbeLia.Dto;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.Mocking.DataModel
{
    public class SynefenDataModel : ISynefenDataModel
    {
        /// <summary>
        /// Only the node map is a concurrent collection; the three lists have no locking of their
        /// own.
        /// </summary>
        ConcurrentDictionary<Guid, OceanBottomNodeDto> nodes;
        public ConcurrentDictionary<Guid, OceanBottomNodeDto> Nodes
        {
            get => nodes;
            set => nodes = value;
        }

        List<VehicleDto> vehicles;
        public List<VehicleDto> Vehicles
        {
            get => vehicles;
            set => vehicles = value;
        }

        Guid vesselId;
        public Guid VesselId
        {
            get => vesselId;
            set =>
                vesselId = value;
        }

        Guid projectId;
        public Guid ProjectId
        {
            get => projectId;
            set => projectId = value;
        }

        List<DeploymentParametersDto> deploymentsParams;
        public List<DeploymentParametersDto> Deployments
        {
            get => deploymentsParams;
            set => deploymentsParams = value;
        }

        List<PickUpParametersDto> pickupsParams;
        public List<PickUpParametersDto> Pickups
        {
            get => pickupsParams;
            set => pickupsParams = value;
        }

        public SynefenDataModel()
        {
            Nodes = new ConcurrentDictionary<Guid, OceanBottomNodeDto>();
            ProjectId = Guid.Empty;
            VesselId = Guid.Empty;
            Vehicles = new List<VehicleDto>();
            Deployments = new List<DeploymentParametersDto>();
            Pickups = new List<PickUpParametersDto>();
        }
    }
}
