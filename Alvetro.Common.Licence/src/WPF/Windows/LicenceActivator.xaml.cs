/*
 * A WPF window for entering a licence key, checking it against a licence server and activating the
 * selected products on this PC or on another PC identified by its PC code. Typing a key sets
 * KeyText, which runs CheckLicence; that method filters and throttles the key, calls
 * LicenceServer.CheckLicence in the background and publishes the reply through
 * CurrentLicenceStatus, which the bindings and the activate commands read. The licence server
 * host, port, timeout and enable flag read and write static settings on AlvetroLock, and each
 * change starts a fresh connection probe through a shared AsyncWorker that writes its outcome to
 * LicenceServerConnectionStatus. The constructor starts a background reachability check and, when
 * given a shouldClose callback, a polling loop that ends once the window's Closed event clears
 * _running. The window is its own DataContext and reports validation of the other-PC code through
 * IDataErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Alvetro.Common.Licence.EUtil;
using Alvetro.Common.Licence.WPF.Controls;
using Alvetro.Common.Licence.WPF.ListSelectWindow;
using ZenbeDex;
using Newtonsoft.Json;

namespace Alvetro.Common.Licence.WPF.Windows
{
    /// <summary>
    /// Interaction logic for LicenceActivator.xaml
    /// </summary>
    public partial class LicenceActivator : AlvetroWindow, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Created on the first call to UpdateLicenceServerConnectionStatus and reused for every
        /// later probe.
        /// </summary>
        private AsyncWorker _licenceServerCheckerWorker;
        private string _licenceServerConnectionStatus = "Not connected";
        public string ExitButtonText { get; set; } = "Exit";
        private string _pcNumberString;
        /// <summary>
        /// Every assignment runs CheckLicence, even when the value has not changed, so each edit in
        /// the bound box is a separate check; no PropertyChanged is raised for this property.
        /// </summary>
        public string KeyText
        {
            get => _keyText;
            set
            {
                _keyText = value;
                CheckLicence(value);
            }
        }

        /// <summary>
        /// Cleared by LicenceActivator_OnClosed; the shouldClose polling loop in the constructor
        /// runs only while this is true.
        /// </summary>
        private bool _running = true;
        
        private LicenceServer.LicenceStatus _currentLicenceStatus;
        private bool _checking;
        private string _keyText;
        private bool _isGenericActivator;
        private bool _isOnline = true;
        private bool _isDebug;
        private long? _pcNumber;
        private bool _useLegacyNetworkServer;
        private RelayCommand _activateOnAnotherPcCommand;
        private bool _compatible310;
        private LicenceServer.LicenceServerSite _licenceServer;
        /// <summary>
        /// Takes the static setting when the window is built; the constructor copies it into
        /// _useLegacyNetworkServer so both options start in the same state.
        /// </summary>
        private bool _useWibuNetworkDongle = AlvetroLock.UsingWIBUNetworkDongle;
        /// <summary>
        /// Holds the times of checks on keys that passed the nine-digit test, including throttled
        /// ones; CheckLicence reads the newest five and trims the list.
        /// </summary>
        private List<DateTime> _attempts = new List<DateTime>();

        private Regex ValidIpAddressRegex = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
        private Regex ValidHostnameRegex = new Regex(@"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$");
        /// <summary>
        /// The target PC for activation on another PC. PropertyChanged is raised only when the
        /// value actually changes.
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

        /// <summary>
        /// Spaces are removed before parsing, so "123 456 7890" gives 1234567890. If parsing fails,
        /// PCNumber keeps its previous value while this text still changes.
        /// </summary>
        public string PCNumberString
        {
            get => _pcNumberString;
            set
            {
                _pcNumberString = value;
                if (long.TryParse(value.Replace(" ", ""), out long result))
                {
                    PCNumber = result;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passed to ActivateLicence only for activation on another PC, and reset to false each
        /// time that dialog is opened.
        /// </summary>
        public bool Compatible310
        {
            get => _compatible310;
            set
            {
                _compatible310 = value;
                OnPropertyChanged();
            }
        }

        public bool UseAlvetroLicenceServer
        {
            // There is no backing field. The value is a static setting on AlvetroLock, so a
            // change here applies to everything in the process that reads it.
            get => AlvetroLock.UsingALVETROLicenceServer;
            set
            {
                if (AlvetroLock.UsingALVETROLicenceServer == value)
                    return;
                AlvetroLock.UsingALVETROLicenceServer = value;
                OnPropertyChanged();
                UpdateLicenceServerConnectionStatus();
            }
        }

        /// <summary>
        /// The client timeout is refreshed before the probe starts, so the new probe already uses
        /// the new value. There is no equality check, so every assignment starts a probe.
        /// </summary>
        public int LicenceServerTimeout
        {
            get => AlvetroLock.LicenceServerTimeout;
            set
            {
                AlvetroLock.LicenceServerTimeout = value;
                ZenbeDex.LicenceServerInterface.UpdateClientTimeout();
                OnPropertyChanged();
                UpdateLicenceServerConnectionStatus();
            }
        }

        /// <summary>
        /// Like the timeout, every assignment writes the static setting and starts a new connection
        /// probe.
        /// </summary>
        public int LicenceServerPort
        {
            get => AlvetroLock.LicenceServerPort;
            set
            {
                AlvetroLock.LicenceServerPort = value;
                OnPropertyChanged();
                UpdateLicenceServerConnectionStatus();
            }
        }
        /// <summary>
        /// Surrounding whitespace is trimmed before storing, so " server " is saved as "server".
        /// </summary>
        public string LicenceServerHost
        {
            get => AlvetroLock.LicenceServerHost;
            set
            {
                AlvetroLock.LicenceServerHost = value.Trim();
                OnPropertyChanged();
                UpdateLicenceServerConnectionStatus();
            }
        }

        /// <summary>
        /// Turning this option off also turns off UseWIBUNetworkDongle, which writes that static
        /// setting as well.
        /// </summary>
        public bool UseLegacyNetworkServer
        {
            get => _useLegacyNetworkServer;
            set
            {
                if (_useLegacyNetworkServer == value)
                    return;

                _useLegacyNetworkServer = value;
                if(!value)
                    UseWIBUNetworkDongle = false;
                
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes through to the static AlvetroLock setting, so the change applies outside this
        /// window too.
        /// </summary>
        public bool UseWIBUNetworkDongle
        {
            get => _useWibuNetworkDongle;
            set
            {
                if (_useWibuNetworkDongle == value)
                    return;

                _useWibuNetworkDongle = value;
                AlvetroLock.UsingWIBUNetworkDongle = value;
                OnPropertyChanged();
            }
        }

        private string GetHostNameOrIpString(string ip)
        {
            try
            {
                var hostEntry = Dns.GetHostEntry(ip);
                if (hostEntry != null)
                {
                    return hostEntry.HostName;
                }
            }catch(SocketException) {}
            return ip;
        }
        /// <summary>
        /// The setter is private; only the connection probe and UpdateLicenceServerConnectionStatus
        /// write it.
        /// </summary>
        public string LicenceServerConnectionStatus
        {
            get => _licenceServerConnectionStatus; 
            private set 
            {
                _licenceServerConnectionStatus = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Shows "Connecting..." at once; the text stays until SetLicenceServerConnection writes
        /// its result.
        /// </summary>
        private void UpdateLicenceServerConnectionStatus()
        {
            if(_licenceServerCheckerWorker == null)
                _licenceServerCheckerWorker = new AsyncWorker((Action<CancellationToken>)SetLicenceServerConnection);
            LicenceServerConnectionStatus = "Connecting...";
            _licenceServerCheckerWorker.Run(CancellationToken.None);
        }
        
        /// <summary>
        /// Turns one probe into status text. With the server disabled the status is empty. An empty
        /// or whitespace reply means "Connected", and any other reply is shown as it is. Exceptions
        /// are all caught here, since an async void method cannot pass them to the caller.
        /// </summary>
        private async void SetLicenceServerConnection(CancellationToken token)
        {
            if (!UseAlvetroLicenceServer)
            {
                LicenceServerConnectionStatus=  "";
                return;
            }
            
            if (token.IsCancellationRequested)
                return;
            
            try
            {
                var result = await ZenbeDex.LicenceServerInterface.IsAuthorisedAsync(token);
                
                // Checked again after the await so a probe cancelled in the meantime does not
                // overwrite the status.
                if (token.IsCancellationRequested)
                    return;
                
                if (string.IsNullOrWhiteSpace(result))
                {
                    LicenceServerConnectionStatus= "Connected";
                    return;
                }
                LicenceServerConnectionStatus = result;
            }
            catch (OperationCanceledException e)
            {
                // A cancellation that the token did not request comes from the HTTP client's own
                // timeout, which HttpClient reports as a TaskCanceledException.
                if(!token.IsCancellationRequested)
                    LicenceServerConnectionStatus = "Not connected (timeout)";
            }
            catch (HttpRequestException e)
            {
                // Only connection failures and failed name resolution get their own text; any
                // other inner status, or no WebException at all, falls through to the generic
                // message.
                if (e.InnerException is WebException innerException)
                {
                    if (innerException.Status == WebExceptionStatus.ConnectFailure)
                    {
                        LicenceServerConnectionStatus = "Not connected";
                        return;
                    }

                    if (innerException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        LicenceServerConnectionStatus = "Not connected (Host name not resolved)";
                        return;
                    }
                }

                LicenceServerConnectionStatus = "Not connected: " + e.Message;
            }
            catch (Exception e)
            {
                LicenceServerConnectionStatus = "Not connected: " + e.Message;
            }
        }
        /// <summary>
        /// Both values are read once in the constructor and never change afterwards.
        /// </summary>
        public long LocalPCNumber { get; }
        public string LocalSessionId { get; }

        /// <summary>
        /// Gives the current program name, for filtering products that can be activated.
        /// </summary>
        public string ProductName { get; private set; }
        
        /// <summary>
        /// Each read builds a new BitmapSource from a GDI bitmap handle; when the theme value is 0
        /// the logo first goes through AdjustHSV.
        /// </summary>
        public BitmapSource Logo
        {
            get
            {
                var sprite = Properties.Resources.ALVETROLogo;
                if ((int)AlvetroThemeColors.Theme == 0)
                {
                    sprite = Alvetro.Utils.EUtil.AdjustHSV(sprite, 0, -1, 0);
                }
                
                return Imaging.CreateBitmapSourceFromHBitmap(
                    sprite.GetHbitmap(),
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(sprite.Width, sprite.Height));
            }
        }

        /// <summary>
        /// SomethingToActivate is derived from this status, so its change is raised here as well.
        /// </summary>
        public LicenceServer.LicenceStatus CurrentLicenceStatus
        {
            get => _currentLicenceStatus;
            private set
            {
                _currentLicenceStatus = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SomethingToActivate));
            }
        }

        /// <summary>
        /// True only when the status is valid and at least one product is both available and
        /// checked.
        /// </summary>
        public bool SomethingToActivate
        {
            get
            {
                if (CurrentLicenceStatus == null)
                    return false;

                return CurrentLicenceStatus.IsValid 
                        && CurrentLicenceStatus.Products.Any(x => x.IsAvailable && x.IsChecked);
            }
        }

        /// <summary>
        /// A generic activator counts any selection. Otherwise a checked, available product's name
        /// must contain ProductName as a case-sensitive substring, so ProductName "Producer"
        /// matches "Model Producer Pro".
        /// </summary>
        public bool CurrentProgramWillBeActivated
        {
            get
            {
                if (!SomethingToActivate)
                    return false;

                return IsGenericActivator || 
                       CurrentLicenceStatus.Products.Any(x => x.IsAvailable && x.IsChecked && x.Name.Contains(ProductName));
            }
        }

        /// <summary>
        /// In debug mode, switching this off replaces ProductName with a fixed product name, which
        /// changes which products CheckLicence preselects.
        /// </summary>
        public bool IsGenericActivator
        {
            get => _isGenericActivator;
            set
            {
                _isGenericActivator = value;
                if (IsDebug && !value)
                {
                    ProductName = "NaviModel Producer";
                    OnPropertyChanged(nameof(ProductName));
                }

                OnPropertyChanged();
            }
        }

        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                _isOnline = value;
                OnPropertyChanged();
            }
        }

        public bool IsDebug
        {
            get => _isDebug;
            set
            {
                _isDebug = value;
                OnPropertyChanged();
            }
        }
        
        public LicenceActivator()
            : this(null, null)
        {
        }
        /// <summary>
        /// A null programName selects generic mode: a generic title, a "Close" button and no
        /// product filter. The legacy option is copied into its field directly, which skips its
        /// setter and the side effect of switching off the dongle option.
        /// </summary>
        public LicenceActivator(string programName, Func<bool> shouldClose = null)
        {
            if (programName == null)
            {
                programName = "Licence Activator";
                IsGenericActivator = true;
                ExitButtonText = "Close";
            }

            UpdateLicenceServerConnectionStatus();
            
            ProductName = programName;
            _useLegacyNetworkServer = _useWibuNetworkDongle;
            
            // This probe runs in the background. A null result or any exception marks the window
            // offline, which shows the offline help text. A result starting with "ALVETRO" turns
            // IsDebug on.
            Task.Run(() =>
            {
                try
                {
                    var checkConnectionResult = LicenceServer.CheckConnection();
                    if (checkConnectionResult.Result == null)
                    {
                        IsOnline = false;
                    }
                    else if (checkConnectionResult.Result.StartsWith("ALVETRO"))
                    {
                        IsDebug = true;
                    }
                }
                catch
                {
                    IsOnline = false;
                }
            });
            
            // The callback is polled every 100 ms on a pool thread; when it returns true, Close is
            // invoked on the UI dispatcher. The loop ends only once Closed has cleared _running.
            if (shouldClose != null)
            {
                Task.Run(() =>
                {
                    while (_running)
                    {
                        if(shouldClose())
                            Dispatcher?.Invoke(Close);
                        Thread.Sleep(100);
                    }
                });
            }

            // Lets the borderless window be dragged from any point that does not handle the mouse
            // itself.
            MouseDown += Window_MouseDown;
            Closed += LicenceActivator_OnClosed;

            LocalPCNumber = AlvetroLock.GetPCNumber();
            LocalSessionId = AlvetroLock.GetSessionId();

            InitializeComponent();
            DataContext = this;

            // Starts with an invalid, error-free status so the bindings have an object to read and
            // SomethingToActivate is false.
            CurrentLicenceStatus = new LicenceServer.LicenceStatus()
            {
                Error = "",
                IsValid = false
            };
        }

        /// <summary>
        /// Accepts a picked file only if its text contains the "--SIG--" marker and a line break;
        /// read errors end the import silently. A name ending in ".checkout" (compared after
        /// lowering the case) is saved as a checkout, and every other accepted file, including
        /// .txt, is saved as ".licence".
        /// </summary>
        private void OnAddLicenceFile(object sender, RoutedEventArgs routedEventArgs)
        {
            var someFile = Alvetro.Utils.EUtil.showOpenFileDialog(null, "LicenceFilePath",
                "ALVETRO licence (*.licence)|*.licence|ALVETRO checkout licence (*.checkout)|*.checkout|ALVETRO softdongle (*.txt)|*.txt");

            if (string.IsNullOrEmpty(someFile))
                return;

            if (!File.Exists(someFile))
                return;

            try
            {
                var trySomething = File.ReadAllText(someFile);
                if (!trySomething.Contains("--SIG--") || !trySomething.Contains("\n"))
                {
                    MessageBox.Show("Not a ALVETRO licence file");
                    return;
                }
            }
            catch
            {
                return;
            }

            if (someFile.ToLower().EndsWith(".checkout", StringComparison.InvariantCulture))
            {
                LicenceServer.SaveLocalSoftDongle(File.ReadAllText(someFile), ".checkout");
            }
            else
            {
                LicenceServer.SaveLocalSoftDongle(File.ReadAllText(someFile), ".licence");
            }
        }
        
        /// <summary>
        /// The dialog comes from the window resources, so its DataContext is set here to bind it to
        /// this window.
        /// </summary>
        private async void ShowPopUp(object sender, RoutedEventArgs e)
        {
            CustomDialog dialog = (CustomDialog)Resources["WhyDoISeeThisDialog"];
            dialog.DataContext = this;

            await this.ShowMetroDialogAsync(dialog,null);
        }
        
        private async void ShowLicenceServerPopup(object sender, RoutedEventArgs e)
        {
            CustomDialog dialog = (CustomDialog)Resources["LicenceServerDialog"];
            dialog.DataContext = this;

            await this.ShowMetroDialogAsync(dialog,null);
        }
        
        private void ShowAddLicencePopup(object sender, RoutedEventArgs e)
        {
            OnAddLicenceFile(null, null);
        }
        /// <summary>
        /// From Xaml There is one button in the PopUp that will close the <see cref="CustomDialog"/> that it is a child of.
        /// </summary>
        private async void ClosePopupDialog(object sender, RoutedEventArgs e)
        {
            // Walks up from the clicked button to the CustomDialog that contains it and hides that
            // dialog.
            var dlg = TreeHelper.TryFindParent<CustomDialog>(sender as Button);
            await this.HideMetroDialogAsync(dlg);
        }
        
        /// <summary>
        /// UseShellExecute makes the shell open the link in the default browser.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.ToString(),
                UseShellExecute = true
            });
        }
        
        /// <summary>
        /// Window.DragMove throws unless the left button is pressed, hence the check.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        
        public bool Checking
        {
            get => _checking;
            set
            {
                _checking = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Ignored unless IsDebug is on; a new server re-checks the current licence against it.
        /// </summary>
        public LicenceServer.LicenceServerSite SelectedLicenceServer
        {
            get => _licenceServer;
            set
            {
                if (!IsDebug)
                    return;
                _licenceServer = value;
                OnPropertyChanged();

                CheckLicence(CurrentLicenceStatus.Licence);
            }
        }

        /// <summary>
        /// Only keys with exactly nine digits are sent, and other characters are ignored when
        /// counting: "123-456-789" passes, while "12345" gets "Invalid licence key". The string
        /// passed on to the server is the key as typed, separators included.
        /// </summary>
        private void CheckLicence(string licence)
        {
            if (string.IsNullOrWhiteSpace(licence))
                return;

            var cleaner = Convert.ToString(licence);
            string onlyNumbers = new string(cleaner.Where(Char.IsDigit).ToArray());
            
            if (onlyNumbers.Length != 9)
            {
                CurrentLicenceStatus = new LicenceServer.LicenceStatus()
                {
                    Error = "Invalid licence key",
                    IsValid = false,
                    Licence = licence
                };
                return;
            }

            _attempts.Add(DateTime.Now);
            // Newest first, so Last() is the fifth most recent check. Checks at 0, 2, 4, 6 and 8 s
            // give 8 s between the newest and that fifth one, which is under 10, so the key is
            // rejected.
            var lastX = _attempts.Reverse<DateTime>().Take(5).ToList();
            if (lastX.Count == 5) //meh, brute force prevention.
            {
                if ((DateTime.Now - lastX.Last()).TotalSeconds < 10)
                {
                    CurrentLicenceStatus = new LicenceServer.LicenceStatus()
                    {
                        Error = "Slow down...",
                        IsValid = false,
                        Licence = licence
                    };
                    // Once the list exceeds 100 entries, only the newest 50 are kept, still in
                    // time order.
                    if (_attempts.Count > 100) _attempts = _attempts.Reverse<DateTime>().Take(50).Reverse<DateTime>().ToList();
                    return;
                }
            }

            if (_attempts.Count > 100) _attempts = _attempts.Reverse<DateTime>().Take(50).Reverse<DateTime>().ToList();
            Checking = true;
            
            CurrentLicenceStatus = new LicenceServer.LicenceStatus()
            {
                Error = "Checking...",
                IsValid = false,
                Licence = licence
            };

            // Taken once here so the request uses the server selected at this moment.
            LicenceServer.LicenceServerSite selectedLicenceServer = SelectedLicenceServer;

            // The reply is applied only if the digits of the current KeyText still equal the
            // licence in the reply, so a late answer for an older key is discarded. The first
            // available product whose name contains ProductName is then checked. Checking is
            // cleared in both cases.
            LicenceServer.CheckLicence(licence, PCNumber, selectedLicenceServer)
                .ContinueWith((r) =>
                {
                    if (new string(KeyText.Where(char.IsDigit).ToArray()) == r.Result.Licence)
                    {
                        var ls = r.Result;
                        var checkedItem = ls.Products?.FirstOrDefault(x => x.IsAvailable && x.Name.Contains(ProductName));
                        if (checkedItem != null)
                        {
                            checkedItem.IsChecked = true;
                        }
                        CurrentLicenceStatus = ls;
                    }

                    Checking = false;
                });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Builds one row per key found from the application's startup path. Only soft dongles get
        /// a file path; other keys show their serial and cannot be opened. With Left Shift held,
        /// the chosen file is shown in Explorer; otherwise it opens in Notepad.
        /// </summary>
        private void ListLicences_Click(object sender, RoutedEventArgs e)
        {
            var licences = new List<LicenceKeyViewModel>();
            foreach (var licence in AlvetroLock.getAllKeys(true, System.Windows.Forms.Application.StartupPath))
            {
                var id = licence.serial.ToString();
                string source = null;
                if (licence is AlvetroLock.SoftDongleKey softDongle)
                {
                    id = softDongle.SoftDongleId;
                    source = softDongle.SourcePath;
                }

                licences.Add(new LicenceKeyViewModel()
                {
                    Path = source,
                    Id = id,
                    Type = licence.Type,
                    Programs = licence.GetProgramsString(),
                    From = licence.ActivationDate.ToShortDateString(),
                    To = licence.ExpireDate.ToShortDateString(),
                    Error = licence.GetErrors()
                });

            }

            if (ListSelect.SelectSingle("Licences on this computer", licences, out LicenceKeyViewModel selection, true, 
                    ("Id", nameof(LicenceKeyViewModel.Id)), 
                    ("Type", nameof(LicenceKeyViewModel.Type)),
                    ("Programs", nameof(LicenceKeyViewModel.Programs)),
                    ("From", nameof(LicenceKeyViewModel.From)),
                    ("To", nameof(LicenceKeyViewModel.To)), 
                    ("Error", nameof(LicenceKeyViewModel.Error))) && selection.Path != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    Process.Start("explorer.exe", "/select, \"" + selection.Path + "\"");
                }
                else
                {
                    Process.Start("notepad", selection.Path);
                }
            }
        }
        
        /// <summary>
        /// Path is a field and not one of the listed columns; it only carries the file location for
        /// ListLicences_Click.
        /// </summary>
        private class LicenceKeyViewModel
        {
            public string Id { get; set; }
            public string Path;
            public string Type { get; set; }
            public string Programs { get; set; }
            public string From { get; set; }
            public string To { get; set; }
            public string Error { get; set; }
        }
        
        /// <summary>
        /// Activates on this PC, since no PC number is passed. The window is disabled while the
        /// request runs, and the licence is checked again afterwards to refresh the product states.
        /// </summary>
        private async void Activate_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            await LicenceServer.ActivateLicence(CurrentLicenceStatus, null, SelectedLicenceServer, false);
            IsEnabled = true;
            CheckLicence(CurrentLicenceStatus.Licence);
        }

        /// <summary>
        /// The first TextBox in the dialog gets focus before the dialog is shown.
        /// </summary>
        private async void ActivateOther_Click(object sender, RoutedEventArgs e)
        {
            Compatible310 = false;
            CustomDialog dialog = (CustomDialog)Resources["AddOnAnotherPC"];
            dialog.DataContext = this;
            var pcTextInput = dialog.FindChildren<TextBox>().FirstOrDefault();
            if (pcTextInput != null)
            {
                pcTextInput.Focus();
            }
            await this.ShowMetroDialogAsync(dialog, null);
        }

        /// <summary>
        /// Created on first use; CanExecute follows ValidPCCodeForOtherPC, so the button stays
        /// disabled until the code is valid.
        /// </summary>
        public ICommand ActivateOnAnotherPcCommand
        {
            get
            {
                return _activateOnAnotherPcCommand ??
                       (_activateOnAnotherPcCommand = new RelayCommand(OnActivateOnAnotherPC, CanActivateOnAnotherPC));
            }
        }

        private bool CanActivateOnAnotherPC()
        {
            return ValidPCCodeForOtherPC();
        }

        private async void OnActivateOnAnotherPC()
        {
            // Adds two checks beyond the validation: the parsed number must exist and have more
            // than five characters in its decimal form, sign included.
            if (ValidPCCodeForOtherPC() && PCNumber != null && PCNumber.Value.ToString().Length > 5)
            {
                CustomDialog dialog = (CustomDialog)Resources["AddOnAnotherPC"];
                await this.HideMetroDialogAsync(dialog, null);
                
                IsEnabled = false;
                await LicenceServer.ActivateLicence(CurrentLicenceStatus, PCNumber, SelectedLicenceServer, Compatible310);
                IsEnabled = true;
                CheckLicence(CurrentLicenceStatus.Licence);
            }
        }
        
        /// <summary>
        /// Ticking a product changes it in place without going through the CurrentLicenceStatus
        /// setter, so the derived properties are raised here.
        /// </summary>
        private void Product_OnChecked(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged(nameof(SomethingToActivate));
            OnPropertyChanged(nameof(CurrentProgramWillBeActivated));
        }

        private void LicenceActivator_OnClosed(object sender, EventArgs e)
        {
            _running = false;
        }

        /// <summary>
        /// Only PCNumberString is validated, and only once some text has parsed into PCNumber;
        /// before that no error is shown.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(PCNumberString))
                {
                    if (PCNumber.HasValue)
                    {
                        if (ValidPCCodeForOtherPC())
                        {
                            return null;
                        }
                        else
                        {
                            return "Not a valid PC code";
                        }

                    }
                }
                return null;
            }

        }

        /// <summary>
        /// No object-level error is ever reported.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Empty text is invalid. Ten characters after removing spaces are valid whatever they are,
        /// e.g. "12345 67890". A '-' after any leading minus signs is invalid, e.g. "12-345".
        /// Otherwise the number without its sign must have 7 to 10 digits, so "-1234567" passes.
        /// </summary>
        private bool ValidPCCodeForOtherPC()
        {
            if (string.IsNullOrEmpty(PCNumberString))
                return false;
            var cleaned = PCNumberString?.Replace(" ", "");
            if (cleaned.Length == 10)
            {
                return true;
            }

            if (cleaned.TrimStart('-').Contains("-"))
                return false;
            
            var pcnumber = PCNumber.GetValueOrDefault().ToString().TrimStart('-');
            if (pcnumber.Length <= 10 && pcnumber.Length >= 7)
                return true;

            return false;
        }

        /// <summary>
        /// Marks typed text as handled, which blocks it, when it contains anything besides digits,
        /// whitespace or '-'.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9\\s-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Blocks typed text containing anything besides digits and dots.
        /// </summary>
        private void IPValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9\\.]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Setting DialogResult closes the window when it was opened with ShowDialog.
        /// </summary>
        private void CancelOnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCheckoutLicenceServer_click(object sender, RoutedEventArgs e)
        {
            LicenceCheckoutHelper.ShowDialog();
        }

        /// <summary>
        /// The values are written back only when the settings dialog returns true. The port is
        /// written before the timeout, and each setter starts its own connection probe.
        /// </summary>
        private void OnSetupLicenceServer(object sender, RoutedEventArgs e)
        {
            var portSetting = new SimpleSettings.IntegerSettingObject()
            {
                Name = "Port",
                MinValue = 1,
                MaxValue = 49150, //from IANA, we can use that, https://www.iana.org/assignments/service-names-port-numbers/service-names-port-numbers.txt
                Value = LicenceServerPort
            };
            var licenceServerTimeoutSetting = new SimpleSettings.IntegerSettingObject()
            {
                Name = "Timeout",
                MinValue = 1,
                MaxValue = 100000,
                Value = LicenceServerTimeout,
                Unit = "ms"
            };
            var licenceServerSettings = new List<SimpleSettings.ISettingObject>();
            licenceServerSettings.Add(portSetting);
            licenceServerSettings.Add(licenceServerTimeoutSetting);
            var window = new SimpleSettings("Licence server settings", licenceServerSettings);
            window.Owner = this;
            if (window.ShowDialog().GetValueOrDefault())
            {
                LicenceServerPort = portSetting.Value;
                LicenceServerTimeout = licenceServerTimeoutSetting.Value;
            }
        }
    }
}
