/*
 * Dialog that listens for Velodyne lidar discovery broadcasts on a UDP port the user enters,
 * showing which device answered and keeping its protocol_spec. The constructor parses the default
 * port, starts a UdpDeviceDiscoverer and builds the AutoForm. Each ExposeGui pass re-parses the
 * text, restarts listening when the endpoint changes, collects detected devices into message, and
 * draws the label and input. ip_enabled is set false at construction, so the address is
 * IPAddress.Any and only the port is edited; closing the form stops the discoverer.
 */
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using VelodyneLidar;

namespace NaviModel
{
  public class VelodyneLidarConnectForm : AutoForm.Host
  {
    /// <summary>
    /// Taken from the last Velodyne device reported; null until one is seen.
    /// </summary>
    public VelodyneSpec protocol_spec;
    public IPEndPoint device_ip_port;
    private UdpDeviceDiscoverer dev_discover = null;
    private DateTime started_discovering;

    /// <summary>
    /// Bogus means the text does not match the expected pattern at all.
    /// </summary>
    enum IpPortParseStatus
    {
      Bogus,
      InvalidIp,
      InvalidPort,
      Valid
    }

    public VelodyneLidarConnectForm(ENMSelectable result_root)
    {
      this.result_root = result_root;

      this.ip_enabled = false;
      this.error_detail = null;
      this.device_ip_port_string = "";
      if (ip_enabled)
        this.device_ip_port_string = "192.168.1.201:";

      // With ip_enabled false the default text is just 2368.
      this.device_ip_port_string += "2368";

      parse_ip_port(device_ip_port_string, out this.device_ip_port, this.ip_enabled);

      ListenForDevice();

      this.autoForm = new AutoForm(this, "Velodyne Lidar Connect", 300, false, null, null, 600);
      this.autoForm.FormClosed += AutoForm_FormClosed;
    }

    private void AutoForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
    {
      if (this.dev_discover != null)
      {
        this.dev_discover.Stop();
        this.dev_discover = null;
      }
    }

    private static IpPortParseStatus parse_ip_port(string ip_port_string, out IPEndPoint ip_port, bool ip_enabled)
    {
      ip_port = null;

      Regex r;
      if (ip_enabled)
      {
        r = new Regex(@"^\s*(\d+)\.(\d+)\.(\d+)\.(\d+)\:(\d+)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
      }
      else
      {
        r = new Regex(@"^\s*(\d+)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
      }
      Match m = r.Match(ip_port_string);
      if (!m.Success)
        return IpPortParseStatus.Bogus;

      // The query is lazy, so parsing runs only when the numbers are enumerated. A digit run too
      // long for an int becomes -1, which the range checks below report as invalid.
      var numbers = m.Groups.Cast<Group>().Skip(1).Select(c => int.TryParse(c.Value, out int n) ? n : -1);

      IPAddress a = IPAddress.Any;

      if (ip_enabled)
      {
        var ipBytes = numbers.Take(4);
        if (ipBytes.Where(number => number < 0 || number > 255).Any())
          return IpPortParseStatus.InvalidIp;
        a = new IPAddress(ipBytes.Select(number => (byte)number).ToArray());

        // The group after the four address parts is the port.
        numbers = numbers.Skip(4);
      }

      var port = numbers.First();
      // Accepts 0 to 65535, port 0 included.
      if (port < ushort.MinValue || port > ushort.MaxValue)
        return IpPortParseStatus.InvalidPort;

      ip_port = new IPEndPoint(a, port);

      return IpPortParseStatus.Valid;
    }

    public void ExposeGui(Handler v)
    {
      IPEndPoint ip_port;

      // Runs on every GUI pass; the typed text is validated here and the result shown as
      // error_detail.
      switch (parse_ip_port(device_ip_port_string, out ip_port, ip_enabled))
      {
        case IpPortParseStatus.Bogus:
          this.message = "Invalid input";
          this.error_detail = "Example: " + (ip_enabled ? "192.168.1.255:" : "") + "12345";
          break;
        case IpPortParseStatus.InvalidIp:
          this.message = "Invalid input";
          this.error_detail = "IP components must be between 0 and 255.";
          break;
        case IpPortParseStatus.InvalidPort:
          this.message = "Invalid input";
          this.error_detail = "Port must be between 0 and 65535.";
          break;
        case IpPortParseStatus.Valid:
          error_detail = null;
          bool changed = (device_ip_port.Port != ip_port.Port) ||
              (!device_ip_port.Address.GetAddressBytes().SequenceEqual(device_ip_port.Address.GetAddressBytes()));
          if (changed)
          {
            // ListenForDevice stops the previous discoverer before binding the new endpoint.
            device_ip_port = ip_port;
            ListenForDevice();
          }
          break;
      }

      // message is overwritten only when at least one device was seen; otherwise the listening,
      // error or invalid-input text remains.
      RetrieveDetectedDevices(dev_discover);

      v.Label("h", this.message, false);
      // The validator stores the typed text and returns error_detail from the parse at the start
      // of this pass.
      v.String((this.ip_enabled ? "IP:" : "") + "Port :", ref device_ip_port_string, null, true, (string s) => { device_ip_port_string = s; return this.error_detail; }, true);
    }

    private void RetrieveDetectedDevices(UdpDeviceDiscoverer discover)
    {
      if (discover != null)
      {
        string detected_device_name = null;
        int count_detected = 0;
        var dev_params = discover.GetDetectedDevices();
        foreach (UdpDeviceParameters param in dev_params)
        {
          count_detected++;
          Console.WriteLine("{0} {1} {2}", param.RemoteEndpoint.ToString(), param.Brand, param.Model);

          detected_device_name = string.Format("{0} {1}", param.Brand, param.Model);
          if (param is VelodyneParameters velodyne_parameters)
          {
            protocol_spec = velodyne_parameters.VelodyneDeviceSpec;
          }
        }

        if (count_detected == 1)
        {
          this.message = string.Format("Found device: {0}", detected_device_name);
        }
        else if (count_detected > 1)
        {
          this.message = "Found more than one device.";
        }
      }
    }

    private void onActionButtonClick(int i)
    {
      if (i == 1)
      {
        this.autoForm.Close();
        this.autoForm.Dispose();
      }
    }

    /// <summary>
    /// Only one discoverer runs at a time. If creating or starting it throws, the error is logged
    /// and message says the endpoint cannot be opened, replacing the generic error text.
    /// </summary>
    private void ListenForDevice()
    {
      if (dev_discover != null)
      {
        dev_discover.Stop();
        dev_discover = null;
      }

      try
      {
        if (this.ip_enabled)
        {
          this.message = string.Format("Listening for device on {0} ...", device_ip_port.ToString());
        }
        else
        {
          this.message = string.Format("Listening for device on port {0} ...", device_ip_port.Port);
        }
        dev_discover = new UdpDeviceDiscoverer(DeviceDetectorError, this.device_ip_port, 1);
        dev_discover.Error += dev_discover_Error;
        dev_discover.AddDetector(new VelodyneDiscover());
        dev_discover.Start();
        started_discovering = DateTime.Now;
      }
      catch (Exception ex)
      {
        DeviceDetectorError(ex);
        this.message = "Cannot listen on IP:Port, probably already in use.";
      }
    }

    /// <summary>
    /// Logs the full exception and replaces message with a pointer to the log.
    /// </summary>
    private void DeviceDetectorError(System.Exception e)
    {
      GlobalSingleton.LogMessage($"VelodyneLidarConnectForm: Error: {e.ToString()}");
      this.message = "An error ocurred, see log for details";
    }

    private void dev_discover_Error(object o, UdpDeviceDetectorEventArgs e)
    {
      this.DeviceDetectorError(e.exception);
    }

    /// <summary>
    /// False when no form exists; otherwise the AutoForm dialog's own result.
    /// </summary>
    public bool ShowDialog(System.Windows.Forms.Form parent)
    {
      if (this.autoForm == null)
      {
        return false;
      }
      var result = this.autoForm.ShowDialog(parent);
      return result;
    }

    private string device_ip_port_string;
    private string error_detail;
    private string message;
    private bool ip_enabled;

    private readonly ENMSelectable result_root;
    private AutoForm autoForm;
  }
}
