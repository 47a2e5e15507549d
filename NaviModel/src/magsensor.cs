/*
 * Listens for UDP datagrams from one sensor and republishes them as live data. The address comes
 * from the constructor or the grid's "ipport" string. OnTimer reopens the port whenever that
 * string changes and refreshes the displayed rate and online state, which the tree node shows as a
 * coloured bulb and message. Each datagram is read as comma-separated ASCII numbers, one signal
 * per column.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.LiveData;

using System;
using System.Windows.Forms;
using System.Text;
using Alvetro.Common.Utils;

namespace NaviModel
{
    class MagSensor : ENMSelectable
    {
        private EUDPPort _sensor = null;
        string ipport=null;

        public MagSensor()
        {
        }
        public MagSensor(string ipport)
        {
            this.ipport = ipport.Trim();
        }

        public static void s_onUdpEater()
        {
            MagSensor sp = new MagSensor();
            sp.addToProject();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addString("IP", "ipport", "IP:PORT eg 127.0.0.1:6000");
        }

        DateTime lastpackagetime = DateTime.MinValue;

        string frequency = "";
        FrequencyCalculator fc = new FrequencyCalculator();
        string lastPackage = null;
       


        public override bool OnTimer(int ticks)
        {

            // The check is fed only ipport, so a changed address is what triggers updateUdpPort to
            // close and reopen the port.
            if(DirtyCheck.begin(this,"frrg").add(ipport).isDirty())
            {
                updateUdpPort();
            }


            // The rate text is rebuilt every tenth tick, and the node is refreshed only when the
            // formatted text differs, which avoids a redraw on every tick.
            if (ticks % 10 == 0)
            {
                var _ff = Geometry.formatSignificantDigits(fc.compute(), 2) + " Hz";
                if (_ff != frequency)
                {
                    frequency = _ff;
                    Refresh();
                }
            }

            // lastpackagetime starts at DateTime.MinValue and killudp resets it to that value, so
            // the sensor reads offline until a datagram arrives.
            bool _online = (DateTime.UtcNow - lastpackagetime).TotalSeconds <= 3; // offline if no package received for the last 3 seconds
            if (online != _online)
            {
                online = _online;
                Refresh();
            }





            return base.OnTimer(ticks);
        }
        bool online = false;
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            var col = StatusBulbs.Type.Green;
            string text = "Connected";
            if (!online)
            {
                col = StatusBulbs.Type.Red;
                text = "Offline";
            }
            tni.status_bulps.Add(col, text);
            tni.sequenceMessage = frequency;
        }

        public override void getInfo(InfoWindow.InfoWindowItems iw)
        {
            base.getInfo(iw);
            iw.addDouble("Frequency", fc.compute(), 1.0, "Hz");
            iw.addString("Package", lastPackage);
        }


        private void updateUdpPort()
        {
            try
            {
                // Closing first releases the old port and handler before a new one is opened.
                killudp();
                // Exactly one colon is required, so a missing port, or an address with extra
                // colons such as IPv6, leaves no port open.
                var split = ipport.Split(':');
                if(split.Length==2)
                {
                    int port;
                    if(int.TryParse(split[1].Trim(), out port))
                    {
                        _sensor = new EUDPPort(split[0].Trim(), port);
                        _sensor.PortDataReceived += new PortDataEventHandler(SensorPortDataReceived);
                        _sensor.Open();
                    }
                }
            }
            catch (System.Exception)
            {
                killudp();
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            killudp();
        }

        public void killudp()
        {
            if (_sensor != null)
            {
                _sensor.Close();
                // Removing a newly built delegate works because delegates compare equal by target
                // and method.
                _sensor.PortDataReceived -= new PortDataEventHandler(SensorPortDataReceived);
                _sensor = null;
            }
            online = false;
            lastpackagetime = DateTime.MinValue;
            lastPackage = null;
            fc = new FrequencyCalculator(); // Reset data counter
        }

        void SensorPortDataReceived(long timestamp, byte[] data)
        {
            lastpackagetime = DateTime.UtcNow;
            var msg = Encoding.ASCII.GetString(data).Trim();
            lastPackage = msg;
            fc.RegisterPackageArrived();

            var columns = msg.Split(',');
            for (int i = 0; i < columns.Length; i++)
            {
                var value = 0.0;
                // Non-numeric columns are skipped but still consume an index, so names follow
                // position: "1.5,abc,2" gives COL01=1.5 and COL03=2. Invariant culture keeps the
                // dot as the decimal separator on any locale.
                if (!double.TryParse(columns[i], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    continue;
                }
                string signal_name = "COL" + (i + 1).ToString("00");
                GlobalSingleton.LiveDataHandler.AddData(this, value, signal_name, "Column", null);
            }
        }
    }
}
