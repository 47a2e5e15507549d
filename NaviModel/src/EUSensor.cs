/*
 * Listens on a UDP port given by a URI, splits each received ASCII datagram into
 * delimiter-separated fields and sends every non-empty field to the live-data handler. A field
 * that parses is sent as a number; any other field is sent as text. The constructor only creates
 * the port and hooks its data event. The port is opened in OnUriChanged, which is reached from
 * SetUri, from the grid's URI editor, or from OnTimer when the URI dirty check fires. Removal
 * closes the port and unhooks the handler.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Alvetro.Utils.LiveData;

namespace NaviModel
{
    public class EUSensor : ENMSelectable 
    {
        #region Static

        public static string s_GetTypeName()
        {
            return typeof(EUSensor).Name;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }


        #endregion

        /// <summary>
        /// This port is replaced whenever the URI changes, and the data handler is moved from the
        /// old port to the new one so that only one port feeds this object.
        /// </summary>
        private EUDPPort _sensor;
        private EUri _uri = new EUri("udp://0.0.0.0:8554");
        private string _delimiter = ",";

        public EUSensor()
        {
            _sensor = new EUDPPort(_uri.Host,_uri.Port);
            _sensor.PortDataReceived += SensorPortDataReceived;
        }

        private void SensorPortDataReceived(long timestamp, byte[] data)
        {
            // An empty delimiter set from the grid falls back to a comma, because the split below
            // needs at least one character.
            if (string.IsNullOrEmpty(_delimiter))
            {
                _delimiter = ",";
            }

            // Only the first character of the delimiter is used, so a delimiter of ";|" splits the
            // data on ';'.
            var items = Encoding.ASCII.GetString(data).Split(_delimiter.ToCharArray().First());

            // The index also counts empty fields, so labels follow position: "1.5,,abc" gives
            // Sensor Info0 = 1.5 as a double, nothing for Info1, and Sensor Info2 = "abc" as text.
            for (var i = 0; i < items.Length; i++)
            {
                var sensorInfo = items[i];
                if (string.IsNullOrEmpty(sensorInfo))
                {
                    continue;
                }
           
                // Invariant culture with NumberStyles.Number accepts a sign, a decimal point and
                // thousands separators, so with a ';' delimiter the field "1,234.5" becomes
                // 1234.5.
                if (double.TryParse(sensorInfo , NumberStyles.Number, CultureInfo.InvariantCulture, out var valueD))
                {
                    GlobalSingleton.LiveDataHandler.AddData(this, valueD, $"Sensor Info{i}", "Sensor");
                }
                else
                {
                    GlobalSingleton.LiveDataHandler.AddData(this, sensorInfo, $"Sensor Info{i}", "Sensor");
                }
                    
                
            }
  
        }

        public void SendString(string s)
        {
            _sensor.Write(Encoding.ASCII.GetBytes(s));
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            if (_sensor != null)
            {
                _sensor?.Close();
                _sensor.PortDataReceived -= SensorPortDataReceived;
            }

            base.OnRemoved(mode);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {

            dgc.addCategory("Sensor");

            base.GetDynamicGrid(dgc);

            dgc.addString("Name", "m_sName", "Name of this object").setReadOnly(true).onChanged += OnNameChangedFromGUI;
            dgc.addIOPort("Sensor Uri", ref _uri, "", SelroNor.IOselector.EIOPortSelect.Schemes.UDP).onChanged =
                OnUriChanged;

            dgc.addString("Delimiter","_delimiter" , "Delimiter used to split the incoming string");
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasName = false;
            pf.hasVisible = true;
            pf.saveChildren = true;
        }

        /// <summary>
        /// The old port is closed and unhooked before a new one is built from the current URI and
        /// opened; this is the only place in the class that opens a port.
        /// </summary>
        private void OnUriChanged()
        {
            _sensor.Close();
            _sensor.PortDataReceived -= SensorPortDataReceived;
            _sensor = new EUDPPort(_uri.Host, _uri.Port);
            _sensor.PortDataReceived += SensorPortDataReceived;
            _sensor.Open();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            string ips = "";
            if (ser.IsSaving())
            {
                ips = _uri.ToString();
            }
            // One "uri" string field serves both saving and loading. A load only replaces _uri;
            // the port is rebuilt later, when OnTimer's dirty check reports the new value.
            ser.SerializeString(ref ips, "uri");
            if (ser.IsLoading())
            {
                _uri = new EUri(ips);
            }
        }

        private bool UriChanged()
        {
            return DirtyCheck.begin(this, "uri").add(_uri.ToString()).isDirty();
        }

        public override bool OnTimer(int ticks)
        {
            if (UriChanged())
            {
                OnUriChanged();
            }

            return base.OnTimer(ticks);
        }

        public void SetUri(EUri uri)
        {
            _uri = uri;
            OnUriChanged();
        }
    }
}
