/*
 * Draws the INS input part of the camera settings window and sends navigation parser settings to
 * the settings handler. The constructor takes a snapshot of the handler's current settings and
 * picks the initial combo positions. Each ExposeGui pass then draws the INS connection fields, the
 * Connect/Disconnect button, the INS-to-camera offsets and live navigation data, and ends with
 * dirty checks. The button state is derived from the navigation provider's status every time the
 * button is drawn. Pressing the button enqueues a settings request that turns navigation tagging
 * on or off. Edited offsets are written back to the INS handler; when they change, they also go to
 * the YAML writer and are stored.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel;
using NaviModel.Photogrammetry.Data_Handling;
using NaviModel.Photogrammetry.NavDataProvider;
using System.Collections.Generic;
using LanroTor;
using JalriNor.Api;
using static NaviModel.Photogrammetry.NavDataProvider.INavDataProvider;
using LanroTor.CustomSettings;

namespace NaviModel.Photogrammetry.UI_Components
{
    public class BradanexDiscoveryCameraSettingsWindow : Host
    {
        private enum ConnectButtonState
        {
            Connect,
            Disconnect
        }

        private readonly ISettingsRequestHandler bradanexSettingsManager;
        private readonly INavDataProvider navDataProvider;
        private readonly IINSDataHandler insDataHandler;
        private readonly IYAMLWriter yamlWriter;
        private readonly List<string> protocolOptions = new List<string>();
        private readonly List<string> navFormatOptions = new List<string>();
        /// <summary>
        /// The last settings seen from the handler, kept only to detect change. currentSettings is
        /// the editable copy, with non-null members, that the fields bind to.
        /// </summary>
        private SettingsRequest actualCameraSettings;
        private SettingsRequestNonNull currentSettings;
        private ConnectButtonState connectButtonState;
        private int protocolTypeIndex;
        private int navFormatIndex;

        public BradanexDiscoveryCameraSettingsWindow(ISettingsRequestHandler bradanexSettingsManager,
            INavDataProvider navDataProvider,
            IYAMLWriter yamlWriter,
            IINSDataHandler insDataHandler)
        {
            this.bradanexSettingsManager = bradanexSettingsManager;
            this.navDataProvider = navDataProvider;
            this.yamlWriter = yamlWriter;
            this.insDataHandler = insDataHandler;
            // Must run before anything is drawn, because the fields bind into currentSettings.
            UpdateSettingsAction();

            InitializeNavFormatOptions(bradanexSettingsManager);
            InitializeProtocolOptions(bradanexSettingsManager);
        }

        private void UpdateSettingsAction()
        {
            if (!actualCameraSettings.Equals(bradanexSettingsManager.CurrentSettings))
            {
                actualCameraSettings = bradanexSettingsManager.CurrentSettings;
                currentSettings = SettingsRequestNonNull.FromNullable(bradanexSettingsManager.CurrentSettings);
            }
        }

        private void InitializeNavFormatOptions(ISettingsRequestHandler bradanexSettingsManager)
        {
            navFormatOptions.Add("hnav");
            navFormatOptions.Add("psonnav");
            navFormatOptions.Add("lnavUTC");
            navFormatOptions.Add("hydroid");
            navFormatOptions.Add("delphins");
            navFormatOptions.Add("rovins");
            navFormatOptions.Add("navlab");
            navFormatOptions.Add("ixbluestd");
            navFormatOptions.Add("phinsstd");
            navFormatOptions.Add("nmea");

            if (bradanexSettingsManager.CurrentSettings.nav_parser_settings != null)
            {
                // An unknown or differently cased parser type gives -1 and falls back to index 0,
                // hnav; for example, nmea gives index 9, but NMEA gives 0.
                var tempNavFormatIndex = navFormatOptions.IndexOf(bradanexSettingsManager.CurrentSettings.nav_parser_settings.Value.parser_type);
                navFormatIndex = tempNavFormatIndex == -1 ? 0 : tempNavFormatIndex;
            }
            else
            {
                navFormatIndex = 0;
            }
        }

        private void InitializeProtocolOptions(ISettingsRequestHandler voiceSettingsManager)
        {
            protocolOptions.Add("UDP Unicast");
            protocolOptions.Add("TCP Server");
            protocolOptions.Add("TCP Client");
            // The protocol combo always starts on UDP Unicast; the handler's current protocol type
            // is not read here.
            protocolTypeIndex = 0;
        }

        private void ExposeINS(Handler handler)
        {
            handler.LabelHeader("INS Input Settings");
            // Each editable field is enabled only while the handler is connected and not
            // recording.
            handler.Combo("Protocol type", ref protocolTypeIndex, protocolOptions, true, null, bradanexSettingsManager.IsConnected && !bradanexSettingsManager.IsRecording);
            handler.String("IP Address", ref currentSettings.nav_parser_settings.input_protocol.ip_address, null, bradanexSettingsManager.IsConnected && !bradanexSettingsManager.IsRecording);
            // The Int control edits an int, so the ushort port is copied out and then cast back.
            // Values above 65535 wrap (70000 becomes 4464), and so does -1 (it becomes 65535).
            int port = currentSettings.nav_parser_settings.input_protocol.port_number;
            handler.Int("Port", ref port, "", 1, "",
                bradanexSettingsManager.IsConnected && !bradanexSettingsManager.IsRecording);
            currentSettings.nav_parser_settings.input_protocol.port_number = (ushort)port;
            // The upper-case names are for display only; the same index selects from the
            // lower-case list when a request is built.
            var formattedNavFormatOptions = navFormatOptions.ConvertAll(formatOption => formatOption.ToUpper());
            handler.Combo("Nav Format", ref navFormatIndex, formattedNavFormatOptions, true, null, bradanexSettingsManager.IsConnected && !bradanexSettingsManager.IsRecording);
            ExposeConnectionButton(handler);
            handler.Separator("123123123");
            ExposeINSOffsets(handler);
        }

        private void ExposeConnectionButton(Handler handler)
        {
            // Recomputed on every draw so the label follows the provider status; OnConnect acts on
            // the state shown at the last draw.
            if (CheckNavDataConnectionState())
            {
                connectButtonState = ConnectButtonState.Disconnect;
            }
            else
            {
                connectButtonState = ConnectButtonState.Connect;
            }
            handler.Button(connectButtonState.ToString(), OnConnect, true, bradanexSettingsManager.IsConnected && !bradanexSettingsManager.IsRecording);
        }

        private void ExposeINSOffsets(Handler handler) {
            handler.Label("Offsets from INS to Camera");
            // The offsets are edited through a local copy, which is assigned back to Offset after
            // all six fields are drawn.
            var offsets = insDataHandler.Offset;
            handler.DoubleWithXYUnit("X", ref offsets.X);
            handler.DoubleWithXYUnit("Y", ref offsets.Y);
            handler.DoubleWithXYUnit("Z", ref offsets.Z);
            handler.DoubleWithDirectionUnit("Heading Angle", ref offsets.Yaw);
            handler.DoubleWithDirectionUnit("Pitch Angle", ref offsets.Pitch);
            handler.DoubleWithDirectionUnit("Roll Angle", ref offsets.Roll);
            insDataHandler.Offset = offsets;
        }

        private bool CheckNavDataConnectionState()
        {
            // Any status other than NotSet, InvalidSettings or Off counts as connected; for
            // example, DataStale or Failing still show Disconnect.
            if (navDataProvider.GetStatus() != NavDataStatus.NotSet && navDataProvider.GetStatus() != NavDataStatus.InvalidSettings
                && navDataProvider.GetStatus() != NavDataStatus.Off)
            {
                return true;
            }
            return false;
        }

        private void OnConnect()
        {
            if (connectButtonState == ConnectButtonState.Connect)
            {
                var settingsRequest = new SettingsRequest();
                // The enum is offset by one from the combo index: index 0 becomes
                // InputProtocolType value 1, and index 2 becomes 3.
                InputProtocolType inputProtocolType = (InputProtocolType)(protocolTypeIndex + 1);
                // The request carries only nav parser settings; the IP address and port come from
                // the edited copy, not from the handler.
                settingsRequest.nav_parser_settings = new NavParserSettings
                {
                    parser_type = navFormatOptions[navFormatIndex],
                    input_protocol = new InputProtocol
                    {
                        ip_address = currentSettings.nav_parser_settings.input_protocol.ip_address,
                        port_number = currentSettings.nav_parser_settings.input_protocol.port_number,
                        type = inputProtocolType
                    },
                    enable_nav_tagging = true,
                };

                bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
            }
            else if (connectButtonState == ConnectButtonState.Disconnect)
            {
                var settingsRequest = new SettingsRequest();
                // Disconnect sends the selected parser type with tagging turned off and no input
                // protocol.
                settingsRequest.nav_parser_settings = new NavParserSettings
                {
                    parser_type = navFormatOptions[navFormatIndex].ToLower(),
                    enable_nav_tagging = false,
                };
                bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
            }
        }

        private void ExposeNavigationData(Handler handler)
        {
            handler.LabelHeader("Navigation Data");
            string status = ConvertStatusToString(navDataProvider.GetStatus());
            // These navigation fields are read-only; latitude, longitude and altitude are shown
            // with seven decimals.
            handler.String("Status", ref status, null, false);
            double lat = navDataProvider.GetLatitude();
            handler.Double("Latitude", ref lat, "", 1, "", false, 7);
            double lon = navDataProvider.GetLongitude();
            handler.Double("Longitude", ref lon, "", 1, "", false, 7);
            double alt = navDataProvider.GetAltitude();
            handler.Double("Altitude", ref alt, "", 1, "", false, 7);
        }

        private string ConvertStatusToString(NavDataStatus status)
        {
            switch (status)
            {
                case NavDataStatus.NotSet:
                    return "Not Set";
                case NavDataStatus.Ready:
                    return "Ready";
                case NavDataStatus.ReceivingData:
                    return "Receiving Data";
                case NavDataStatus.InvalidSettings:
                    return "Invalid Settings";
                case NavDataStatus.DataStopped:
                    return "Data Stopped";
                case NavDataStatus.DataStale:
                    return "Data Stale";
                case NavDataStatus.Failing:
                    return "Failing";
                case NavDataStatus.Off:
                    return "Off";
                default:
                    // Covers any status value not listed above.
                    return "Unknown Status";
            }
        }

        /// <summary>
        /// Does not refresh currentSettings from the handler; the fields edit the copy taken in the
        /// constructor.
        /// </summary>
        public void ExposeGui(Handler handler)
        {
            ExposeINS(handler);
            ExposeNavigationData(handler);
            DirtyChecks(handler);
        }

        private void DirtyChecks(Handler handler)
        {
            // A change in the button state rebuilds the form and skips the offset check until the
            // next pass.
            if (global::Alvetro.Common.Utils.DirtyCheck.begin(this, "connect_state").add(connectButtonState).isDirty())
            {
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
                return;
            }

            // Each of the six offset values is tracked. Any change is pushed to the YAML writer
            // and then saved by the INS handler.
            if (global::Alvetro.Common.Utils.DirtyCheck.begin(insDataHandler.Offset, "INS_offsets")
                .add(insDataHandler.Offset.X)
                .add(insDataHandler.Offset.Y)
                .add(insDataHandler.Offset.Z)
                .add(insDataHandler.Offset.Yaw)
                .add(insDataHandler.Offset.Pitch)
                .add(insDataHandler.Offset.Roll)
                .isDirty())
            {
                yamlWriter.SetINSOffset(insDataHandler.Offset);
                insDataHandler.Write();
            }
        }
    }
}
