/*
 * Splits a requested 6x1 wrench between flaps and thrusters. Flaps are driven first from their own
 * allocation matrix; the lift wrench each flap then produces is moved into the frame of the
 * request and summed. Thrusters are allocated only the remainder. The matrices and the H_com_co
 * transform are replaced through Update by tag, and ROVStatus supplies the body velocity read on
 * every Apply.
 */
using System.Linq;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
using NaviModel.ROV_Protocols.ROV_Information;

using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.Control_Allocation
{
	class ROVThrusterFlapsAllocator : IThrusterAllocator, IUpdateable
    {
        //Thruster Part
        private BaseActuatorFrame actuatorFrame;                         // Collection of current thrusters

		private EMatrix actuatorAllocationMatrix;

		// Thruster Part
		EMatrix thrusterAllocationMatrix;

		// Control Surface Part
		EMatrix flapsAllocationMatrix;

		/// <summary>
		/// Second transform applied to each flap's lift wrench, after its own H_co_instrument step;
		/// replaced through the COM tag in Update.
		/// </summary>
		TF H_com_co;

		ROVStatus status;

		public ROVThrusterFlapsAllocator(BaseActuatorFrame actuatorFrame, ROVStatus status, TF H_com_co)
        {
            this.ThrusterFrameAvailable(actuatorFrame);
            this.actuatorFrame = actuatorFrame;

            this.status = status;
            this.H_com_co = H_com_co;
        }


        public void Apply(EMatrix wrench)
        {
            //Control Surface Part
            EMatrix actuatorActuations = flapsAllocationMatrix * wrench;

            // The counter i tracks position in this filtered sequence, so row i of the flap result
            // belongs to the i-th flap in actuator order.
            var flapActuators = actuatorFrame.Actuators.Where(actuator => actuator.GetActuatorType() == ActuatorType.Flap);
            int i = 0;

            EMatrix totalLiftInducedWrench = new EMatrix(6, 1);                 //6x1 Zero dynamic size EMatrix 

            foreach(BaseFlap flap in flapActuators)
            {
				// Without a body velocity the flap gets only its command; otherwise the negated
				// body velocity, rotated into the flap's instrument frame by the transposed
				// rotation, supplies its first component as a second argument.
				if (status.Velocity_body_w_body is null)
					flap.ComputeActuation(actuatorActuations[i, 0]);
				else
				{
					EMatrix velocity_instrument_earth_body = flap.Geometry.H_co_instrument.rot.t() * (-status.Velocity_body_w_body);
					flap.ComputeActuation(actuatorActuations[i, 0], velocity_instrument_earth_body[0, 0]);
				}

				// The lift wrench is moved from the flap frame by H_co_instrument, then by
				// H_com_co, before being added to the total.
				EMatrix liftInducedWrench = SE3.FADjoint((EMatrix)flap.Geometry.H_co_instrument) * flap.GetLiftWrenchInFlapFrame();

                totalLiftInducedWrench = totalLiftInducedWrench + SE3.FADjoint((EMatrix)H_com_co) * liftInducedWrench;
                i = i + 1;
            }

            //Thruster Part
            EMatrix thrusterWrench = wrench - totalLiftInducedWrench;
            EMatrix thrusterActuations = thrusterAllocationMatrix * thrusterWrench;

            // Thruster rows are indexed like flap rows, by position among thrusters only, so
            // thrusterAllocationMatrix rows follow thruster order in the frame.
            var thrusterActuators = actuatorFrame.Actuators.Where(actuator => actuator.GetActuatorType() == ActuatorType.Thruster);
            i = 0;

            foreach (BaseThruster thruster in thrusterActuators)
            {
                thruster.ComputeActuation(thrusterActuations[i, 0]);
                i++;
            }
        }

        /// <summary>
        /// The array's first element picks which field the second element replaces; the COM tag
        /// wraps its matrix in a new TF. Null is always returned.
        /// </summary>
        public object Update(object update)
        {
			if (update is BaseActuatorFrame thrusterFrame)
				actuatorFrame = thrusterFrame;

			if (update is object[] array)
            {
				if (array[0] is string text)
				{
					if (text == "thrustermatrix")
						thrusterAllocationMatrix = (EMatrix)array[1];
					else if (text == ControlAllocationManager.AllocationMatrixUpdate)
						actuatorAllocationMatrix = (EMatrix)array[1];
					else if (text == ControlAllocationManager.FlapsMatrixUpdate)
						flapsAllocationMatrix = (EMatrix)array[1];
					else if (text == ControlAllocationManager.COMUpdate)
						H_com_co = new TF((EMatrix)array[1]);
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
