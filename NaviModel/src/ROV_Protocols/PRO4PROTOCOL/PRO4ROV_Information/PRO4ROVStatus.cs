namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information
{
    /// <summary>
    /// The constructor fills every section, so none of them starts out null.
    /// </summary>
    public class PRO4ROVStatus
    {
        public PRO4ROVAttitude Attitude;
        public PRO4ROVPosition Position;
        public PRO4ROVPIDController PIDController;
        public PRO4ROVThrusterState ThrusterState;

        public PRO4ROVStatus()
        {
            this.Attitude = new PRO4ROVAttitude();
            this.Position = new PRO4ROVPosition();
            this.PIDController = new PRO4ROVPIDController();
            this.ThrusterState = new PRO4ROVThrusterState();
        }
    }
}
