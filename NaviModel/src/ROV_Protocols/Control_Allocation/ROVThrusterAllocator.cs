/*
 * Maps a requested 6x1 wrench onto a frame's actuators by multiplying it with an allocation matrix
 * and passing each result row to the actuator at the same index. The matrix is assigned only in
 * Update, and Update can also swap in a new actuator frame.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;

using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;


namespace NaviModel.ROV_Protocols.Control_Allocation
{
    class ROVThrusterAllocator : IThrusterAllocator, IUpdateable
    {
        private BaseActuatorFrame actuatorFrame;                         // Collection of current Actuator(s)

		private EMatrix actuatorAllocationMatrix;

        public ROVThrusterAllocator(BaseActuatorFrame actuatorFrame)
        {
            this.ThrusterFrameAvailable(actuatorFrame);
            this.actuatorFrame = actuatorFrame;
        }


        public void Apply(EMatrix wrench)
        {
			// Row i of the product is the command for Actuators[i], so the matrix needs at least
			// as many rows as the frame has actuators.
			EMatrix actuatorActuations = actuatorAllocationMatrix * wrench;

            for (int i = 0; i < actuatorFrame.Actuators.Count; i++)
                actuatorFrame.Actuators[i].ComputeActuation(actuatorActuations[i, 0]);
        }

        /// <summary>
        /// Takes either a replacement frame or an array of tag then matrix; only the allocation tag
        /// is acted on, and null is always returned.
        /// </summary>
        public object Update(object update)
        {
			if (update is BaseActuatorFrame thrusterFrame)
				actuatorFrame = thrusterFrame;

			if (update is object[] array)
            {
				if (array[0] is string text)
				{
					if (text == ControlAllocationManager.AllocationMatrixUpdate)
						actuatorAllocationMatrix = (EMatrix)array[1];
				}
            }

            return null;
        }

        /// <summary>
        /// False for a null frame or one with no actuators.
        /// </summary>
        private bool ThrusterFrameAvailable(BaseActuatorFrame actuatorFrame)
        {
            if (actuatorFrame is null) return false;
            if (actuatorFrame.Actuators.Count == 0) return false;
            return true;
        }
    }
}
