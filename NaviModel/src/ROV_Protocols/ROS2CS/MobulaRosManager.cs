/*
 * Connects the vehicle's status and sensor handlers to ROS topics through a shared RosManager. The
 * constructor registers one subscribed wrench topic and three published topics, then each Loop
 * call first reads incoming messages and then publishes. A received wrench is stored in the public
 * wrench field for other code to read. Odometry and orientation are assembled fresh on each call
 * from the static Position, Heave and Attitude handlers and from ROVStatus velocities. The public
 * outputWrench field is only read here and is sent unchanged on every loop.
 */
using Alvetro.Common.MGeometry;
using geometry_msgs.msg;
using nav_msgs.msg;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using System.Linq;

namespace NaviModel.ROV_Protocols.ROS2CS
{
    class MobulaRosManager
    {
        // Parsing infomations from robot's internal state to the ros service
        private ROVStatus status;

        // All rossubscribe and publish is starting from  here
        private RosManager rosManager;

        public Alvetro.Common.MGeometry.SE3.Wrench wrench = new Alvetro.Common.MGeometry.SE3.Wrench(new Alvetro.Common.MGeometry.EMatrix(6, 1) { 0, 0, 0, 0, 0, 0 });
        public Alvetro.Common.MGeometry.SE3.Wrench outputWrench = new Alvetro.Common.MGeometry.SE3.Wrench(new Alvetro.Common.MGeometry.EMatrix(6, 1) { 0, 0, 0, 0, 0, 0 });

        /// <summary>
        /// Topics are registered before the constructor returns, so Loop can be called as soon as
        /// the object exists.
        /// </summary>
        public MobulaRosManager(ROVStatus status, RosManager rosManager)
        {
            this.status = status;
            this.rosManager = rosManager;
            Initialize();
        }

        private void Initialize()
        {
            InitializeTopics();
            InitializeValues();
        }

        private void InitializeTopics()
        {
            // Only the commanded wrench is subscribed, through the subscriber node; the applied
            // wrench, odometry and orientation all go out through the publisher node.
            rosManager.StartTopic(RosManager.Topic.mobulaWrench, "mobula/rov/wrench", RosManager.Nodes.ROVLoopSubscriber);
            rosManager.StartTopic(RosManager.Topic.mobulaOutputWrench, "mobula/rov/appliedwrench", RosManager.Nodes.ROVLoopPublisher);
            rosManager.StartTopic(RosManager.Topic.mobulaOdometry, "/mobula/rov/odometry", RosManager.Nodes.ROVLoopPublisher);
            rosManager.StartTopic(RosManager.Topic.mobulaOrientation, "/mobula/rov/orientation", RosManager.Nodes.ROVLoopPublisher);
        }

        private void InitializeValues()
        {
            wrench = new Alvetro.Common.MGeometry.SE3.Wrench();
        }



        public void Loop()
        {
            // Receiving before publishing means a wrench that arrives during this call is stored
            // before the outputs are sent.
            SubscriptionLoop();
            PublisherLoop();
        }

        private void SubscriptionLoop()
        {
            ReceiveWrench();
        }
        private void ReceiveWrench()
        {
            // When no message comes back, the wrench field keeps its previous value, so the last
            // command persists across loops.
            geometry_msgs.msg.Wrench wrenchMsg = (geometry_msgs.msg.Wrench)rosManager.RecieveRosMessage(RosManager.Topic.mobulaWrench);
            if (wrenchMsg != null)
            {
                // Rows 0-2 carry torque and rows 3-5 carry force; swapping these groups would swap
                // torque and force in the stored wrench.
                EMatrix wrenchValues = new EMatrix(6, 1)
                {
                    wrenchMsg.Torque.X,wrenchMsg.Torque.Y,wrenchMsg.Torque.Z,
                    wrenchMsg.Force.X,wrenchMsg.Force.Y,wrenchMsg.Force.Z
                };
                wrench = new Alvetro.Common.MGeometry.SE3.Wrench(wrenchValues);
            }
        }


        private void PublisherLoop()
        {
            PublishOdometry();
            PublishOrientation();
            PublishOutputWrench();
        }

        private void PublishOdometry()
        {
            IDepthSource heave = HeaveHandler.GetHeaveSource();
            IAttitudeSource attitude = AttitudeHandler.GetAttitudeSource();
            IPositionSource position = PositionHandler.GetPositionSource();

            // Northing, easting and depth fill rows 0, 1 and 2. A row whose source is unavailable
            // keeps the matrix's initial value and is still published.
            EMatrix odometryValues = new EMatrix(3, 1);

            if (PositionHandler.PositionAvailable)
            {
                odometryValues[0, 0] = position.Northing;
                odometryValues[1, 0] = position.Easting;

            }
            if (HeaveHandler.DepthAvailable)
                odometryValues[2, 0] = heave.Depth;


            // The odometry message always carries four zero orientation values; the actual
            // attitude is sent separately on the orientation topic.
            EMatrix orientationValues = new EMatrix(4, 1)
            {
                0, 0, 0, 0
            };

            EMatrix linearVelocity = new EMatrix(3, 1)
            {
                status.XVelocity, status.YVelocity, status.ZVelocity,
            };

            EMatrix angularVelocity = new EMatrix(3, 1)
            {
                status.RateOfTurnX,status.RateOfTurnY, status.RateOfTurnZ,
            };

            Odometry rosMessage = RosManager.CreateOdometry(odometryValues, orientationValues, linearVelocity, angularVelocity, "Mobula ROV");
            rosManager.AddMessageToRos(RosManager.Topic.mobulaOdometry, rosMessage);
        }

        private void PublishOrientation()
        {
            IAttitudeSource attitude = AttitudeHandler.GetAttitudeSource();
            EMatrix orientationValues = new EMatrix(3, 1);

            // All three angles depend only on HeadingAvailable. When it is false, roll, pitch and
            // heading keep the matrix's initial values.
            if (AttitudeHandler.HeadingAvailable)
            {
                orientationValues[0, 0] = attitude.Roll;
                orientationValues[1, 0] = attitude.Pitch;
                orientationValues[2, 0] = attitude.Heading;


            }


            Vector3Stamped rosMessage = RosManager.CreateVector3Stamped(orientationValues, "Mobula ROV");
            rosManager.AddMessageToRos(RosManager.Topic.mobulaOrientation, rosMessage);
        }

        private void PublishOutputWrench()
        {
            // Whatever outputWrench holds is published on every loop, even if it has not changed
            // since the previous call.
            geometry_msgs.msg.Wrench outputWrenchMsg = RosManager.CreateWrench(outputWrench);
            rosManager.AddMessageToRos(RosManager.Topic.mobulaOutputWrench, outputWrenchMsg);
        }
    }

}
