/*
 * Provides the settings panel that links the ROV to a navigation unit reached over the network.
 * The user enters an IP and port, pings the address, picks a waypoint, then can initialize or
 * reset the position source and toggle station keeping. A ping runs on a background task and
 * records both the reply status and the endpoint that later sends use. Initialize and Reset
 * therefore stay disabled until a ping has succeeded and a waypoint is chosen. Initialize marks
 * the position handler as initializing at the waypoint, restarts station keeping if a complex
 * controller is active, and sends one NMEA GGA sentence built from the waypoint's position over
 * UDP.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling;
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;


namespace NaviModel.ROV_Controllers.Settings
{
    class MobulaSprintNavSettings : Host
    {
        private ROVModeState modeState;
        private IControllerManager controllerManager;
        private IHeaveSource heaveSource;

        private Ping pingSender = new Ping();
        private IPStatus ipStatus = IPStatus.Unknown;
        /// <summary>
        /// Reduces the last ping result to success or fail for display; Unknown and every other
        /// non-success status show fail.
        /// </summary>
        private string PingStatus { get { if (this.ipStatus == IPStatus.Success) return "success"; else return "fail"; } }
        private int port;
        private string ip;
        /// <summary>
        /// One UDP client is reused for every GGA send.
        /// </summary>
        private UdpClient client = new UdpClient();
        private Task pingTask;
        /// <summary>
        /// Set by PingTask when the entered ip parses as an address. SendGGA takes only its address
        /// and uses the current port field.
        /// </summary>
        private IPEndPoint endPoint;

        private Waypoint waypoint;

        public MobulaSprintNavSettings(ROVModeState modeState, IControllerManager controllerManager)
        {
            this.modeState = modeState;
            this.controllerManager = controllerManager;
            this.heaveSource = HeaveHandler.GetHeaveSource();
        }

        private void ButtonsInitializeReset(int index)
        {
            if (index == 0) ButtonInitialize();
            else if (index == 1) ButtonReset();
        }
        private void ButtonInitialize()
        {
            PositionHandler.INSIsInitializing(true, this.waypoint.Northing, this.waypoint.Easting);
            // A running complex controller is removed and a new StationKeepingController added in
            // its place; if none is active, no controller is started here.
            if (this.controllerManager.IsComplexControllerActive)
            {
                this.controllerManager.RemoveComplexController();
                this.controllerManager.AddComplexController<StationKeepingController>();
            }
            SendGGA();
        }
        private void ButtonReset()
        {
            PositionHandler.INSIsInitializing(false, double.NaN, double.NaN);
            if (this.controllerManager.IsComplexControllerActive)
            {
                this.controllerManager.RemoveComplexController();
                this.controllerManager.AddComplexController<StationKeepingController>();
            }
        }

        private void SendGGA()
        {
            // Fix quality, satellite count, HDOP and altitude are fixed values written into the
            // sentence, not measurements.
            int fixQuality = 4;
            int numSatellites = 8;
            double hdop = 1.4;
            double altitude = 0.0;
            // Easting and northing are converted to longitude and latitude by the model's geodesy;
            // y is passed on as latitude and x as longitude.
            var latLon = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(new Alvetro.Common.MGeometry.EVector2D(waypoint.Easting, waypoint.Northing));
            string ggaString = CreateGGAString(DateTime.UtcNow, latLon.y, latLon.x, fixQuality, numSatellites, hdop, altitude, 0);
            byte[] data = Encoding.UTF8.GetBytes(ggaString);
            // Sent without awaiting. endPoint is set here because the button that calls this is
            // enabled only after a successful ping, which assigned it.
            client.SendAsync(data, data.Length, new IPEndPoint(endPoint.Address, this.port));
        }
        private static string CreateGGAString(DateTime utcTime, double latitude, double longitude, int fixQuality, int numSatellites, double hdop, double altitude, double geoidSeparation)
        {
            string time = utcTime.ToString("HHmmss.fff", CultureInfo.InvariantCulture);
            string lat = ConvertToNmeaFormat(latitude, true);
            string lon = ConvertToNmeaFormat(longitude, false);

            // Formatted with the invariant culture, so decimals use a dot: 8 satellites become 08,
            // HDOP 1.4 stays 1.4, and a separation of 0 becomes 0.000.
            string sentence = FormattableString.Invariant($"$MBGGA,{time},{lat},{lon},{fixQuality},{numSatellites:D2},{hdop:F1},{altitude:F1},M,{geoidSeparation:F3},M,2.2,0362");
            string checksum = CalculateChecksum(sentence);

            // The checksum follows '*', and CRLF ends the sentence.
            string data = sentence + "*" + checksum + "\r\n";
            return data;
        }
        private static string ConvertToNmeaFormat(double coordinate, bool isLatitude)
        {
            string direction = "";
            if (isLatitude)
            {
                direction = coordinate >= 0 ? "N" : "S";
            }
            else
            {
                direction = coordinate >= 0 ? "E" : "W";
            }

            // The hemisphere comes from the sign; the magnitude is then split into whole degrees
            // and decimal minutes. Latitude -33.5 gives 33 degrees and 30 minutes, so
            // 3330.00000,S. Longitude 10.25 gives 01015.00000,E, with three degree digits.
            coordinate = Math.Abs(coordinate);
            int degrees = (int)coordinate;
            double minutes = (coordinate - degrees) * 60.0;

            // Format as DDMM.MMMMM with a fixed number of decimal places
            string format = isLatitude ? "{0:00}{1:00.00000}" : "{0:000}{1:00.00000}";

            return $"{string.Format(CultureInfo.InvariantCulture, format, degrees, minutes)},{direction}";
        }
        private static string CalculateChecksum(string sentence)
        {
            int checksum = 0;
            // XORs every character after the leading '$' to the end. It is called before '*' is
            // appended, so this covers the whole body. For $AB, 0x41 XOR 0x42 = 0x03, written as
            // 03.
            for (int i = 1; i < sentence.Length; i++) // Start after the '$' character
            {
                checksum ^= sentence[i];
            }
            return checksum.ToString("X2"); // Convert to hexadecimal
        }

        private void OnPingClick(int index)
        {
            if (index == 0) OnPing();
            else if (index == 1) OnPingCancel();
        }

        private void OnPing()
        {
            // A second ping is not started while one is running.
            if (this.pingTask != null && this.pingTask.Status == TaskStatus.Running) return;
            this.pingTask = new Task(PingTask);
            this.pingTask.Start();
        }

        private void OnPingCancel()
        {
            // Returns without acting, so a ping already sent runs until it gets a reply or reaches
            // its 2000 ms timeout.
            return;
        }

        private bool IsPinging()
        {
            if (this.pingTask != null && this.pingTask.Status == TaskStatus.Running) return true;
            return false;
        }

        private void PingTask()
        {
            try
            {
                // The ping waits up to 2000 ms. The ip must also parse as a literal address;
                // otherwise the status becomes Unknown and no endpoint is set, even if the ping
                // itself got a reply.
                PingReply reply = this.pingSender.Send(this.ip, 2000);
                if (!IPAddress.TryParse(this.ip, out var result)) { this.ipStatus = IPStatus.Unknown; return; }
                this.endPoint = new IPEndPoint(result, this.port);
                this.ipStatus = reply.Status;
            }
            catch
            {
                // Any exception from the ping leaves status Unknown, which the panel shows as
                // fail.
                this.ipStatus = IPStatus.Unknown;
            }
        }

        private bool PingSucceeded()
        {
            return this.ipStatus == IPStatus.Success;
        }

        private void ToggleStationKeeping()
        {
            // When station keeping is on, the active complex controller is removed; otherwise
            // station keeping is added.
            if (this.modeState.StationKeepingOn)
            {
                this.controllerManager.RemoveComplexController();

            }
            else
            {
                this.controllerManager.AddComplexController<StationKeepingController>();
            }
        }
        public void ExposeGui(Handler handler)
        {
            handler.LabelHeader("Sprint Nav Settings");
            handler.Int("port", ref this.port);
            handler.StringButton("ip", ref this.ip, new string[] { "Ping", "Cancel" }, OnPingClick);
            handler.String("Ping result", PingStatus);
            handler.LabelHeader("Initialization");
            // The waypoint selector is wired through four ObjectSelector callbacks: label,
            // interactive select, save key, and setting the waypoint from a key.
            handler.StringButtonsReadOnly("Select waypoint          ", new string[] { "..." },
            () => { return ObjectSelector.getLabel(waypoint); },
            (i) => { ObjectSelector.select(ref this.waypoint); },
            () => { return ObjectSelector.getSaveKey(waypoint); },
            (s) => { ObjectSelector.set(s, ref this.waypoint); }
            );
            handler.Button("Toggle StationKeeping", ToggleStationKeeping);
            // Enabled only when the last ping succeeded and a waypoint is chosen. ButtonInitialize
            // then runs with a waypoint and the endPoint set by that ping.
            handler.Buttons("InitializeAndStartStationKeeping", new string[] { "Initialize", "Reset" }, ButtonsInitializeReset, null, PingSucceeded() && this.waypoint != null);
        }
    }
}
