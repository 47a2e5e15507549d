/*
 * Opens the first serial port the system lists at 115200 baud with 8 data bits, no parity and one
 * stop bit. It hands every received chunk to a Reach5MiniPackageParser, which writes the decoded
 * values into the given ROVStatus. The DataReceived handler reads exactly the bytes available, and
 * the parser keeps partial frames buffered until the rest arrives.
 */
using System.IO.Ports;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Connection_Information
{
    internal class Reach5MiniConnection
    {
        private readonly Reach5MiniPackageParser parser;
        private readonly SerialPort serialPort;

        public Reach5MiniConnection(ROVStatus status)
        {
            this.parser = new Reach5MiniPackageParser(status, 200);
            string portName = SerialPort.GetPortNames()[0];

            this.serialPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            this.serialPort.DataReceived += this.SerialPort_DataReceived;
            this.serialPort.ReadTimeout = 200;
            this.serialPort.Open();
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int byteLength = this.serialPort.BytesToRead;
            byte[] data = new byte[byteLength];
            this.serialPort.Read(data, 0, byteLength);

            this.parser.Parse(data);
        }
    }
}
