/*
 * Carries recovery-behavior settings on a MissionBehaviorModel: obstacle avoidance, the actual
 * node locations and the current node's ID.
 */
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using System.Collections.Generic;
using System;
using IxbeLia.Dto;

namespace NaviModel
{
    public class RovRecoverSabertoothModel : MissionBehaviorModel
    {
        public bool obstacleAvoidance { get; set; }
        public List<OceanBottomNodeDto> ActualLocations { get; set; }
        public Guid CurrentNodeID { get; set; }

		public RovRecoverSabertoothModel() { }

        /// <summary>
        /// Also copies instruments, events and the template flag from the given model.
        /// </summary>
        public RovRecoverSabertoothModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            Instruments = baseModel.Instruments;
            sabertoothEvents = baseModel.sabertoothEvents;
            IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }
}
