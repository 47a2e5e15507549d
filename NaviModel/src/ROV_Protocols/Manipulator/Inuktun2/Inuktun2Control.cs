namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2 {

    using PackageInformation;

    /// <summary>
    /// Connection to the gripper and wrist devices for the Inuktun Super Snake 2.0.
    /// </summary>
    internal class Inuktun2Control {
        private const string INUKTUN2_DEFAULT_IP = "192.168.1.64";
        private const int INUKTUN2_DEFAULT_PORT = 7449;

        private readonly Inuktun2ConnectionTemp connection;
        private readonly Inuktun2GripperControlPackage gripperControlPackage = new Inuktun2GripperControlPackage();
        private readonly Inuktun2WristControlPackage wristControlPackage = new Inuktun2WristControlPackage();
        /// <summary>
        /// These flags stop repeated zero commands from being sent while a control input stays at
        /// rest; any non-zero amplitude clears them.
        /// </summary>
        private bool zeroGripperCommandSent = false;
        private bool zeroWristCommandSent = false;

        /// <summary>
        /// Create a connection with default ip 192.168.1.64 and port 7449.
        /// </summary>
        public Inuktun2Control(NaviModel.ROV_Protocols.ROV_Information.ROVStatus status) {
            // The address and port are fixed here, and the constructor does not connect.
            this.connection = new Inuktun2ConnectionTemp(INUKTUN2_DEFAULT_IP, INUKTUN2_DEFAULT_PORT, status);
        }

        /// <summary>
        /// Control the linear motor through an amplitude in the range [-1, 1].
        /// </summary>
        /// <param name="amplitude">The gripper amplitude in the range [-1, 1].</param>
        public void ControlGripper(float amplitude) {
            //If it is 0, and there has been previously sent an amplitude of 0, then do not send more.
            if (amplitude == 0 && zeroGripperCommandSent) { return; }

            this.gripperControlPackage.SetAmplitude(amplitude);
            this.connection.Send(this.gripperControlPackage.ToByteArray());

            // The flag is only set when a connection existed for Send, so a zero dropped
            // for lack of a connection is sent again later.
            if (amplitude == 0 && this.Connected())
                zeroGripperCommandSent = true;
            else
                zeroGripperCommandSent = false;
        }

        /// <summary>
        /// Control the rotating motor through an amplitude in the range [-1, 1].
        /// </summary>
        /// <param name="amplitude">The wrist amplitude in the range [-1, 1].</param>
        public void ControlWrist(float amplitude) {
            //If it is 0, and there has been previously sent an amplitude of 0, then do not send more.
            if (amplitude == 0 && zeroWristCommandSent) { return; }

            this.wristControlPackage.SetAmplitude(amplitude);
            this.connection.Send(this.wristControlPackage.ToByteArray());

            // The flag is only set when a connection existed for Send, so a zero dropped
            // for lack of a connection is sent again later.
            if (amplitude == 0 && this.Connected())
                zeroWristCommandSent = true;
            else
                zeroWristCommandSent = false;
        }

        /// <summary>
        /// The validity of the connection to the gripper and wrist devices for the Inuktun Super Snake 2.0.
        /// </summary>
        /// <returns>Returns the connection state.</returns>
        public bool Connected() {
            return this.connection?.Connected() ?? false;
        }

        /// <summary>
        /// Destruct the gripper and wrist devices for the Inuktun Super Snake 2.0.
        /// </summary>
        public void CleanUp() {
            this.connection?.CleanUp();
        }
    }
}
