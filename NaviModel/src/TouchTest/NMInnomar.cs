/*
 * Exposes seventeen sonar settings and status values as project properties, all kept in one list
 * that every interface method walks. The constructor builds each property with a display name, the
 * category "Innomar" and a string id, then adds them to props. That order sets the order in which
 * they appear in property indexes, grids and info windows. s_onInnomar creates an instance and
 * adds it to the project.
 */
using System.Collections.Generic;
using SelroNor;
using static SelroNor.InfoWindow;

namespace NaviModel.TouchTest
{
    class NMInnomar : ENMSelectable, IProjectPropertyOwner {

        private someState revisionNumber;
        private someEnum LF_Frequency;
        private someNumeric LF_NumPulses;
        private someNumeric LF_Gain;
        private someNumeric HF_Gain;
        private someNumeric RangeStart;
        private someNumeric RangeLength;
        private someEnum TransmitPower;
        private someNumeric PingRate;
        private someEnum TriggerMode;
        private someNumeric ExternalTrigger;
        private someEnum SystemMode;
        private someState ProfileNumber;
        private someString AreaLineName;
        private someBool Transmit;
        private someBool Record;
        private someState Temperature;

        /// <summary>
        /// The single list behind getProjectProperties, getProperty, GetDynamicGrid and getInfo. A
        /// property missing from it is invisible to all four.
        /// </summary>
        private List<someprop> props = new List<someprop>();
        public NMInnomar() {
            revisionNumber = new someState("Revision number", "Innomar", "1");
            // The last argument is the index of the starting choice, so 0 selects "4 kHz".
            LF_Frequency = new someEnum("LF Frequency", "Innomar", "2", new string[] { "4 kHz", "5 kHz", "6 kHz", "8 kHz", "10 kHz", "12 kHz", "15 kHz" }, 0);
            // Arguments after the id are the start value, the unit, the minimum and the maximum.
            // The start value 1 lies inside [1, 8].
            LF_NumPulses = new someNumeric("LF number of pulses", "Innomar", "3", 1, "", 1, 8);
            // Gain starts at its minimum of -9 dB. Any later value is clamped into [-9, 80].
            LF_Gain = new someNumeric("LF Gain", "Innomar", "4", -9, "dB", -9, 80);
            HF_Gain = new someNumeric("HF Gain", "Innomar", "5", -9, "dB", -9, 80);
            RangeStart = new someNumeric("Range start", "Innomar", "6", 0, "m", 0, 1000);
            // Range length starts at 4 m, which is also its lower limit. Values below 4 are raised
            // to 4.
            RangeLength = new someNumeric("Range length", "Innomar", "7",4, "m", 4, 200);
            TransmitPower = new someEnum("Transmit power", "Innomar", "8", new string[] { "Full power", "90% (-1dB)", "70% (-3dB)", "50% (-6dB)", "Soft start"}, 0);
            PingRate = new someNumeric("Ping rate", "Innomar", "9", 0, "pps", 0, 30);
            TriggerMode = new someEnum("Trigger mode", "Innomar", "10", new string[] { "Internal", "External" }, 0);
            ExternalTrigger = new someNumeric("External trigger", "Innomar", "11", 0, "us", 0, 100000);
            SystemMode = new someEnum("System mode", "Innomar", "12", new string[] { "SBP single frequency", "SBP multi frequency", "SBP beam steering", "SBP multi ping mode" }, 0);
            ProfileNumber = new someState("Profile number", "Innomar", "13");
            AreaLineName = new someString("Area/Line name", "Innomar", "14", "Area 1");
            Transmit = new someBool("Transmit", "Innomar", "15");
            Record = new someBool("Record", "Innomar", "16");
            Temperature = new someState("Temperature", "Innomar", "17");

            // Ids run from "1" to "17" in this order. getProperty matches on them, so each must
            // stay unique within this object.
            props.Add(revisionNumber);
            props.Add(LF_Frequency);
            props.Add(LF_NumPulses);
            props.Add(LF_Gain);
            props.Add(HF_Gain);
            props.Add(RangeStart);
            props.Add(RangeLength);
            props.Add(TransmitPower);
            props.Add(PingRate);
            props.Add(TriggerMode);
            props.Add(ExternalTrigger);
            props.Add(SystemMode);
            props.Add(ProfileNumber);
            props.Add(AreaLineName);
            props.Add(Transmit);
            props.Add(Record);
            props.Add(Temperature);
        }

        public static void s_onInnomar() {
            new NMInnomar().addToProject();
        }


        public void getProjectProperties(ProjectPropertyIndex v) {
            foreach (var p in props) {
                p.addPropertyIndex(this, v);
            }
        }

        /// <summary>
        /// Linear search by id that returns the first match, or null when no property has that id.
        /// </summary>
        public IProjectProperty getProperty(string id) {
            foreach (var p in props) {
                if (p.id == id) return p;
            }
            return null;
        }

        /// <summary>
        /// The base content is written first, then each property appends its own row under its
        /// category.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            foreach (var p in props) {
                p.GetDynamicGrid(dgc);
            }
        }

        public override void getInfo(InfoWindowItems iw) {
            base.getInfo(iw);
            foreach (var p in props) {
                p.getInfo(iw);
            }
        }

        /// <summary>
        /// Returns false and does no periodic work. The property flags here are never changed by a
        /// timer.
        /// </summary>
        public override bool OnTimer(int ticks) {
            return false;
        }
    }

}
