/*
 * Mock data model holding deployments, pickups, vehicles, and project and vessel ids. Its nodes
 * sit in a concurrent dictionary keyed by Guid.
 */
using IxbeLia.Dto;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NaviModel.MissionPlan.Mocking.DataModel
{
    public interface ISynefenDataModel
    {
        List<DeploymentParametersDto> Deployments { get; set; }
        ConcurrentDictionary<Guid, OceanBottomNodeDto> Nodes { get; set; }
        List<PickUpParametersDto> Pickups { get; set; }
        Guid ProjectId { get; set; }
        List<VehicleDto> Vehicles { get; set; }
        Guid VesselId { get; set; }
    }
}
