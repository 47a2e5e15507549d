/*
 * Parses comma-separated sentences from a navigation transport stream and writes their values into
 * the ROVStatus and InstrumentState objects passed to the constructor. HandleNSDataString picks a
 * handler from the first field, and a "?" in the second field marks that sensor as unavailable.
 * The DVL handler rotates body velocities by the current attitude into north/east/down and passes
 * valid ones to dead reckoning. The mounting handler walks tag and number tokens, collecting
 * offsets in shared fields before building instrument geometry. Exceptions from any handler are
 * caught at the top and logged only in debug mode.
 */
using System;
using System.Globalization;
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.Perio;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;

namespace NaviModel.ROV_Protocols
{
    public class NSTransportDataHandler
    {
        /// <summary>
        /// Set to construction time, so before any data arrives these show when the handler was
        /// created, not when a sentence was received.
        /// </summary>
        public DateTime LatestAttitudeUpdateReceived = DateTime.Now;
        public DateTime LatestINSUpdateReceived = DateTime.Now;
        public DateTime LatestDVLUpdateReceived = DateTime.Now;

        /// <summary>
        /// Converts attitude-source degrees to the radians that Math.Cos and Math.Sin expect.
        /// </summary>
        private const double Degrees2Radians = Math.PI / 180;
        private readonly InstrumentState instrumentState;
        private readonly ROVStatus status;

        /// <summary>
        /// Scratch values filled token by token in HandleNSMNT and shared by every tag, so a tag
        /// given fewer numbers keeps values left by an earlier tag.
        /// </summary>
        private double fore;
        private double starboard;
        private double heave_NED;
        private double pitch_deg;
        private double roll_deg;
        private double yaw_deg;
        private bool flipZAxis;
        private int logCounter;

        public NSTransportDataHandler(ROVStatus status, InstrumentState instrumentState)
        {
            this.status = status;
            this.instrumentState = instrumentState;
        }

        public void HandleNSDataString(string data)
        {
            try
            {
                // Empty fields are kept, so a trailing "\r\n" leaves an empty last element:
                // "$NSGYR,123,45.6\r\n" splits to ["$NSGYR","123","45.6",""].
                var splitData = data.Split(new[] {",", "\r\n"}, StringSplitOptions.None);
                switch (splitData[0])
                {
                    case "$NSPOS":
                        HandleNSPOS(splitData);
                        break;
                    case "$NSBAT":
                        HandleNSBAT(splitData);
                        break;
                    case "$NSGYR":
                        HandleNSGYR(splitData);
                        break;
                    case "$NSMOT":
                        HandleNSMOT(splitData);
                        break;
                    case "$NSDVL":
                        HandleNSDVL(splitData);
                        break;
                    case "$NSMNT":
                        HandleNSMNT(splitData);
                        break;
                    default:
                        if (ROV.DebugMode) HandleUnknown(splitData);
                        break;
                }
            }
            catch (Exception e)
            {
                if (ROV.DebugMode) GlobalSingleton.LogError($"[Debug_NSTPDR]\t{e}");
            }
        }

        public void StartLogging()
        {
            // Not implemented
        }

        public void StopLogging()
        {
            // Not implemented
        }

        /// <summary>
        /// Exposes flipZAxis, which HandleNSDVL reads, as a DVL option, with the client object set
        /// before the additions and restored after.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            DynamicClientObject.SetClientObject(dgc, this);

            dgc.addCategory("DVL");
            dgc.addBool("Flip Z Axis", "flipZAxis", "Flips the vlaue of the Z axis from the DVL.");

            DynamicClientObject.RestoreClientObject(dgc);
        }

        private void HandleNSPOS(string[] package)
        {
            if (package.Length < 2) return;

            // Easting, northing and the latency value sit at fields 2 to 4, so field 1 is read
            // here only as the "?" marker.
            if (package[1] == "?")
            {
                instrumentState.INSOn = false;
                instrumentState.INSDataValid = false;
            }
            else
            {
                var x = double.Parse(package[2], CultureInfo.InvariantCulture);
                var y = double.Parse(package[3], CultureInfo.InvariantCulture);
                var latency = double.Parse(package[4], CultureInfo.InvariantCulture);

                status.INSEasting = x;
                status.INSNorthing = y;
                instrumentState.INSOn = true;
                // The position counts as valid only when the parsed latency value is 2 or more;
                // any smaller value keeps INSOn true but marks the data invalid.
                instrumentState.INSDataValid = latency >= 2;
            }

            // Stamped for both "?" and valid sentences, so the timestamp shows the sentence
            // arrived, not that the data was good.
            LatestINSUpdateReceived = DateTime.Now;
        }

        private void HandleNSBAT(string[] package)
        {
            if (package.Length < 2) return;

            if (package[1] == "?")
            {
                instrumentState.ExternalDepthOn = false;
                return;
            }

            // Depth is parsed strictly, so a bad depth throws before altitude is read. Altitude
            // uses TryParse, so a bad altitude leaves ExternalAltitudeOn and the stored altitude
            // as they were.
            HandleExternalDepth(package[2]);
            HandleExternalAltitude(package[3]);
        }

        private void HandleExternalDepth(string depthString)
        {
            var depth = double.Parse(depthString, CultureInfo.InvariantCulture);
            status.ExternalDepth = depth;
            instrumentState.ExternalDepthOn = true;
        }

        private void HandleExternalAltitude(string altitudeString)
        {
            // Nothing turns ExternalAltitudeOn off here. Even a "?" sentence resets only
            // ExternalDepthOn.
            if (double.TryParse(altitudeString, NumberStyles.Any, CultureInfo.InvariantCulture, out var altitude))
            {
                instrumentState.ExternalAltitudeOn = true;
                status.ExternalAltitude = altitude;
            }
        }

        private void HandleNSGYR(string[] package)
        {
            if (package.Length < 2) return;

            if (package[1] == "?")
            {
                instrumentState.ExternalGyroAvailable = false;
                return;
            }

            var heading = double.Parse(package[2], CultureInfo.InvariantCulture);

            status.ExternalHeading = heading;
            instrumentState.ExternalGyroAvailable = true;
        }

        private void HandleNSMOT(string[] package)
        {
            if (package.Length < 2) return;

            if (package[1] == "?")
            {
                instrumentState.ExternalMotionAvailable = false;
                return;
            }

            var roll = double.Parse(package[2], CultureInfo.InvariantCulture);
            var pitch = double.Parse(package[3], CultureInfo.InvariantCulture);

            status.ExternalRoll = roll;
            status.ExternalPitch = pitch;
            instrumentState.ExternalMotionAvailable = true;
        }

        private void HandleNSDVL(string[] package)
        {
            if (package.Length < 2) return;
            {
                if (package[1] == "?")
                {
                    instrumentState.DVLOn = false;
                    instrumentState.DVLDataValid = false;
                    status.Velocity_body_w_body = null;
                }
                else
                {
                    // Multiplies only the vertical velocity by -1 when the grid option is set.
                    var zFlip = flipZAxis ? -1 : 1;

                    var velocityX = double.Parse(package[2], CultureInfo.InvariantCulture);
                    var velocityY = double.Parse(package[3], CultureInfo.InvariantCulture);
                    var velocityZ = double.Parse(package[4], CultureInfo.InvariantCulture) * zFlip;

                    // Fields 2 and 3 are stored swapped: for "$NSDVL,t,0.3,1.2,..." RawXVelocity
                    // is 1.2 and RawYVelocity is 0.3.
                    status.RawXVelocity = velocityY;
                    status.RawYVelocity = velocityX;
                    status.RawZVelocity = velocityZ;
                    
                    // Rclean is filled as the 3x3 identity, so the product below leaves the
                    // swapped vector unchanged and XVelocity, YVelocity and ZVelocity equal the
                    // raw values.
                    var Rclean = new EMatrix(3,3);
                    Rclean.Add(1);
                    Rclean.Add(0);
                    Rclean.Add(0);
                    Rclean.Add(0);
                    Rclean.Add(1);
                    Rclean.Add(0);
                    Rclean.Add(0);
                    Rclean.Add(0);
                    Rclean.Add(1);
                    
                    EMatrix cleanDVLVelocity = new EMatrix(3, 1){{velocityY}, {velocityX}, {velocityZ}};
                    
                    var test2 = Rclean * cleanDVLVelocity;
                    var tmpCleanX = test2[0, 0];
                    var tmpCleanY = test2[1, 0];
                    var tmpCleanZ = test2[2, 0];

                    status.XVelocity = tmpCleanX;
                    status.YVelocity = tmpCleanY;
                    status.ZVelocity = tmpCleanZ;

                    var altitude = double.Parse(package[5], CultureInfo.InvariantCulture);
                    // Zero or negative altitude readings keep the previous DVLAltitude.
                    if (altitude > 0) status.DVLAltitude = altitude;

                    var qityStatus = int.Parse(package[6], CultureInfo.InvariantCulture);
                    // Only bit 0 of the quality field decides validity. A value of 5 (binary 101)
                    // is good, and a value of 4 is not.
                    var good = (qityStatus & (1 << 0)) != 0;
                    instrumentState.DVLDataValid = good;

                    var attitudeSource = AttitudeHandler.GetAttitudeSource();
                    var testRoll = attitudeSource.Roll * Degrees2Radians;
                    var testPitch = attitudeSource.Pitch * Degrees2Radians;
                    var testHeading = attitudeSource.Heading * Degrees2Radians;

                    // Builds the rotations about x (roll), y (pitch) and z (heading). Their
                    // product Heading*Pitch*Roll takes the body vector into a frame whose rows are
                    // stored as north, east and down. With zero roll and pitch and a heading of
                    // 90°, a body velocity of (1,0,0) becomes north 0, east 1.
                    var RollMatrix = new EMatrix(3, 3){1, 0, 0, 0, Math.Cos(testRoll), -Math.Sin(testRoll), 0, Math.Sin(testRoll), Math.Cos(testRoll)};
                    var PitchMatrix = new EMatrix(3, 3){Math.Cos(testPitch), 0, Math.Sin(testPitch), 0, 1, 0, -Math.Sin(testPitch), 0, Math.Cos(testPitch)};
                    var HeadingMatrix = new EMatrix(3, 3);
                    HeadingMatrix.Add(Math.Cos(testHeading));
                    HeadingMatrix.Add(-Math.Sin(testHeading));
                    HeadingMatrix.Add(0);
                    HeadingMatrix.Add(Math.Sin(testHeading));
                    HeadingMatrix.Add(Math.Cos(testHeading));
                    HeadingMatrix.Add(0);
                    HeadingMatrix.Add(0);
                    HeadingMatrix.Add(0);
                    HeadingMatrix.Add(1);
                    var velocityVector = new EMatrix(3, 1){status.XVelocity, status.YVelocity, status.ZVelocity};
                    // Set whether or not the quality bit passes, while only valid data reaches
                    // dead reckoning below.
                    status.Velocity_body_w_body = velocityVector; //Assuming lever arm is from body origin to DVL

                    var res = HeadingMatrix*PitchMatrix*RollMatrix*velocityVector;

                    status.velNorthing = res[0, 0];
                    status.velEasting = res[1, 0];
                    status.velDown = res[2, 0];

                    if (instrumentState.DVLDataValid)
                    {
                        // Field 1 carries the sensor time. Trimming guards against a line break
                        // left on the field.
                        var time = double.Parse(package[1].Trim('\r', '\n'), CultureInfo.InvariantCulture);

                        instrumentState.DVLOn = true;
                        DeadReckoningHandler.UpdateVelocity(velocityVector, time);
                    }
                    else
                    {
                        // An invalid quality bit marks the DVL as off even though the velocities
                        // above were already stored.
                        instrumentState.DVLOn = false;
                    }
                }

                LatestDVLUpdateReceived = DateTime.Now;
            }
        }

        private void HandleNSMNT(string[] package)
        {
            try
            {
                var currentTag = Tag.None;
                var counter = 0;
                
                // The leading "$NSMNT" starts with '$', not a letter, so it is skipped while the
                // tag is still None. For "$NSMNT,DVL,0.5,0.1,1.2,0,0,90" the DVL counter runs 0 to
                // 5, giving fore 0.5, starboard 0.1, heave 1.2 and yaw 90.
                foreach (var s in package)
                {
                    if (string.IsNullOrEmpty(s)) continue;

                    if (char.IsLetter(s[0]))
                    {
                        currentTag = GetTag(s);
                        counter = 0;
                        continue;
                    }

                    if (currentTag == Tag.None) continue;

                    if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var converted))
                    {
                        HandleTag(currentTag, converted, counter);
                        counter += 1;
                    }

                    // Runs after every non-letter token under a tag, even one that fails to parse.
                    // The geometry is rebuilt each time, and the last number in the group leaves
                    // the complete values.
                    SetInstrumentGeometry(currentTag);
                }
                
                // Set after any sentence that parses without throwing, even one with no recognised
                // tags.
                instrumentState.MountingInformationAvailable = true;
            }
            catch (Exception e)
            {
                if (ROV.DebugMode) GlobalSingleton.LogError("[Debug_NSMNT]\t" + $"Error while parsing mounting data: {e}");
                instrumentState.MountingInformationAvailable = false;
            }
            
        }

        private Tag GetTag(string s)
        {
            // Matching is a case-insensitive substring test, checked in this order, so a token
            // containing both "dvl" and "pos" becomes DVL.
            if (s.ToLower().Contains("dvl")) return Tag.DVL;
            if (s.ToLower().Contains("pos")) return Tag.POS;
            if (s.ToLower().Contains("bat")) return Tag.BAT;
            if (s.ToLower().Contains("mot")) return Tag.MOT;
            return Tag.None;
        }

        private void HandleTag(Tag currentTag, double converted, int counter)
        {
            switch (currentTag)
            {
                case Tag.DVL:
                    HandleDVLTag(converted, counter);
                    break;
                case Tag.POS:
                    HandlePOSTag(converted, counter);
                    break;
                case Tag.BAT:
                    HandleBATTag(converted, counter);
                    break;
                case Tag.MOT:
                    HandleMOTTag(converted, counter);
                    break;
            }
        }

        private void HandleDVLTag(double converted, int counter)
        {
            // Only the DVL tag sets the attitude fields, and those values stay between sentences.
            if (counter == 0) fore = converted;
            if (counter == 1) starboard = converted;
            if (counter == 2) heave_NED = converted;
            if (counter == 3) roll_deg = converted;
            if (counter == 4) pitch_deg = converted;
            if (counter == 5) yaw_deg = converted;
        }

        private void HandlePOSTag(double converted, int counter)
        {
            if (counter == 0) fore = converted;
            if (counter == 1) starboard = converted;
            if (counter == 2) heave_NED = converted;
        }

        private void HandleBATTag(double converted, int counter)
        {
            if (counter == 0) fore = converted;
            if (counter == 1) starboard = converted;
            if (counter == 2) heave_NED = converted;
        }

        private void HandleMOTTag(double converted, int counter)
        {
            if (counter == 0) fore = converted;
            if (counter == 1) starboard = converted;
            if (counter == 2) heave_NED = converted;
        }

        private void SetInstrumentGeometry(Tag tag)
        {
            switch (tag)
            {
                case Tag.DVL:
                    // Only DVL geometry takes an attitude. The other instruments get a default
                    // InstrumentAttitude.
                    status.DVLGeometry = new InstrumentGeometry(new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg));
                    break;
                case Tag.POS:
                    status.PositionGeometry = new InstrumentGeometry(new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude());
                    break;
                case Tag.BAT:
                    status.BathyGeometry = new InstrumentGeometry(new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude());
                    break;
                case Tag.MOT:
                    status.MotionGeometry = new InstrumentGeometry(new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude());
                    break;
            }
        }

        private void HandleUnknown(string[] package)
        {
            // Trace: the first call logs and leaves 1. Calls 2 to 100 only count, and call 100
            // takes the counter to 100 and resets it. Call 101 logs again, so one package in every
            // hundred is written.
            if (logCounter++ == 0) { LogPackage(package); } // log the first unknown package received (unless reset logCounter is set)
            else if (logCounter >= 100) logCounter = 0; // yield (100-1) packages between each log
        }

        private void LogPackage(string[] splitPackage)
        {
            // Joins the fields with no separator, so the logged text loses its commas.
            var unknownPackage = string.Concat(splitPackage);
            GlobalSingleton.LogError("[NaviScanTransport]\tUnknown package received: " + unknownPackage);
        }

        /// <summary>
        /// None marks no current tag. Numbers read under it are ignored, and any letter token that
        /// GetTag does not recognise maps back to it.
        /// </summary>
        private enum Tag
        {
            DVL,
            POS,
            BAT,
            MOT,
            None,
        }
    }
}
