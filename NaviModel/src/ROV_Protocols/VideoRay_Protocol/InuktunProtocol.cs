/*
 * Drives a manipulator over a serial line: the constructor opens the first serial port the system
 * lists, and each command method writes a fixed string to that port.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol
{
    class InuktunProtocol
    {
        private System.IO.Ports.SerialPort manipConnection;

        public InuktunProtocol()
        {
            // If no serial ports are present, GetPortNames returns an empty array, indexing
            // element 0 throws, and no instance is created.
            string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
            manipConnection = new System.IO.Ports.SerialPort
            {
                PortName = portNames[0]
            };
            manipConnection.Open();
        }

        public void OpenManipulator()
        {
            manipConnection.Write("");
        }

        public void CloseManipulator()
        {
            manipConnection.Write("");
        }

        public void RotateManipulator(bool clockwise)
        {
            if (clockwise)
            {
                manipConnection.Write("");
            }
            else
            {
                manipConnection.Write("");
            }
        }

    }
}
