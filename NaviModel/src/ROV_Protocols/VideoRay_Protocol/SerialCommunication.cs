
/*
 * Wraps a serial port so that setting half-second read and write timeouts and opening on a given
 * port and baud rate report failure as false instead of throwing.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol
{
    class SerialCommunication :
        System.IO.Ports.SerialPort
    {

        public bool Initialzie()
        {
            try
            {
                ReadTimeout = 500;
                WriteTimeout = 500;
            }
            catch (System.Exception e)
            {
                GlobalSingleton.LogError("Failed to initialize serial communication.");
                return false;
            }

            GlobalSingleton.LogMessage("Serial communication successfully initialized.");
            return true;
        }

        public bool Open(string port, int baudRate)
        {
            try
            {
                // SerialPort refuses a new PortName while open, so an open port is closed first.
                if (IsOpen) { Close(); }
                PortName = port;
                BaudRate = baudRate;
                Open();
            }
            catch (System.Exception e)
            {
                // Any failure returns false without logging.
                return false;
            }
            return true;
        }
    }
}
