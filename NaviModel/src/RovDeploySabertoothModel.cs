/*
 * Carries deploy-behavior settings on a MissionBehaviorModel: an obstacle-avoidance flag, the
 * intended node locations and the current node's ID.
 */
using System;
using System.Collections.Generic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using IxbeLia.Dto;

namespace NaviModel
{
    public class RovDeploySabertoothModel : MissionBehaviorModel
    {
        public bool obstacleAvoidance { get; set; }
        public List<OceanBottomNodeDto> IntendedLocations { get; set; }
        public Guid CurrentNodeID { get; set; }
        /// <summary>
        /// Also copies instruments, events and the template flag from the given base model.
        /// </summary>
        public RovDeploySabertoothModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
        public RovDeploySabertoothModel() { }
    }
}
