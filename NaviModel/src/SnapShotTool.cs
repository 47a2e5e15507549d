/*
 * Takes a snapshot of the model into the data model's export folder at a fixed period while
 * enabled. The constructor records the newest tool as the shared instance, and the static HasTime
 * reads that instance's Running flag and Period. OnTimer checks HasTime, then the time since the
 * last snapshot. Running and Period are edited through the dynamic grid and saved by Serialize
 * under the same names.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.ESerializer;
using CaltaTec;
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using System.IO;
using Alvetro.Utils;

namespace NaviModel
{
    class SnapShotTool : ENMSelectable
    {
        private int _period = 0;
        private bool _running = false;
        /// <summary>
        /// Time of the last snapshot. It starts at construction, so the first snapshot comes only
        /// after a full period.
        /// </summary>
        private DateTime _dt = DateTime.Now;

        private static SnapShotTool _instance = null;
        
        public SnapShotTool Instance
        {
            get { return _instance; }
        }

        static public bool HasTime
        {
            get 
            {
                // False when Period is 0 or Running is off, so a zero period turns snapshots off
                // rather than firing on every tick.
                return !(_instance._period == 0 || _instance._running == false);
            }
        }

        public SnapShotTool()
        {
            _instance = this;
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addBool("Running", "_running", "");
            dgc.addInt("Period", "_period", "s", 1, "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeBool(ref _running, "Running");
            ser.SerializeInt(ref _period, "Period");
        }

        public override bool OnTimer(int ticks)
        {
            bool r = base.OnTimer(ticks);
            if (!HasTime) return r;
            // Strictly greater. With Period 10, a snapshot is taken once more than 10 seconds have
            // passed, and resetting _dt restarts the count.
            if ((DateTime.Now - _dt).TotalSeconds > _period)
            {
                String filename = GlobalSingleton.DataModel.ExportPath;
                // The export folder is created if it is absent, before TakeSnapShot is given its
                // path.
                if (!Directory.Exists(filename))
                {
                    Directory.CreateDirectory(filename);
                }
                GlobalSingleton.DataModel.TakeSnapShot(filename);
                _dt = DateTime.Now;
            }
            return r;
        }
    }
}
