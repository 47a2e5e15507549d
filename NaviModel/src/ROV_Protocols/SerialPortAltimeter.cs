/*
 * Reads line-based text from up to two serial ports and writes the parsed values into a shared
 * ROVStatus. The constructor takes the first listed port at 9600 baud for altimeter data and the
 * second at 115200 baud for IMU data, and Open must be called before any data arrives. Each port's
 * DataReceived handler appends to its own buffer. Parse then removes each complete CRLF-terminated
 * line, sending "$PSONCMS" lines to the IMU fields and any other line to AltitudeLeft.
 */
using System;
using System.IO.Ports;
using NaviModel.ROV_Protocols.Parsing;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols
{
	class SerialPortAltimeter : IDisposable
	{
		private readonly SerialPort serialPort1;
		private readonly SerialPort serialPort2;
		private readonly NaviModel.ROV_Protocols.ROV_Information.ROVStatus status;
		private string altimeterBuffer;
		private string imuBuffer;
		/// <summary>
		/// With no ports, both port fields stay null and Open, Close and Dispose skip them through
		/// null checks; DistanceAltimeterOn is set only when at least one port exists.
		/// </summary>
		public SerialPortAltimeter(ROVStatus status, InstrumentState instrumentState)
		{
			this.status = status;
			var ports = SerialPort.GetPortNames();
			if (ports.Length == 0) return;

			instrumentState.DistanceAltimeterOn = true;
			serialPort1 = new SerialPort(ports[0], 9600, Parity.None, 8, StopBits.One);
			serialPort1.DataReceived += SerialPortAltimeterDataReceived;

			// The second port is created only when two or more port names are listed.
			if (ports.Length <= 1) return;

			serialPort2 = new SerialPort(ports[1], 115200, Parity.None, 8, StopBits.One);
			serialPort2.DataReceived += SerialPortIMUDataReceived;
		}

		/// <summary>
		/// The finalizer reuses Dispose, so handlers are detached and ports closed if the owner
		/// never disposes.
		/// </summary>
		~SerialPortAltimeter()
		{
			Dispose();
		}

		/// <summary>
		/// Open failures on either port are swallowed, so the second port is still tried if the
		/// first fails.
		/// </summary>
		public void Open()
		{
			try
			{
				serialPort1?.Open();
			}
			catch (Exception) { }
			try
			{
				serialPort2?.Open();
			}
			catch (Exception) { }
		}

		public void Close()
		{
			serialPort1?.Close();
			serialPort2?.Close();
		}

		private void SerialPortAltimeterDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (!(sender is SerialPort serialPort))
				return;

			// ReadExisting may return part of a line; the leftover text stays in the buffer until
			// a later event completes it.
			altimeterBuffer += serialPort.ReadExisting();
			Parse(ref altimeterBuffer);
		}

		private void SerialPortIMUDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (!(sender is SerialPort serialPort))
				return;

			imuBuffer += serialPort.ReadExisting();
			Parse(ref imuBuffer);
		}

		private void Parse(ref string buffer)
		{
			// An exception while parsing ends the loop silently, and the remaining text is kept
			// for the next event.
			try
			{
				// Example: the buffer "a,1\r\nb" yields package "a,1" and header "a" and leaves
				// "b"; the +2 skips the CRLF.
				while (buffer.Contains("\r\n"))
				{
					string package = buffer.Split(new string[] { "\r\n" }, StringSplitOptions.None)[0];
					buffer = buffer.Substring(package.Length + 2);
					var header = package.Split(',')[0];
					if (header == "$PSONCMS")
					{
						var obj = Parser.ParsePSONCMS(package);
						PopulateStatus(obj);
					}
					else
					{
						var obj = Parser.ParseAltimeter(package);
						PopulateStatus(obj);
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Copies the quaternion, raw acceleration, magnetic field and temperature into the status.
		/// </summary>
		private void PopulateStatus(PSONCMSPackage package)
		{
			status.IMUQuaternion0 = package.Quaternion.Q0;
			status.IMUQuaternion1 = package.Quaternion.Q1;
			status.IMUQuaternion2 = package.Quaternion.Q2;
			status.IMUQuaternion3 = package.Quaternion.Q3;
			status.IMURawAccelerationX = package.Acceleration.X;
			status.IMURawAccelerationY = package.Acceleration.Y;
			status.IMURawAccelerationZ = package.Acceleration.Z;
			status.IMURawMagX = package.MagneticField.X;
			status.IMURawMagY = package.MagneticField.Y;
			status.IMURawMagZ = package.MagneticField.Z;
			status.IMUTemperature = package.Temperature;
		}

		private void PopulateStatus(AltimeterPackage package)
		{
			status.AltitudeLeft = package.Altitude;
		}

		/// <summary>
		/// Detaches handlers and closes the ports without disposing them, and ignores any errors.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (serialPort1 != null)
				{
					serialPort1.DataReceived -= SerialPortAltimeterDataReceived;
					serialPort1.Close();
				}
				if (serialPort2 != null)
				{
					serialPort2.DataReceived -= SerialPortIMUDataReceived;
					serialPort2.Close();
				}
			}
			catch (Exception) { }
		}
	}
}
