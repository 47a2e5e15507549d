/*
 * Controls a network camera's focus and zoom over HTTP. Initialize starts a background task that
 * polls the camera's config file until a GET succeeds, parses its key=value lines into
 * cameraOptions, marks the camera connected, fills the focus table, and applies auto focus and a
 * zoom of 61. It also starts a command loop that blocks on commandSignal while the command is Stop
 * and otherwise repeats the current focus or zoom step every 100 ms. The Start methods set the
 * command and wake the loop, the Stop methods only reset it, and Dispose cancels the loop and
 * wakes it so it can exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    class DefenderCameraControl :
        System.IDisposable
    {

        #region Constants

        private const string CameraUri = "http://192.168.1.11";
        private const string ZoomOptionName = "Capture.Zoom";
        private const string CameraConfig = "config.txt";
        private const string CameraControl = "controls";

        private const double MaxZoomValue = 64.0;
        private const double MinZoomValue = 4.0;

        #endregion

        #region Fields

        /// <summary>
        /// Camera settings keyed by option name. They are filled from the config file and updated
        /// locally on each zoom change, so after startup ZoomLevel reflects the requests sent and
        /// is never read back from the camera.
        /// </summary>
        private readonly Dictionary<string, string> cameraOptions = new Dictionary<string, string>();
        private readonly HttpClient httpClient;
        /// <summary>
        /// Maps each FocusOption to the value posted as Capture.Focus. It stays empty until
        /// InitializeFocusChoises runs after the first successful config read.
        /// </summary>
        private readonly Dictionary<FocusOption, string> focusOptions = new Dictionary<FocusOption, string>();

        /// <summary>
        /// This is an auto-reset event, so one Set releases one WaitOne in CommandHandler and the
        /// event then resets itself.
        /// </summary>
        private readonly AutoResetEvent commandSignal = new AutoResetEvent(false);

        private CancellationTokenSource cancelSource;
        private bool cameraConnected;
        private CancellationToken cancelToken;
        /// <summary>
        /// Written by caller threads and read by the command loop. While it is Stop, the loop
        /// blocks on commandSignal.
        /// </summary>
        private Command command = Command.Stop;

        #endregion

        #region ENUMS

        public enum FocusOption { FocusIn, FocusOut, Auto, Infinite, Macro }
        private enum Command { FocusIn, FocusOut, ZoomIn, ZoomOut, Stop }

        #endregion /ENUMS

        #region Properties

        public double ZoomLevel
        {
            get
            {
                // Returns -1 when the option is missing or cannot be parsed, for example before
                // the config has been read. Zoom treats any negative value as unknown and does
                // nothing.
                if (!cameraOptions.ContainsKey(ZoomOptionName))
                {
                    return -1.0;
                }

                // Parsed with the invariant culture, which matches how SetZoom and Zoom format the
                // value they store.
                if (!double.TryParse(cameraOptions[ZoomOptionName], NumberStyles.Any, CultureInfo.InvariantCulture, out double currentZoomLevel))
                {
                    return -1.0;
                }
                return currentZoomLevel;
            }
        }

        public double ZoomMax => MaxZoomValue;
        public double ZoomMin => MinZoomValue;

        #endregion /Properties

        #region Constructors

        public DefenderCameraControl()
        {
            httpClient = new HttpClient();
        }

        #endregion /Constructors

        #region Public methods

        public void Initialize()
        {
            // Config retrieval runs in the background because it blocks until the camera answers.
            // Focus and zoom requests made before it finishes have no effect.
            Task.Run(GetCameraOptions);
            InitializeCommandHandler();
        }

        public void SetFocus(FocusOption focusOption)
        {
            if (!cameraConnected) { return; }
            POST("Capture.Focus", focusOptions[focusOption]);
        }

        public void StartFocusingIn()
        {
            command = Command.FocusIn;
            commandSignal.Set();
        }

        public void StartFocusingOut()
        {
            command = Command.FocusOut;
            commandSignal.Set();
        }

        /// <summary>
        /// Does not signal the loop. The loop finishes its current step and sleep, sees Stop on the
        /// next pass, and then blocks.
        /// </summary>
        public void StopFocusing()
        {
            command = Command.Stop;
        }

        public void SetZoom(double newZoomLevel)
        {
            if (!cameraConnected) { return; }
            // The value is bounded by Utility.Clamp to the MinZoomValue..MaxZoomValue range.
            // Storing the string lets later ZoomIn and ZoomOut steps continue from this level.
            newZoomLevel = Utility.Clamp(newZoomLevel, MinZoomValue, MaxZoomValue);

            string zoomLevelString = newZoomLevel.ToString(CultureInfo.InvariantCulture);
            cameraOptions[ZoomOptionName] = zoomLevelString;
            POST(ZoomOptionName, zoomLevelString);
        }

        public void StartZoomingIn()
        {
            command = Command.ZoomIn;
            commandSignal.Set();
        }

        public void StartZoomingOut()
        {
            command = Command.ZoomOut;
            commandSignal.Set();
        }

        public void StopZooming()
        {
            command = Command.Stop;
        }

        #endregion /Public methods

        #region Private methods

        private bool TryGET(String url, out string result)
        {
            result = string.Empty;
            try
            {
                // Blocks the calling thread until the GET completes. Any failure surfacing as an
                // exception, including a non-success status, returns false and leaves result
                // empty.
                Task<string> request = httpClient.GetStringAsync(url ?? "");
                request.Wait();

                result = request.Result;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private void POST(string parameterName, string parameterValue)
        {
            // Drops the request without notice until the config has been read once.
            if (!cameraConnected) { return; }

            FormUrlEncodedContent arguments = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    {parameterName, parameterValue }
                });
            HttpRequestMessage post = new HttpRequestMessage(HttpMethod.Post, CameraUri + "/" + CameraControl)
            {
                Content = arguments
            };

            // The send task is not awaited, so the method returns at once and neither the response
            // nor a send failure is observed here.
            httpClient.SendAsync(post);
        }

        private void GetCameraOptions()
        {
            try
            {
                string[] configOptions = null;
                bool callSuccessful = false;
                // Retries with no delay until the camera answers, so this task never finishes
                // while the camera cannot be reached.
                while (!callSuccessful)
                {
                    callSuccessful = TryGET(CameraUri + "/" + CameraConfig, out string result);
                    if (callSuccessful)
                    {
                        configOptions = result.Split(new char[] { '\n' });
                    }
                }
                cameraConnected = true;

                foreach (string configOption in configOptions)
                {
                    // Skips the empty entry produced by a trailing newline.
                    if (string.IsNullOrEmpty(configOption)) { continue; }

                    // Only the first two parts of the split are used, so the line Capture.Zoom=32
                    // stores key Capture.Zoom with value 32. Lines without '=' are skipped.
                    string[] configParameter = configOption.Split(new char[] { '=' });
                    if (configParameter.Length < 2) { continue; }
                    string option = configParameter[0];
                    string value = configParameter[1];
                    cameraOptions[option] = value;
                }
                InitializeFocusChoises();
                SetFocus(FocusOption.Auto);
                // MaxZoomValue - 3 = 61, so the camera starts near the top of its range.
                SetZoom(MaxZoomValue - 3);

            }
            catch (Exception e) { }
        }

        #region Command handling

        private void InitializeCommandHandler()
        {
            InitializeCancellationResources();

            // The token only keeps the task from starting if it is already cancelled; once the
            // task is running, the loop checks IsCancellationRequested itself.
            Task.Run(CommandHandler, cancelToken);
        }

        private void InitializeCancellationResources()
        {
            cancelSource = new CancellationTokenSource();
            cancelToken = cancelSource.Token;
        }

        private void CommandHandler()
        {
            while (!cancelToken.IsCancellationRequested)
            {
                // Blocks only when idle. While a Start command is active, the loop repeats the
                // step on every pass until the command becomes Stop.
                if (command == Command.Stop)
                {
                    commandSignal.WaitOne();
                }

                switch (command)
                {
                    case Command.FocusOut:
                        FocusOut();
                        break;
                    case Command.FocusIn:
                        FocusIn();
                        break;
                    case Command.ZoomOut:
                        ZoomOut();
                        break;
                    case Command.ZoomIn:
                        ZoomIn();
                        break;
                    default:
                        break;
                }

                // Sets the step rate. Holding ZoomIn from 64 takes 60 passes to reach 4, which is
                // about six seconds.
                Thread.Sleep(100);
            }
        }

        private void FocusIn()
        {
            if (focusOptions.TryGetValue(FocusOption.FocusIn, out string focusValue)) { ChangeFocus(focusValue); }
        }

        private void FocusOut()
        {
            if (focusOptions.TryGetValue(FocusOption.FocusOut, out string focusValue)) { ChangeFocus(focusValue); }
        }

        private void ZoomIn()
        {
            Zoom(true);
        }

        private void ZoomOut()
        {
            Zoom(false);
        }

        private void Zoom(bool zoomIn)
        {
            // Works from the stored level rather than querying the camera. ZoomIn lowers the value
            // and ZoomOut raises it, so from 61 ZoomIn posts 60, while at 4 ZoomIn computes 3 and
            // the bound keeps 4.
            double newZoomLevel = ZoomLevel;
            if (newZoomLevel < 0) { return; }
            if (zoomIn)
            {
                newZoomLevel--;
            }
            else
            {
                newZoomLevel++;
            }

            newZoomLevel = Utility.Clamp(newZoomLevel, MinZoomValue, MaxZoomValue);
            POST(ZoomOptionName, newZoomLevel.ToString(CultureInfo.InvariantCulture));
            cameraOptions[ZoomOptionName] = newZoomLevel.ToString(CultureInfo.InvariantCulture);
        }

        private void ChangeFocus(string focusValue)
        {
            POST("Capture.Focus", focusValue);
        }

        private void InitializeFocusChoises()
        {
            // Dictionary.Add throws on a duplicate key, so this must run only once per instance.
            // GetCameraOptions calls it once, after the first successful read.
            focusOptions.Add(FocusOption.FocusIn, "-1");
            focusOptions.Add(FocusOption.FocusOut, "1");
            focusOptions.Add(FocusOption.Infinite, "inf");
            focusOptions.Add(FocusOption.Auto, "auto");
            focusOptions.Add(FocusOption.Macro, "macro");
        }

        #endregion /Command handling
        #endregion /Private methods

        #region Destructor

        public void Dispose()
        {
            try
            {
                // Cancel makes the loop exit at its next check, and Set wakes the loop if it is
                // blocked on commandSignal so it can reach that check.
                cancelSource.Cancel();
                commandSignal.Set();
            }
            catch (Exception e)
            {
                // If Dispose runs before Initialize, cancelSource is null; the resulting exception
                // is only logged, and only in debug mode.
                string exceptionMessage =
                    string.Format("[DefenderCameraControl-Dispose] Exception encountered: {0}", e);
                if (ROV.DebugMode)
                {
                    GlobalSingleton.LogError(exceptionMessage);
                }
            }
        }

        #endregion /Destructor
    }
}
