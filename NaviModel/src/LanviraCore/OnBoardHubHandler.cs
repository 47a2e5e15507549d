/*
 * Connects to an autopilot service over gRPC and keeps three background loops running against it.
 * One loop reads the autopilot's output stream and sends status, debug and bridge messages to live
 * data and alerts. One streams joystick values while manual control is granted, and one streams an
 * auto-control string while auto control is active. The loops share state through fields: the
 * output reader sets thrustersEnabled and the receive time, TakeManualControl and
 * ReleaseManualControl set the static manual-control flag, and SendAutoControl sets the control
 * string and its flag. Unary calls for survey speed, thrusters and heartbeat reuse the session ID
 * fetched once in the constructor, so they depend on that fetch having worked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Grpc.Core;
using Alvetro.Common.AlertCenter;
using Google.Protobuf;

namespace NaviModel.LanviraCore
{
    /// <summary>
    /// Each instance holds one channel to the endpoint given to its constructor; the directory and
    /// project clients are only created by the test routines, which point at fixed loopback
    /// endpoints instead.
    /// </summary>
    class OnBoardHubHandler
    {
        /// <summary>
        /// Assigned in the constructor before any loop thread starts, since all three loops call it
        /// on their first pass.
        /// </summary>
        private AlvetroAutoPilotService.AlvetroAutoPilotService.AlvetroAutoPilotServiceClient AutoPilotClient;
        private ProjectManagementService.ProjectManagementService.ProjectManagementServiceClient pmClient;
        private DirectoryService.DirectoryService.DirectoryServiceClient dirClient;
        
        /// <summary>
        /// False only when the constructor's endpoint is a loopback address; Heartbeat checks it
        /// and sends nothing in that case.
        /// </summary>
        private bool remoteInstance = true;
        private ENMSelectable parent;
        /// <summary>
        /// Written only by ReadAutoPilotOutput from each status message's thruster field, so it
        /// reflects the last status received rather than the reply to EnableThrusters or
        /// DisableThrusters.
        /// </summary>
        public bool thrustersEnabled { get; private set; }
        protected Thread statusUpdateThread;
        protected Thread manualInputThread;
        protected Thread autoControlThread;
        /// <summary>
        /// Static, so all instances share one grant flag: a grant through one handler makes the
        /// manual loop of every handler stream input. Set by TakeManualControl and cleared by
        /// ReleaseManualControl.
        /// </summary>
        private static bool manualControlGranted = false;
        /// <summary>
        /// Time of the latest output-stream message; MinValue means none since start or since the
        /// last timeout alert, which keeps the timeout from firing before any message arrives and
        /// from firing again for the same silence.
        /// </summary>
        private DateTime lastReceivedAutoPilotOutput = DateTime.MinValue;
        /// <summary>
        /// Milliseconds of silence after which ReadAutoPilotOutput raises its timeout alert.
        /// </summary>
        private int AutoPilotOutputTimeout = 5000;
        /// <summary>
        /// Polled by the auto-control loop; SendAutoControl sets it, TakeManualControl clears it
        /// when control is granted, and clearing it ends the open auto-control stream.
        /// </summary>
        public bool autoControlActive = false;

        /// <summary>
        /// Last string given to SendAutoControl; the auto-control loop resends it every 100 ms
        /// until the flag is cleared, so one call keeps the same string going out.
        /// </summary>
        private string autoControlString = string.Empty;
        
        /// <summary>
        /// Optional joystick source set by LinkJoysticInputData; while null the manual loop sends a
        /// fixed default array.
        /// </summary>
        private Func<int[]> GetJoystickInput;

        /// <summary>
        /// Stays null if GetSessionID throws, and every later read of id.SessionID then throws a
        /// NullReferenceException, which the methods that wrap their calls in try turn into an
        /// alert.
        /// </summary>
        private readonly AlvetroAutoPilotService.sessionIDMsg id;

        /// <summary>
        /// Builds an insecure channel to the endpoint, fetches a session ID, then starts the three
        /// loop threads. A failed session fetch only raises an alert, so the threads still start;
        /// any other exception before they start is only logged and leaves the handler with no
        /// loops.
        /// </summary>
        public OnBoardHubHandler(IPEndPoint ip, ENMSelectable parent)
        {
            this.parent = parent;
            try
            {
                Channel channel = new Channel(string.Format("{0}:{1}", ip.Address, ip.Port), ChannelCredentials.Insecure);
                GlobalSingleton.LogMessage(string.Format("Connecting to OnBoardHandler at  {0}:{1}.", ip.Address, ip.Port));

                if (IPAddress.IsLoopback(ip.Address))
                {
                    remoteInstance = false; // AutoPilot Heartbeat Stream does not support local loopback (GRPC Flow Control is a little basic).
                }
                else
                {
                    remoteInstance = true;
                }

                // The client must exist before the threads below start, since each loop calls it
                // right away.
                AutoPilotClient = new AlvetroAutoPilotService.AlvetroAutoPilotService.AlvetroAutoPilotServiceClient(channel);

                // retrieve session ID from AutoPilot
                try
                {
                    id = AutoPilotClient.GetSessionID(new AlvetroAutoPilotService.roleMsg { Role = AlvetroAutoPilotService.Role.Loadsys });
                    GlobalSingleton.LogMessage("Session ID: " + id.SessionID);
                }
                catch (Exception e)
                {
                    Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_ID", string.Format("Exception in GetSessionID: {0}.", e), DateTime.Now);
                }

                // Stream update thread
                statusUpdateThread = new Thread(() => ReadAutoPilotOutput());
                statusUpdateThread.Name = "Alvetro Autopilot status update";
                // Each loop method is async void and runs on its own Thread; a plain thread has no
                // synchronization context, so after the first await that does not finish at once
                // the loop continues on thread-pool threads.
                statusUpdateThread.Start();

                manualInputThread = new Thread(() => manualInput());
                manualInputThread.Name = "Alvetro Autopilot manual input";
                manualInputThread.Start();


                autoControlThread = new Thread(() => SendAutoControlThread());
                autoControlThread.Name = "Alvetro Autopilot Auto Control";
                autoControlThread.Start();

            }
            catch (Exception e)
            {
                GlobalSingleton.LogError(e.ToString());
            }
        }

        /// <summary>
        /// Sends nothing itself: it swaps the string and raises the flag, and the auto-control loop
        /// picks both up on its next pass.
        /// </summary>
        public void SendAutoControl(string s)
        {
            autoControlString = s;
            autoControlActive = true;
        }

        /// <summary>
        /// Runs forever. Each pass opens a client stream, writes the current string every 100 ms
        /// while autoControlActive holds, then completes the stream and awaits the server's empty
        /// reply. While the flag is false a pass opens and closes an empty stream, so idle time
        /// means a new call about every 50 ms plus round trip. Any exception raises an alert and
        /// the next pass opens a fresh stream.
        /// </summary>
        private async void SendAutoControlThread()
        {
            Thread.CurrentThread.IsBackground = true;
            while(true)
            {
                try
                {
                    using (var call = AutoPilotClient.AutoPilotControl())
                    {
                        while (autoControlActive)
                        {
                            // The string also goes to live data on every send, so the display
                            // shows each repeat, not only changes.
                            GlobalSingleton.LiveDataHandler.AddData(parent, autoControlString, "Auto Control Output", "ALVETRO AutoPilot");

                            AlvetroAutoPilotService.AutoControlMsg msg = new AlvetroAutoPilotService.AutoControlMsg { ControlString = autoControlString };

                            await call.RequestStream.WriteAsync(msg);
                            Thread.Sleep(100);
                        }

                        // The request side must be completed before awaiting ResponseAsync; the
                        // server's reply to a client stream only comes after the client closes it.
                        await call.RequestStream.CompleteAsync();

                        AlvetroAutoPilotService.emptyMsg ack = await call.ResponseAsync;
                    }
                }
                catch (Exception e)
                {
                    Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_AC", string.Format("Exception in SendAutoControl stream: {0}.", e), DateTime.Now);
                }
                // Pause between streams, also after errors, so an unreachable server is retried
                // about every 50 ms.
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Blocking unary call carrying the session ID; errors, including a null session ID, become
        /// an alert and are not rethrown, so callers cannot tell failure from success.
        /// </summary>
        public void SetSurveySpeed(float surveySpeedMs)
        {
            try
            {
                AlvetroAutoPilotService.SurveySpeedMsg msg = new AlvetroAutoPilotService.SurveySpeedMsg {
                    SessionID = id.SessionID,
                    SurveySpeed = surveySpeedMs
                };
                GlobalSingleton.LogMessage(string.Format("Setting SurveySpeed (mps) to {0}", msg.SurveySpeed));
                AutoPilotClient.SetSurveySpeed(msg);
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_SSSMPS", string.Format("Exception in SetSurveySpeed: {0}.", e), DateTime.Now);
            }
        }

        /// <summary>
        /// Same flow as SetSurveySpeed but calls the default-speed RPC, again with the session ID
        /// in the message.
        /// </summary>
        public void SetDefaultSurveySpeedMps(float surveySpeedMs)
        {
            try
            {
                AlvetroAutoPilotService.SurveySpeedMsg msg = new AlvetroAutoPilotService.SurveySpeedMsg
                {
                    SessionID = id.SessionID,
                    SurveySpeed = surveySpeedMs
                };
                GlobalSingleton.LogMessage(string.Format("Setting Default SurveySpeed (mps) to {0}", msg.SurveySpeed));
                AutoPilotClient.SetDefaultSurveySpeedMps(msg);
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_SDSSMPS", string.Format("Exception in SetDefaultSurveySpeedMps: {0}.", e), DateTime.Now);
            }
        }

        /// <summary>
        /// Returns 0 when the call fails, so a 0 result can mean either a stored default of 0 or an
        /// error that was only alerted. Unlike the setters it sends an empty message, not the
        /// session ID.
        /// </summary>
        public float GetDefaultSurveySpeed()
        {
            float defaultSurveySpeed = 0;
            try
            {
                defaultSurveySpeed = AutoPilotClient.GetDefaultSurveySpeedMps(new AlvetroAutoPilotService.emptyMsg()).SurveySpeed;
                GlobalSingleton.LogMessage(string.Format("Read Default SurveySpeed (mps): {0}", defaultSurveySpeed));
            }
            catch(Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_GDSSMPS", string.Format("Exception in GetDefaultSurveySpeed: {0}.", e), DateTime.Now);
            }
            return defaultSurveySpeed;
        }

        /// <summary>
        /// async void, so callers get control back at the first await and cannot await the outcome.
        /// The check after the reply reads thrustersEnabled, which only changes when
        /// ReadAutoPilotOutput handles a status message; the reply itself is not inspected, so the
        /// logged outcome depends on whether a status with thrusters enabled arrived before the
        /// reply.
        /// </summary>
        public async void EnableThrusters()
        {
            try
            {
                var reply = await AutoPilotClient.ThrusterEnableAsync(new AlvetroAutoPilotService.ThrusterEnableMsg
                {
                    SessionID = id.SessionID,
                    ThrusterEnable = AlvetroAutoPilotService.ThrusterEnable.TeEnable
                });
                if (thrustersEnabled)
                {
                    GlobalSingleton.LogMessage("Thrusters enabled.");
                }
                else
                {
                    Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_ET_FAIL", "Failed to enable thrusters.", DateTime.Now);
                }
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_ET", string.Format("Exception in EnableThrusters: {0}.", e), DateTime.Now);
            }
        }

        /// <summary>
        /// Sends one blocking heartbeat per call; nothing in this class calls it, so any periodic
        /// sending comes from the caller.
        /// </summary>
        public void Heartbeat()
        {
            try
            {
                if (remoteInstance)
                {
                        AutoPilotClient.Heartbeat(new AlvetroAutoPilotService.emptyMsg());
                }
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_HB", string.Format("Exception in Heartbeat: {0}.", e), DateTime.Now);
            }
        }

        /// <summary>
        /// Mirror of EnableThrusters with the disable value; success is again judged from
        /// thrustersEnabled as last set by the output stream, so failure is reported while the last
        /// status still shows thrusters on.
        /// </summary>
        public async void DisableThrusters()
        {
            try
            {
                var reply = await AutoPilotClient.ThrusterEnableAsync(new AlvetroAutoPilotService.ThrusterEnableMsg
                {
                    SessionID = id.SessionID,
                    ThrusterEnable = AlvetroAutoPilotService.ThrusterEnable.TeDisable
                });
                if (!thrustersEnabled)
                {
                    GlobalSingleton.LogMessage("Thrusters disabled.");
                }
                else
                {
                    Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_DT_FAIL", "Failed to disable thrusters.", DateTime.Now);
                }
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_DT", string.Format("Exception in DisableThrusters: {0}.", e), DateTime.Now);
            }
        }

        /// <summary>
        /// Enables thrusters, switches to manual-control mode, sets speed 1, feeds a new
        /// auto-control sentence every 100 ms for 10 s, then stops and switches back to autopilot
        /// mode. EnableThrusters is async void and is not waited on. The mode calls sit outside any
        /// try, so an RPC failure or a null session ID throws to the caller.
        /// </summary>
        void TestAutoControl()
        {
            Thread.Sleep(100);
            EnableThrusters();
            Thread.Sleep(100);
            AutoPilotClient.SetOperationalMode(new AlvetroAutoPilotService.ModeMsg
            {
                SessionID = id.SessionID,
                Mode = AlvetroAutoPilotService.OperationalMode.ManualControl
            });
            Thread.Sleep(100);
            SetSurveySpeed(1);
            Thread.Sleep(100);
            // 10000 counted down by 100 gives 100 sentences; the first field is time / 1000 with
            // integer division, so it reads 10 once, 9 for 9900 through 9000, and so on down to 0
            // for 900 through 100.
            int time = 10000;

            while (time > 0)
            {
                string apa = string.Format("$ALVETRO,ORP,AUT,{0},6.00,1.123,2.00,3.88,N,5.12,6.13,7.54,", time / 1000);
                // The two checksum hex digits are appended directly after the trailing comma.
                apa += GetChecksumForAutoControl(apa);

                SendAutoControl(apa);
                time -= 100;
                Thread.Sleep(100);
            }
            // Clearing the flag ends the stream the auto-control loop has open.
            autoControlActive = false;

            AutoPilotClient.SetOperationalMode(new AlvetroAutoPilotService.ModeMsg
            {
                SessionID = id.SessionID,
                Mode = AlvetroAutoPilotService.OperationalMode.Autopilot
            });
        }

        #region checksum
        /// <summary>
        /// XORs every character left after removing '$', '!' and '*', then renders the byte as two
        /// uppercase hex digits, high nibble first. Example: "$AB" becomes "AB", 0x41 ^ 0x42 =
        /// 0x03, giving "0" + "3" = "03".
        /// </summary>
        private static string GetChecksumForAutoControl(string apa)
        {
            byte checksum = XorAscii(ReplaceChecksumDeliters(apa));
            string LSB = GetLSB(checksum);
            return GetMSB(checksum) + LSB;
        }

        /// <summary>
        /// Masks the high nibble and takes the first hex character: 0xA5 &amp; 0xF0 = 0xA0, hex
        /// "A0", giving "A". When the high nibble is zero the masked value is 0, hex "0", so the
        /// first character is still "0".
        /// </summary>
        public static string GetMSB(byte intValue)
        {
            return Convert.ToByte(intValue & 0xF0).ToString("X").First().ToString();
        }

        /// <summary>
        /// The masked value is 0 to 15, always one hex character, so Last returns that digit: 0xA5
        /// &amp; 0x0F = 5 gives "5".
        /// </summary>
        public static string GetLSB(byte intValue)
        {
            return Convert.ToByte(intValue & 0x0F).ToString("X").Last().ToString();
        }

        /// <summary>
        /// Removes the delimiters anywhere in the string, not only at the ends, so they never enter
        /// the XOR.
        /// </summary>
        private static string ReplaceChecksumDeliters(string apa)
        {
            return apa.Replace("$", "").Replace("!", "").Replace("*", "");
        }

        /// <summary>
        /// Seeds with the first character, so an empty string throws IndexOutOfRangeException;
        /// Convert.ToByte throws OverflowException for any character above 255, so input must be
        /// single-byte characters. XOR order does not matter, and two equal characters cancel to 0.
        /// </summary>
        public static byte XorAscii(string str)
        {
            byte xorval = Convert.ToByte(str[0]);
            for (int i = 1; i < str.Length; i++)
            {
                xorval ^= Convert.ToByte(str[i]);
            }
            return xorval;
        }
        #endregion

        /// <summary>
        /// Opens its own channel to a fixed loopback endpoint, replaces dirClient, and logs every
        /// returned service with its status and endpoints; there is no try, so a failed call throws
        /// to the caller.
        /// </summary>
        void TestDirectoryService()
        {
            Channel channel = new Channel("127.0.0.1:12765", ChannelCredentials.Insecure);
            dirClient = new DirectoryService.DirectoryService.DirectoryServiceClient(channel);
            foreach (var serviceMsg in dirClient.GetServices(new DirectoryService.emptyMsg()).Services)
            {
                GlobalSingleton.LogMessage(string.Format("The Service {0} is status {1} and has the following Endpoints: ", serviceMsg.Name, serviceMsg.Status));
                foreach (var ipEndpoint in serviceMsg.Endpoint)
                {
                    GlobalSingleton.LogMessage(string.Format("IP: {0}, Port: {1}", ipEndpoint.IP, ipEndpoint.Port));
                }
            }
        }

        /// <summary>
        /// Times a download, two uploads and a second download of one fixed file against a fixed
        /// loopback endpoint. The local file is read first, so a missing file throws before any
        /// RPC.
        /// </summary>
        void TestProjectManagement()
        {
            Channel channel = new Channel("127.0.0.1:12455", ChannelCredentials.Insecure);
            pmClient = new ProjectManagementService.ProjectManagementService.ProjectManagementServiceClient(channel);
            var fileName = "TestFile.txt";
            var projectName = new ProjectManagementService.ProjectNameMsg { Name = fileName };
            var path = @"C:\ALVETRO\TestFile.txt";
            byte[] myBytes = File.ReadAllBytes(path);
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Restart();
            // DOWNLOAD TEST
            var downloadResult = pmClient.DownloadProject(projectName);
            // An empty byte payload is treated as a failed download.
            if (downloadResult.File.IsEmpty)
            {
                GlobalSingleton.LogError("Could not download file: " + fileName);
            }
            else
            {
                var outputPath = @"C:\ALVETRO\DownloadedTestFile.txt";
                // Writes only when the output file is absent, so once a download has written it no
                // later download replaces it, and no time is logged for that later download.
                if (!File.Exists(outputPath))
                {
                    File.WriteAllBytes(outputPath, downloadResult.File.ToByteArray());

                    GlobalSingleton.LogMessage(string.Format("Downloaded file: {0} in {1} seconds.", fileName, timer.Elapsed.TotalSeconds));
                }
            }
            // UPLOAD TEST
            timer.Restart();
            var project = new ProjectManagementService.ProjectMsg
            {
                ProjectNameMsg = projectName,
                File = ByteString.CopyFrom(myBytes)
            };
            if (pmClient.UploadProject(project).Succes)
            {
                GlobalSingleton.LogMessage(string.Format("File {0} uploaded in {1} seconds.", fileName, timer.Elapsed.TotalSeconds));
            }
            else
            {
                GlobalSingleton.LogError("File " + fileName + " not uploaded.");
            }
            // redo upload test
            if (pmClient.UploadProject(project).Succes)
            {
                // The timer was not restarted, so this elapsed time covers both uploads, and it is
                // printed as a TimeSpan rather than in seconds.
                GlobalSingleton.LogMessage(string.Format("File {0} uploaded in {1}.", fileName, timer.Elapsed));
            }
            else
            {
                GlobalSingleton.LogError("File " + fileName + " not uploaded.");
            }

            // re-do download test
            timer.Restart();
            downloadResult = pmClient.DownloadProject(projectName);
            if (downloadResult.File.IsEmpty)
            {
                GlobalSingleton.LogError("Could not download file: " + fileName);
            }
            else
            {
                var outputPath = @"C:\ALVETRO\DownloadedTestFile.txt";
                if (!File.Exists(outputPath))
                {
                    File.WriteAllBytes(outputPath, downloadResult.File.ToByteArray());

                    // This message logs the source path rather than the file name used in the
                    // first download's message.
                    GlobalSingleton.LogMessage(string.Format("Downloaded file: {0} in {1} seconds.", path, timer.Elapsed.TotalSeconds));
                }
            }
        }

        /// <summary>
        /// The callback runs once per 100 ms send while manual control is granted, on a pool
        /// thread; it must return at least five values, since indices 2, 3 and 4 are read.
        /// </summary>
        public void LinkJoysticInputData(Func<int[]> GetJoystickInput)
        {
            this.GetJoystickInput = GetJoystickInput;
        }

        /// <summary>
        /// Asks the autopilot for control and stores the grant in the shared static flag, which
        /// starts the manual loop streaming. A grant also clears autoControlActive so the
        /// auto-control stream stops. If the call throws, the flag keeps its previous value and
        /// that value is returned, so an earlier grant is still reported as granted.
        /// </summary>
        public bool TakeManualControl()
        {
            try
            {
                manualControlGranted = AutoPilotClient.RequestManualControl(new AlvetroAutoPilotService.sessionIDMsg { SessionID = id.SessionID }).RequestGranted;
            }
            catch(Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_TMC", string.Format("Exception in TakeManualControl: {0}.", e), DateTime.Now);
            }
            if (manualControlGranted)
            {
                autoControlActive = false;
            }


            return manualControlGranted;
        }

        /// <summary>
        /// The flag clears only after the call returns; if it throws, the manual loop keeps
        /// streaming.
        /// </summary>
        public void ReleaseManualControl()
        {
            try
            {
                AutoPilotClient.ReleaseManualControl(new AlvetroAutoPilotService.sessionIDMsg { SessionID = id.SessionID });
                manualControlGranted = false;
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_RMC", string.Format("Exception in ReleaseManualControl: {0}.", e), DateTime.Now);
            }
        }

        /// <summary>
        /// Same open, write, complete cycle as the auto-control loop, driven by
        /// manualControlGranted: while granted it reads joystick values every 100 ms and writes
        /// them to one client stream. RPC errors whose detail contains either of two known phrases
        /// are dropped without an alert; other exceptions raise an alert. Either way the loop waits
        /// 50 ms and opens a new stream.
        /// </summary>
        public async void manualInput()
        {
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                try
                {
                    {
                        using (var call = AutoPilotClient.ManualControl())
                        {
                            while (manualControlGranted)
                            {
                                // Without a linked joystick this fixed array is sent, giving
                                // Forward 42, Sway 43 and Yaw 44 through the index mapping below.
                                int[] data = new int[] { 1, 2, 44, 42, 43, 3 };

                                if(GetJoystickInput != null)
                                {
                                    data = GetJoystickInput();
                                }

                                // Index 3 feeds Forward, 4 Sway and 2 Yaw; indices 0, 1 and 5 are
                                // not sent.
                                AlvetroAutoPilotService.ManualControlMsg msg = new AlvetroAutoPilotService.ManualControlMsg
                                {
                                    Forward = data[3],
                                    Sway = data[4],
                                    Yaw = data[2]
                                };

                                GlobalSingleton.LiveDataHandler.AddData(parent, string.Format("Forward: {0}, Sway: {1}, Yaw: {2}", msg.Forward, msg.Sway, msg.Yaw), "Manual Control Output", "ALVETRO AutoPilot");

                                await call.RequestStream.WriteAsync(msg);
                                Thread.Sleep(100);
                            }

                            await call.RequestStream.CompleteAsync();

                            AlvetroAutoPilotService.emptyMsg ack = await call.ResponseAsync;
                        }
                    }
                }
                catch (RpcException e)
                {
                    if (!e.Status.Detail.Contains("Stream removed")) // Remove this sometimes ignoreable error / stacktrace noise
                    {
                        // Connection failures are also kept out of alerts, so an unreachable
                        // autopilot stays quiet here; the output reader's timeout alert covers
                        // silence only after at least one message had arrived.
                        if (!e.Status.Detail.Contains("failed to connect to all addresses"))
                        {
                            Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_MI", string.Format("gRPC Exception in manualInput stream: {0}", e), DateTime.Now);
                        }
                    }
                }
                catch (Exception e)
                {
                    Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_MI_GRPC", string.Format("Exception in manualInput stream: {0}.", e), DateTime.Now);
                }
                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Subscribes to the server output stream and handles each message by its content case.
        /// When the stream ends or throws an RpcException the loop checks the timeout, waits 25 ms
        /// and subscribes again. Only RpcException is caught here, so any other exception leaves
        /// the method and ends the loop.
        /// </summary>
        public async void ReadAutoPilotOutput()
        {
            Thread.CurrentThread.IsBackground = true;
            while(true)
            {
                try
                {
                    using (var statusStream = AutoPilotClient.AutoPilotOutput(new AlvetroAutoPilotService.emptyMsg()))
                    {
                        while (await statusStream.ResponseStream.MoveNext())
                        {
                            AlvetroAutoPilotService.AutoPilotOutputMsg ouput = statusStream.ResponseStream.Current;
                            // Stamped for every message, whatever its case, so any traffic keeps
                            // the timeout quiet.
                            lastReceivedAutoPilotOutput = DateTime.Now;

                            switch (ouput.MessageContentCase)
                            {
                                case AlvetroAutoPilotService.AutoPilotOutputMsg.MessageContentOneofCase.ApStatus:

                                    // EnableThrusters and DisableThrusters read back the value set
                                    // here to judge their own outcome.
                                    if (AlvetroAutoPilotService.ThrusterEnable.TeEnable == ouput.ApStatus.ThrusterEnable)
                                    {
                                        thrustersEnabled = true;
                                    }
                                    else
                                    {
                                        thrustersEnabled = false;
                                    }
                                    addAutoPilotOutputToLiveData(ouput.ApStatus);
                                    AlertAbout.Alert(AlertAbout.AlertType.Info, "OBH_AP_STA", ouput.ApStatus.ToString(), DateTime.Now);
                                    break;
                                case AlvetroAutoPilotService.AutoPilotOutputMsg.MessageContentOneofCase.ApDebug:
                                    addAutoPilotDebugOutputToLiveData(ouput.ApDebug);
                                    AlertAbout.Alert(AlertAbout.AlertType.Info, "OBH_AP_DEB", ouput.ApDebug.ToString(), DateTime.Now);
                                    break;

                                case AlvetroAutoPilotService.AutoPilotOutputMsg.MessageContentOneofCase.AUVBridgeStatus:
                                    switch (ouput.AUVBridgeStatus.Severity)
                                    {
                                        case AlvetroAutoPilotService.eSeverity.SeverityInformation:
                                            // The alert key is a fixed prefix plus the message's
                                            // Source, so each source raises alerts under its own
                                            // key.
                                            AlertAbout.Alert(AlertAbout.AlertType.Info, "OBH_4956723_" + ouput.AUVBridgeStatus.Source, ouput.AUVBridgeStatus.Title + ": " + ouput.AUVBridgeStatus.Description, DateTime.Now);
                                            break;
                                        case AlvetroAutoPilotService.eSeverity.SeverityWarning:
                                            AlertAbout.Alert(AlertAbout.AlertType.Warning, "OBH_4956723_" + ouput.AUVBridgeStatus.Source, ouput.AUVBridgeStatus.Title + ": " + ouput.AUVBridgeStatus.Description, DateTime.Now);
                                            break;
                                        case AlvetroAutoPilotService.eSeverity.SeverityError:
                                            AlertAbout.Error("OBH_4956723_" + ouput.AUVBridgeStatus.Source, ouput.AUVBridgeStatus.Title + ": " + ouput.AUVBridgeStatus.Description, DateTime.Now);
                                            break;
                                        // Severities outside the three handled ones are only
                                        // logged, not alerted.
                                        default:
                                            GlobalSingleton.LogMessage("Received OnBoardHub StatusMsg: " + ouput.AUVBridgeStatus.ToString());
                                            break;
                                    }
                                    break;
                                case AlvetroAutoPilotService.AutoPilotOutputMsg.MessageContentOneofCase.ManualControlRequest:
                                    // Requests from the autopilot are only logged; no grant or
                                    // reply is sent back.
                                    GlobalSingleton.LogError(string.Format("TODO: Received unimplemented Manual Control request: {0}", ouput.ManualControlRequest));
                                    break;
                                default:
                                    GlobalSingleton.LogError("Received unknown message from OnBoardHub.");
                                    break;
                            }
                            // A 25 ms pause after each message caps handling at about 40 messages
                            // per second, plus the handling time itself.
                            Thread.Sleep(25);
                        }
                    }
                }
                catch (RpcException e)
                {
                    if (!e.Status.Detail.Contains("Stream removed")) // Remove this sometimes ignoreable error / stacktrace noise
                    { 
                        if (!e.Status.Detail.Contains("failed to connect to all addresses"))
                        {
                            Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_RAPO_GRPC", string.Format("Exception in ReadAutoPilotOutput stream: {0}", e), DateTime.Now);
                        }
                    }
                }
                // Checked only after a stream ends or fails, not while messages flow: with the
                // 5000 ms timeout, a last message six seconds before this check raises the alert.
                // Resetting to MinValue afterwards gives one alert per silence, and the MinValue
                // test keeps the alert off until a first message arrives.
                if(lastReceivedAutoPilotOutput.AddMilliseconds(AutoPilotOutputTimeout) < DateTime.Now && lastReceivedAutoPilotOutput != DateTime.MinValue)
                {
                    Alvetro.Common.AlertCenter.AlertAbout.Error("OBH_AP_RAPO_TO", "Timeout in ReadAutoPilotOutput stream.", DateTime.Now);
                    lastReceivedAutoPilotOutput = DateTime.MinValue;
                }
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Publishes each status field under a fixed label and group; the four enum fields go in as
        /// their names through ToString, and the others are passed as their raw values.
        /// </summary>
        private void addAutoPilotOutputToLiveData(AlvetroAutoPilotService.AutoPilotStatusMsg msg)
        {
            // thruster enable, operation mode, manual control source, system failure mode active
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.ThrusterEnable.ToString(), "Thruster Enable", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.OpMode.ToString(), "Operation Mode", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.CtrlSrc.ToString(), "Manual Control Source", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.SysFailMode.ToString(), "System Failure Mode Active", "ALVETRO AutoPilot");
            
            // forward, sideways, yaw
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.Forward, "Forward", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.Sideways, "Sideways", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.Yaw, "Yaw", "ALVETRO AutoPilot");


            // battery starboard: voltage, amp, charge
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.STBDBatVolt, "Starboard battery voltage", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.STBDBatAmp, "Starboard battery amp", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.STBDBatCharge, "Starboard battery charge", "ALVETRO AutoPilot");

            // battery port: voltage, amp, charge
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.PortBatVolt, "Port battery voltage", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.PortBatAmp, "Port battery amp", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.PortBatCharge, "Port battery charge", "ALVETRO AutoPilot");

            // battery general: voltage, amp, charge
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.GeneralBatVolt, "General battery voltage", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.GeneralBatAmp, "General battery amp", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.GeneralBatCharge, "General battery charge", "ALVETRO AutoPilot");
            
            // RC Remote Aux 0-3 bits
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RcRemoteAux0, "RC remote Aux 0", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RcRemoteAux1, "RC remote Aux 1", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RcRemoteAux2, "RC remote Aux 2", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RcRemoteAux3, "RC remote Aux 3", "ALVETRO AutoPilot");

            // Vessel Thruster Working 0-3 bits
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThrusterWorking0, "Vessel Thruster Working 0", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThrusterWorking1, "Vessel Thruster Working 1", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThrusterWorking2, "Vessel Thruster Working 2", "ALVETRO AutoPilot");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThrusterWorking3, "Vessel Thruster Working 3", "ALVETRO AutoPilot");
        }

        /// <summary>
        /// Publishes debug fields under a separate group; several labels say Vector where the
        /// fields are named Vessel, for example VesselHeading shows as DEBUG VectorHeading, so
        /// search the display by label, not by field name.
        /// </summary>
        private void addAutoPilotDebugOutputToLiveData(AlvetroAutoPilotService.AutoPilotDebugMsg msg)
        {
            
            // debug stuff
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselHeadingPresent, "DEBUG VectorHeadingPresent", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselSpeedPresent, "DEBUG VectorSpeedPresent", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlinePresent, "DEBUG RunlinePresent", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineArrivalCircleEntered, "DEBUG RunlineArrivalCircleEntered", "ALVETRO AutoPilot Debug");

            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselHeading, "DEBUG VectorHeading", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselTargetHeading, "DEBUG VectorTargetHeading", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineCurrentHeading, "DEBUG RunlineCurrentHeading", "ALVETRO AutoPilot Debug");


            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineCurrentDol, "DEBUG RunlineCurrentDol", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineNextHeading, "DEBUG RunlineNextHeading", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineNextDistanceToEnd, "DEBUG RunlineNextDistanceToEnd", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineNextArchRadius, "DEBUG RunlineNextArchRadius", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.RunlineNextTurnInDegrees, "DEBUG RunlineNextTurnInDegrees", "ALVETRO AutoPilot Debug");

            

            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselSpeed, "DEBUG VectorSpeed", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.UsvTargetSurveySpeed, "DEBUG UsvTargetSurveySpeed", "ALVETRO AutoPilot Debug");
            
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThruster0, "DEBUG VesselThruster0", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThruster1, "DEBUG VesselThruster1", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThruster2, "DEBUG VesselThruster2", "ALVETRO AutoPilot Debug");
            GlobalSingleton.LiveDataHandler.AddData(parent, msg.VesselThruster3, "DEBUG VesselThruster3", "ALVETRO AutoPilot Debug");
        }
    }
}
