/*
 * A WPF window and a set of static helpers that obtain, extend and return licences from a licence
 * server and save each one as a file. The window lists the server's licences and refreshes them
 * every five seconds. Its buttons open a popup to check a licence out for this PC or for another
 * machine, or extend or hand in a local copy. The static part checks out floating licences when no
 * local key is found. It then keeps them alive on a background timer and deletes expired server
 * licence files. Server responses that begin with "ERROR" are treated as failures throughout.
 */
using Alvetro.Common.Licence.EUtil;
using Alvetro.Common.Licence.EUtil.UI.AboutBox;
using Alvetro.Utils;
using Alvetro.Utils.AboutBox;
using Alvetro.Common.Licence.WPF.Controls;
using Alvetro.Common.Licence.WPF.ListSelectWindow;
using ZenbeDex;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using static Alvetro.AlvetroLock;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Alvetro.Common.Licence.WPF.Windows
{
    /// <summary>
    /// Interaction logic for LicenceCheckout.xaml
    /// </summary>
    public partial class LicenceCheckout : AlvetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the logo each time it is read. In the dark theme the bitmap goes through
        /// AdjustHSV before it is turned into a WPF BitmapSource at its own pixel size.
        /// </summary>
        public BitmapSource Logo
        {
            get
            {
                var logo = Alvetro.Common.Licence.Properties.Resources.ALVETROLogo;
                if (AlvetroThemeColors.Theme == AlvetroThemeColors.Themes.Dark)
                    logo = logo.AdjustHSV(0, -1, 0);

                return Imaging.CreateBitmapSourceFromHBitmap(
                    logo.GetHbitmap(),
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(logo.Width, logo.Height));
            }
        }

        /// <summary>
        /// Shares the one HttpClient held by LicenceServerInterface, so this window opens no client
        /// of its own.
        /// </summary>
        public static HttpClient HttpClient => LicenceServerInterface.HttpClient;

        private long? _pcNumber = null;
        /// <summary>
        /// Raises PropertyChanged only when the number actually changes. It is set from
        /// PCNumberString whenever that text parses.
        /// </summary>
        public long? PCNumber
        {
            get => _pcNumber;
            set
            {
                if (_pcNumber == value)
                    return;
                _pcNumber = value;
                OnPropertyChanged();
            }
        }

        private string _sessionIDString = null;
        /// <summary>
        /// Shares its backing field with SessionIDString. Null, empty or all-whitespace input is
        /// ignored, so the previous value stays; any other input is stored trimmed.
        /// </summary>
        public string SessionID
        {
            get => _sessionIDString;
            set
            {
                if (string.IsNullOrEmpty(value) ||
                    string.IsNullOrWhiteSpace(value))
                    return;
                _sessionIDString = value.Trim();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound list of server licences. UpdateLicences fills it, and it is changed on the
        /// dispatcher thread.
        /// </summary>
        public ObservableCollection<ServerLicence> Licences { get; } = new ObservableCollection<ServerLicence>();

        /// <summary>
        /// Checkout settings read from the server by UpdateOptions. Until that succeeds, these
        /// initial values apply: 1 day default, 30 day maximum, hand-in off, and 1800 s floating
        /// length.
        /// </summary>
        public static int DefaultLicenceServerLength_days = 1;
        public static int LicenceServerCheckoutLengthMax_days { get; private set; } = 30;
        public static bool LicenceServerEnableHandIn { get; private set; } = false;
        public static int LicenceServerFloatingLength_secs { get; private set; } = 30 * 60;

        /// <summary>
        /// Set once UpdateOptions has parsed settings. The static checkout and extend paths call
        /// UpdateOptions while this is false, so settings are fetched lazily even if no window was
        /// opened.
        /// </summary>
        static bool HasOptions = false;

        /// <summary>
        /// Keeps the raw text and removes spaces before parsing. "12 345" sets PCNumber to 12345,
        /// while "12-34" fails to parse and leaves PCNumber unchanged.
        /// </summary>
        public string PCNumberString
        {
            get => _pcNumberString; set
            {
                _pcNumberString = value;
                if (long.TryParse(value.Replace(" ", ""), out var n))
                {
                    PCNumber = n;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes the same field as SessionID but trims every value, without SessionID's blank
        /// check.
        /// </summary>
        public string SessionIDString
        {
            get => _sessionIDString; set
            {
                _sessionIDString = value.Trim();
                OnPropertyChanged();
            }
        }

        bool _checkoutLocalPc = true;

        public bool CheckoutLocalPc
        {
            get => _checkoutLocalPc; set
            {
                _checkoutLocalPc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The licence whose Checkout button opened the popup. OnCheckoutLocal and OnCheckoutOther
        /// read it.
        /// </summary>
        public ServerLicence currentLicence { get; private set; }

        /// <summary>
        /// Settings are loaded before the first licence refresh so that new ServerLicence items
        /// pick up the server's default length. The timer then calls UpdateLicences every 5000 ms
        /// on a thread-pool thread, which is why UpdateLicences marshals its collection update
        /// through the Dispatcher.
        /// </summary>
        public LicenceCheckout()
        {
            InitializeComponent();
            UpdateOptions();
            UpdateLicences();
            DataContext = this;
            var updateTimer = new System.Timers.Timer(5000);
            updateTimer.Elapsed += (sender, args) => UpdateLicences();
            updateTimer.Start();
        }

        /// <summary>
        /// Asks the server for settings and converts second counts to whole days by integer
        /// division. For example, 172800 s gives 2 days and 129600 s gives 1 day. On an "ERROR"
        /// response nothing changes and HasOptions stays false, so the next checkout or extend
        /// tries again.
        /// </summary>
        static void UpdateOptions()
        {
            var response = LicenceServerInterface.GetSettings();
            if (response.StartsWith("ERROR"))
            {
                return;
            }
            var options = JsonConvert.DeserializeObject<LicenceServerInterface.ServiceSettings>(response);
            DefaultLicenceServerLength_days = options.DefaultCheckoutLength_secs / (24 * 60 * 60);
            LicenceServerCheckoutLengthMax_days = options.MaxCheckoutLength_secs / (24 * 60 * 60);
            LicenceServerEnableHandIn = (options.enableHandIn == 1);
            LicenceServerFloatingLength_secs = options.FloatingLength_secs;
            HasOptions = true;
        }

        /// <summary>
        /// Merges the server's list into Licences, matching by DongleId and copying UsedCount onto
        /// existing items. Then it links each local soft dongle that carries a "ServerLicence" key
        /// to the server licence with that DongleId. Finally it clears LocalLicence on any item
        /// whose local file no longer appears among the valid local dongles.
        /// </summary>
        void UpdateLicences()
        {
            var licences = GetLicenceServerLicences("Checkout");
            Dispatcher.Invoke(() => Licences.UpdateItems(licences, (a, b) => a.DongleId == b.DongleId, (a, b) => a.UsedCount = b.UsedCount));

            // Only dongles without a SoftDongleError and with a "ServerLicence" entry count as
            // local copies of server licences.
            var localLicences = AlvetroLock.GetSoftdongles(true, System.Windows.Forms.Application.StartupPath)
                .Where(x => x.SoftDongleError == null)
                .Where(x => x.KeyValue.ContainsKey("ServerLicence"))
                .ToList();
            foreach (var serverLicence in localLicences)
            {
                var slGuid = serverLicence.KeyValue["ServerLicence"];
                var match = Licences.FirstOrDefault(x => x.DongleId == slGuid);
                if (match != null)
                    match.LocalLicence = serverLicence;
            }
            var usedSlKeys = localLicences.Select(x => x.KeyValue["ServerLicence"]);
            // Detaches local copies that have disappeared, for example after a hand-in or after
            // the worker deleted an expired file.
            foreach (var serverLicence in Licences.Where(x => x.LocalLicence != null && !usedSlKeys.Contains(x.LocalLicence.KeyValue["ServerLicence"])))
            {
                serverLicence.LocalLicence = null;
            }
        }

        /// <summary>
        /// Converts between DateTime and Unix seconds. Writing emits seconds since the epoch.
        /// Reading treats the token as a long count of seconds and returns local time, so 86400
        /// reads as one day after the epoch in the local zone.
        /// </summary>
        public class DateTimeConverterUsingUnixTime : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                DateTimeOffset offset = (DateTime)value;
                writer.WriteValue(offset.ToUnixTimeSeconds());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                return DateTimeOffset.FromUnixTimeSeconds((long)reader.Value).LocalDateTime;
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DateTime);
            }
        }

        /// <summary>
        /// One licence entry as returned by the server in JSON. It also carries the matching local
        /// file and the number of days the user picked for checkout.
        /// </summary>
        public class ServerLicence : INotifyPropertyChanged
        {
            private int _usedCount;
            private SoftDongleKey _localLicence;
            /// <summary>
            /// Takes the static default when the object is created, so an item deserialized before
            /// settings load keeps the older default.
            /// </summary>
            private int _floatingLicenceLengthDays = DefaultLicenceServerLength_days;

            public int DbRowId { get; set; }
            public string DongleId { get; set; }
            public uint PCCode { get; set; }
            public string Product { get; set; }
            public int LicenceCount { get; set; }
            public bool EnableViewer { get; set; }

            /// <summary>
            /// Besides its own change, the setter raises the four time-left properties and
            /// HasLicences. Each refresh from the server therefore also redraws the countdowns.
            /// </summary>
            public int UsedCount
            {
                get => _usedCount;
                set
                {
                    _usedCount = value;
                    OnPropertyChanged();
                    UpdateTimes();
                    OnPropertyChanged(nameof(HasLicences));
                }
            }

            [JsonConverter(typeof(LicenceCheckout.DateTimeConverterUsingUnixTime))]
            public DateTime ActivationDate { get; set; }

            [JsonConverter(typeof(LicenceCheckout.DateTimeConverterUsingUnixTime))]
            public DateTime ExpireDate { get; set; }
            public string Type { get; set; }
            public string Error { get; set; }
            public string Flags { get; set; }

            public void UpdateTimes()
            {
                OnPropertyChanged(nameof(LocalTimeLeft));
                OnPropertyChanged(nameof(LocalTimeLeftShort));
                OnPropertyChanged(nameof(TimeLeft));
                OnPropertyChanged(nameof(TimeLeftShort));
            }

            /// <summary>
            /// True while at least one seat is free. For example, 3 used of 3 gives false.
            /// </summary>
            public bool HasLicences => UsedCount < LicenceCount;

            public SoftDongleKey LocalLicence
            {
                get => _localLicence;
                set
                {
                    _localLicence = value;
                    OnPropertyChanged(nameof(LocalLicence));
                    UpdateTimes();
                }
            }

            public int FloatingLicenceLength_days
            {
                get => _floatingLicenceLengthDays; 
                set
                {
                    _floatingLicenceLengthDays = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Null when no local copy exists. Otherwise it is the time until the local file
            /// expires, formatted by the extension methods.
            /// </summary>
            public string LocalTimeLeftShort => LocalLicence?.ExpireDate.Subtract(DateTime.Now).ToReadableStringExtraShort();
            public string LocalTimeLeft => LocalLicence?.ExpireDate.Subtract(DateTime.Now).ToReadableStringShort();
            /// <summary>
            /// DongleId must have at least five characters. "abcdef12" shows as "ABCDE...".
            /// </summary>
            public string ShortId => DongleId.Substring(0, 5).ToUpper() + "...";
            public string TimeLeftShort => ExpireDate.Subtract(DateTime.Now).ToReadableStringExtraShort();
            public string TimeLeft => ExpireDate.Subtract(DateTime.Now).ToReadableStringShort();

            /// <summary>
            /// Whole days until server expiry, capped by the server maximum. With 10.7 days left
            /// and a 30 day maximum the result is 10.
            /// </summary>
            public int MaxCheckoutDays => Math.Min((int)ExpireDate.Subtract(DateTime.Now).TotalDays, LicenceServerCheckoutLengthMax_days);

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Handles a row's Checkout button. It stores the row's licence for the popup handlers and
        /// resets the target to the local PC. It then focuses the first TextBox and shows the
        /// popup, and refreshes the list only after the dialog is closed.
        /// </summary>
        private async void OnCheckout(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is ServerLicence serverLicence)
            {
                CheckoutLocalPc = true;
                currentLicence = serverLicence;

                var customDialog = (CustomDialog)Resources["CheckoutPopup"];
                customDialog.DataContext = this;
                customDialog.FindChildren<TextBox>().FirstOrDefault()?.Focus();

                await this.ShowMetroDialogAsync(customDialog);
                UpdateLicences();
            }
        }

        /// <summary>
        /// Checks the selected licence out for this PC. Days are converted to seconds, so 3 days
        /// become 259200. Errors are shown because showErrorMsg is true, and the popup closes
        /// whatever the result.
        /// </summary>
        private async void OnCheckoutLocal(object sender, RoutedEventArgs e)
        {
            var license = currentLicence;
            var length = license.FloatingLicenceLength_days * 24 * 60 * 60;

            CheckoutLicence(license, "LicenceCheckout", true, length);
            var dialog = (sender as System.Windows.Controls.Button).TryFindParent<CustomDialog>();
            await this.HideMetroDialogAsync(dialog);
        }

        /// <summary>
        /// Checks the selected licence out for another machine. Because a PC number and a valid
        /// session ID are passed, CheckoutLicence asks for a save path instead of writing into the
        /// dongles folder.
        /// </summary>
        private async void OnCheckoutOther(object sender, RoutedEventArgs e)
        {
            var ServerLicence = currentLicence;
            var length = ServerLicence.FloatingLicenceLength_days * 24 * 60 * 60;
            // Accepts only PC numbers from 1 to 999999.
            if (PCNumber is null or <= 0 or >= 1000000)
            {
                MessageBox.Show("Not a real PC number.");
                return;
            }
            if (!IsValidSIDNumber(SessionID))
            {
                MessageBox.Show("Invalid Session ID format.");
                return;
            }

            CheckoutLicence(ServerLicence, "LicenceCheckoutExtern", true, length, PCNumber, SessionID);
            var dialog = (sender as System.Windows.Controls.Button).TryFindParent<CustomDialog>();
            await this.HideMetroDialogAsync(dialog);
        }

        /// <summary>
        /// Extends the row's local copy with length -1, which ExtendLicence saves as a ".floating"
        /// file. The row must have a LocalLicence.
        /// </summary>
        private void OnExtend(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is ServerLicence serverLicence)
            {
                ExtendLicence(serverLicence.LocalLicence.SoftDongleId, -1, true);
                UpdateLicences();
            }
        }

        /// <summary>
        /// Sends the old dongle id and the current Unix time to the server. On success the reply's
        /// first line "dongleid=&lt;id&gt;" names the new file, and the whole reply is written to
        /// the dongles folder. A negative length gives ".floating", any other length gives
        /// ".serverLicence". It returns the new path, or null on a server error or an id that is
        /// not a plain file name.
        /// </summary>
        static string ExtendLicence(string oldId, int length_sec, bool showErrorMsg)
        {
            if (!HasOptions)
                UpdateOptions();
            var currentUtc = DateTimeOffset.Now.ToUnixTimeSeconds();
            var response = LicenceServerInterface.ExtendLicence(ref oldId, ref currentUtc, ref length_sec);
            if (response.StartsWith("ERROR"))
            {
                if (showErrorMsg)
                    MessageBox.Show("Could not extend licence.\n " + response, "Error extending licence", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            // The reply must contain a newline; the text before it, minus "dongleid=", becomes the
            // file name.
            var newId = response.Substring(0, response.IndexOf('\n')).Replace("dongleid=", string.Empty);
            var extension = ".serverLicence";
            if (length_sec < 0)
                extension = ".floating";
            if (!IsPlainFileName(newId + extension))
            {
                if (showErrorMsg)
                    MessageBox.Show("Could not extend licence.\n Invalid licence id.", "Error extending licence", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            var newPath = Path.Combine(AlvetroLock.GetDonglesFolder(), newId + extension);
            File.WriteAllText(newPath, response);
            return newPath;
        }

        /// <summary>
        /// Returns the row's local copy to the server. Only after the server accepts does it delete
        /// the local file. A failed delete is ignored, and the following refresh clears the row's
        /// LocalLicence once the file is no longer found.
        /// </summary>
        private void OnHandin(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is ServerLicence serverLicence)
            {
                var localLicence = serverLicence.LocalLicence;

                var response = LicenceServerInterface.HandInLicence(ref localLicence.SoftDongleId);

                if (response.StartsWith("ERROR"))
                {
                    MessageBox.Show("Could not hand-in licence.\n " + response, "Error handing in licence", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    try
                    {
                        File.Delete(localLicence.SourcePath);
                    }
                    catch (Exception)
                    {
                    }

                    UpdateLicences();
                }
            }
        }

        /// <summary>
        /// Fetches the licence list for the given source label. An "ERROR" reply gives an empty
        /// list, so callers see "no licences" rather than an exception.
        /// </summary>
        public static List<ServerLicence> GetLicenceServerLicences(string source)
        {
            var response = LicenceServerInterface.GetServerLicences(source);
            if (response.StartsWith("ERROR"))
            {
                return new List<ServerLicence>();
            }
            return JsonConvert.DeserializeObject<List<ServerLicence>>(response);
        }

        /// <summary>
        /// Lets the user pick one of several licences and checks it out as floating without error
        /// boxes. If no WPF Application exists, one is created, which sets Application.Current, and
        /// the dark theme is applied. The list dialog runs on that application's dispatcher. It
        /// returns the saved file path, or null on cancel or failure.
        /// </summary>
        public static string CheckoutFloatingLicenceSelector(List<ServerLicence> serverLicences, string source)
        {
            ServerLicence selected = null;
            var userSelected = false;
            if (Application.Current == null)
            {
                new Application();
                AlvetroThemeColors.Theme = AlvetroThemeColors.Themes.Dark;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                userSelected = ListSelect.SelectSingle("Select server licence", serverLicences, out selected, true,
                    ("Id", nameof(ServerLicence.ShortId)),
                    ("Product", nameof(ServerLicence.Product)));
            });
            if (userSelected && selected != null)
            {
                return CheckoutLicence(selected, source, false, -1);
            }

            return null;
        }
        /// <summary>
        /// Set when a matching licence allows the viewer and a full licence was not required;
        /// cleared when a floating licence is actually checked out.
        /// </summary>
        public static bool HasValidFreeServerLicence = false;

        /// <summary>
        /// Timer used keep server licence's updated and deletion when they expire.
        /// </summary>
        private static System.Threading.Timer _keepLicenceAliveTimer = null;

        /// <summary>
        /// The current dongle used by the floating licence mechanism. May not be floating.
        /// </summary>
        public static AlvetroLock.SoftDongleKey CurrentFloatingLicence = null;

        /// <summary>
        /// Callback function that handles the expiration, deletion and refreshing of licences.
        /// </summary>
        static void KeepLicenceWorker(object state)
        {
            // Runs every 500 ms once started. It deletes the current floating licence's file when
            // it has expired. When less than a third of the floating length remains, it extends
            // the licence and reloads the key from the new file. With 1800 s the extension starts
            // below 600 s and repeats on each tick until it succeeds.
            if (CurrentFloatingLicence != null)
            {
                //Check if the licence is about to expire, if so, extend it.
                var key = CurrentFloatingLicence;
                var timeLeft_sec = (key.ExpireDate - DateTime.Now).TotalSeconds;
                var extendThreshold_sec = LicenceCheckout.LicenceServerFloatingLength_secs;
                if (timeLeft_sec <= 0)
                {
                    try
                    {
                        File.Delete(key.SourcePath);
                    }
                    catch
                    {

                    }
                    CurrentFloatingLicence = null;

                }
                else if (timeLeft_sec < (extendThreshold_sec / 3.0))
                {
                    var path = ExtendFloatingLicence(key, false);
                    if (path != null)
                    {
                        CurrentFloatingLicence = AlvetroLock.ParseSoftDongle(File.ReadAllText(path), false, null, null);
                    }
                }
            }

            //Check if there are expired server licences in the folder and delete them
            var keys = AlvetroLock.GetSoftdongles(false, System.Windows.Forms.Application.StartupPath);
            // Cleans up every expired server licence file in the folder, not only the current one.
            // Delete failures are ignored and retried on the next tick.
            foreach (var key in keys)
            {
                if (key.IsServerLicence && key.Expired)
                {
                    try
                    {
                        File.Delete(key.SourcePath);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Adopts the key as the current floating licence only if none is set. It starts the single
        /// shared timer on the first call, with no delay; later calls reuse it.
        /// </summary>
        static void KeepLicenceAlive(SoftDongleKey serverLicence)
        {
            if (CurrentFloatingLicence == null)
            {
                CurrentFloatingLicence = serverLicence;
            }
            if (_keepLicenceAliveTimer != null)
                return;
            _keepLicenceAliveTimer = new System.Threading.Timer(KeepLicenceWorker, null, 0, 500);
        }

        /// <summary>
        /// Accepts a locally installed key first and keeps it alive if it came from the server.
        /// Only when no key is found and the licence server is in use does it try a floating
        /// checkout. It returns whether a key was obtained.
        /// </summary>
        public static bool HasLegalKey_keepServerLicence(Flags flag)
        {
            var key = getLegalKey(flag, System.Windows.Forms.Application.StartupPath, true);
            if (key is SoftDongleKey sdLicence && sdLicence.IsServerLicence)
            {
                KeepLicenceAlive(sdLicence);
            }
            if (key == null && AlvetroLock.UsingALVETROLicenceServer)
            {
                var licence = TryCheckoutFloatingLicence(flag);
                key = licence;
                if (key != null)
                    KeepLicenceAlive(licence);
            }

            return key != null;
        }

        /// <summary>
        /// Scans free licences whose comma-separated Flags pass testFlags, or whose first flag is
        /// 255, which matches anything. foundAll becomes true as soon as two matches have different
        /// Flags strings. A single match, or matches that are all alike, are checked out at once.
        /// Differing matches go to the user selector. A viewer-enabled match ends the search with
        /// null when a full licence is not required.
        /// </summary>
        public static SoftDongleKey TryCheckoutFloatingLicence(string source, bool requireFullLicence, Func<int[], bool> testFlags)
        {
            var serverLicences = GetLicenceServerLicences(source);
            var foundFlagLicences = new List<ServerLicence>();
            string expected = null;
            var foundAll = false;
            foreach (var item in serverLicences)
            {
                if (item.HasLicences)
                {
                    // Flags must be a list of integers such as "3,0,1"; int.Parse throws on
                    // anything else.
                    var flags = item.Flags.Split(',').Select(int.Parse).ToArray();
                    if (flags[0] == 255 || testFlags(flags))
                    {
                        foundFlagLicences.Add(item);

                        if (!foundAll)
                        {
                            if (expected == null)
                                expected = item.Flags;
                            else if (expected != item.Flags)
                                foundAll = true;
                        }
                        if (item.EnableViewer && !requireFullLicence)
                        {
                            HasValidFreeServerLicence = true;
                            return null;
                        }
                    }
                }
            }
            if (foundFlagLicences.Count == 0)
                return null;

            // When every match has the same Flags, the first one is as good as any other, so no
            // choice is offered.
            if ((foundFlagLicences.Count == 1) || !foundAll)
            {
                var selected = foundFlagLicences.First();
                var licence = CheckoutFloatingLicence(selected, source, false);
                if (licence != null)
                {
                    var localLicence = AlvetroLock.ParseSoftDongle(File.ReadAllText(licence), false, null, null);
                    if (localLicence != null)
                    {
                        CurrentFloatingLicence = localLicence;
                        HasValidFreeServerLicence = false;
                        return localLicence;
                    }
                }
            }
            else
            {
                // After the selector returns nothing, it is not shown again for 30 seconds, so the
                // 500 ms checks elsewhere cannot reopen it on every pass.
                if ((DateTime.Now - _userCanceledLicenceSelect).TotalSeconds < 30)
                {
                    return null;
                }
                var licence = CheckoutFloatingLicenceSelector(foundFlagLicences, source);
                if (licence != null)
                {
                    var localLicence = AlvetroLock.ParseSoftDongle(File.ReadAllText(licence), false, null, null);
                    if (localLicence != null)
                    {
                        CurrentFloatingLicence = localLicence;
                        HasValidFreeServerLicence = false;
                        return localLicence;
                    }
                }
                else
                {
                    // Also reached when a selection was made but the checkout itself failed, since
                    // both give a null path.
                    _userCanceledLicenceSelect = DateTime.Now;
                }
            }

            return null;
        }

        /// <summary>
        /// Time of the last empty selector result. MinValue means the selector has never been
        /// dismissed.
        /// </summary>
        static DateTime _userCanceledLicenceSelect = DateTime.MinValue;

        /// <summary>
        /// Uses the product name and version as the source label. A licence matches when its first
        /// flag shares any bit with the requested flag. For example, mask 4 matches flags[0] = 6
        /// but not 3.
        /// </summary>
        static SoftDongleKey TryCheckoutFloatingLicence(Flags flag)
        {
            int mask = (int)flag;
            return TryCheckoutFloatingLicence(ProductVersionInfo.Global.getHumanReadableProductNameAndVersion(),
                false,
                flags => (flags[0] & mask) != 0);
        }

        /// <summary>
        /// A length of -1 asks for a floating licence and selects the ".floating" extension.
        /// </summary>
        public static string CheckoutFloatingLicence(ServerLicence serverLicence, string source, bool showErrorMsg)
        {
            return CheckoutLicence(serverLicence, source, showErrorMsg, -1);
        }

        public static string ExtendFloatingLicence(SoftDongleKey currentKey, bool showErrorMsg)
        {
            return ExtendLicence(currentKey.SoftDongleId, -1, showErrorMsg);
        }

        /// <summary>
        /// Rejects typed text containing anything other than digits, whitespace or hyphens.
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9\\s-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SIDNumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Marks the typed text as handled when it matches the session ID pattern.
            e.Handled = IsValidSIDNumber(e.Text);
        }

        /// <summary>
        /// The match is not anchored, so any string containing "S-1-5-21-" followed by four
        /// hyphen-separated digit groups passes.
        /// </summary>
        private static bool IsValidSIDNumber(string sid)
        {
            var regex = new Regex(@"S-1-5-21-\d+-\d+\-\d+\-\d+", RegexOptions.CultureInvariant);
            return regex.IsMatch(sid);
        }

        private string _pcNumberString;

        /// <summary>
        /// Fetches options if needed and sends the checkout request with the current UTC Unix time.
        /// A PC code together with a valid session ID makes this an external checkout: the user
        /// picks a ".checkout" file path first, and cancelling returns an "ERROR:" string instead
        /// of null. Otherwise the reply is saved in the dongles folder under the id from its first
        /// line. It returns the written path.
        /// </summary>
        public static string CheckoutLicence(ServerLicence serverLicence, string source, bool showErrorMsg, int lengthInSeconds, long? PCcode = null, string sessionID = "")
        {
            if (!HasOptions)
                UpdateOptions();
            var currentUtc = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string response;
            string path = null;
            var dbRowId = serverLicence.DbRowId;
            if (PCcode.HasValue && IsValidSIDNumber(sessionID))
            {
                path = EFile.saveFileDialog("ALVETRO checkout licence (*.checkout)|*.checkout", null, "externalLicencePath");
                if (String.IsNullOrEmpty(path))
                {
                   return "ERROR: No save path given";
                }  
                response = LicenceServerInterface.CheckoutLicence(source, ref currentUtc, ref lengthInSeconds, ref dbRowId, PCcode.Value, sessionID);
            }
            else
            {
                response = LicenceServerInterface.CheckoutLicence(source, ref currentUtc, ref lengthInSeconds, ref dbRowId);
            }
            if (response.StartsWith("ERROR"))
            {
                if (showErrorMsg)
                    MessageBox.Show("Could not checkout licence.\n " + response, "Error checking out licence", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }

            var newId = response.Substring(0,response.IndexOf('\n')).Replace("dongleid=", string.Empty);
            var extension = ".checkout";
            // lengthInSeconds is passed by ref, so the value after the server call decides the
            // extension; -1 means floating.
            if (lengthInSeconds == -1)
                extension = ".floating";
            // A path chosen in the save dialog is used as it is; only generated names are checked.
            if (path is null)
            {
                if (!IsPlainFileName(newId + extension))
                {
                    if (showErrorMsg)
                        MessageBox.Show("Could not checkout licence.\n Invalid licence id.", "Error checking out licence", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return null;
                }
                path = Path.Combine(AlvetroLock.GetDonglesFolder(), newId + extension);
            }
            File.WriteAllText(path, response);
            return path;
        }

        /// <summary>
        /// False for empty names or names containing any character invalid in a file name, so the
        /// id cannot leave the dongles folder.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Closes whichever popup contains the clicked button.
        /// </summary>
        private async void ClosePopupDialog(object sender, RoutedEventArgs e)
        {
            var dialog = (sender as Button).TryFindParent<CustomDialog>();
            await this.HideMetroDialogAsync(dialog);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
