/*
 * A tree node for an instrument whose online state comes from package arrival rate.
 * RegisterPackageTick records each arrival, and OnTimer recomputes the frequency and refreshes the
 * node when the online state flips. type_seq packs the sensor type above the low byte and a
 * zero-based sequence in the low byte. It serves as the sort id, is serialized, and is decoded
 * into the display name.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static NaviScanCommunication.NaviScanPackages;
using System.Windows.Forms;

namespace NaviModel.NaviScan.Instruments
{
    public class InstrumentNode : ENMSelectable, NSChild
    {
        /// <summary>
        /// For example, type 3 with sequence 1 is stored as 0x301.
        /// </summary>
        public int type_seq;
        protected string instrumentName = "";

        public int GetSortId ()
        {
            return type_seq;
        }

        FrequencyCalculator fc = new FrequencyCalculator ();
        double frequency_hz;

        public virtual bool IsOnline ()
        {
            // Counts as online whenever the measured package frequency is above zero.
            return frequency_hz > 0;
        }

        public double GetFrequency ()
        {
            return frequency_hz;
        }

        internal void RegisterPackageTick ()
        {
            fc.RegisterPackageArrived ();
        }

        void updateFrequency ()
        {
            frequency_hz = fc.compute ();
        }

        public override bool OnTimer (int ticks)
        {
            base.OnTimer (ticks);
            bool was = IsOnline ();
            updateFrequency ();
            bool a = IsOnline ();
            // Refreshes only on a transition, not on every tick.
            if (was != a) {
                this.Refresh ();
            }
            return false;
        }

        public override void GetTreeNodeInfo (TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo (tni);
            GetBulbs (tni);
            // 0x301 displays sensor type 3 with the number 2. A low byte of 255 wraps to show 0.
            // The result is also cached in instrumentName.
            tni.sequenceMessage = instrumentName = getSensorType (type_seq >> 8) + " " + ((type_seq + 1) & 0xff);
        }

        protected virtual void GetBulbs (TreeNodeInfo tni)
        {
            tni.status_bulps.Add (IsOnline (), "Receiving data", "No data incoming");
        }

        public override void Serialize (ESerializer ser)
        {
            base.Serialize (ser);
            ser.SerializeInt (ref type_seq, "type_seq");
        }
    }
}
