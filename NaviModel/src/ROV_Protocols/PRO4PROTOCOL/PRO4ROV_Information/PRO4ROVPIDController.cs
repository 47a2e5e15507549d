namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information
{
    /// <summary>
    /// Plain holder of sixteen PID values for depth and heading.
    /// </summary>
    public class PRO4ROVPIDController
    {
        public float AutoDepthControllerP;
        public float AutoDepthControllerI;
        public float AutoDepthControllerD;
        public float AutoDepthControllerOutput;

        public float AutoDepthErrorP;
        public float AutoDepthErrorI;
        public float AutoDepthErrorD;
        public float AutoDepthRawOutput;

        public float AutoHeadingControllerP;
        public float AutoHeadingControllerI;
        public float AutoHeadingControllerD;
        public float AutoHeadingControllerOutput;

        public float AutoHeadingErrorP;
        public float AutoHeadingErrorI;
        public float AutoHeadingErrorD;
        public float AutoHeadingRawOutput;

        /// <summary>
        /// Field order is fixed: P, I, D and then output. Readers of the CSV depend on this order.
        /// </summary>
        public string AutoDepthController2CSVString()
        {
            return string.Join(",", this.AutoDepthControllerP, this.AutoDepthControllerI, this.AutoDepthControllerD, this.AutoDepthControllerOutput);
        }

        public string AutoDepthError2CSVString()
        {
            return string.Join(",", this.AutoDepthErrorP, this.AutoDepthErrorI, this.AutoDepthErrorD, this.AutoDepthRawOutput);
        }

        public string WholeAutoDepth2CSVString()
        {
            return AutoDepthController2CSVString() + "," + AutoDepthError2CSVString();
        }

        public string AutoHeadingController2CSVString()
        {
            return string.Join(",", this.AutoHeadingControllerP, this.AutoHeadingControllerI, this.AutoHeadingControllerD, this.AutoHeadingControllerOutput);
        }

        public string AutoHeadingError2CSVString()
        {
            return string.Join(",", this.AutoHeadingErrorP, this.AutoHeadingErrorI, this.AutoHeadingErrorD, this.AutoHeadingRawOutput);
        }

        public string WholeAutoHeading2CSVString()
        {
            return AutoHeadingController2CSVString() + "," + AutoHeadingError2CSVString();
        }

        /// <summary>
        /// Writes sixteen columns, the eight depth values before the eight heading values.
        /// </summary>
        public string WholePIDController2CSVString()
        {
            return WholeAutoDepth2CSVString() + "," + WholeAutoHeading2CSVString(); 
        }
    }
}
