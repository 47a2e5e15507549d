/*
 * Holds one decoded AIS message: the header values passed to the constructor, plus a dictionary of
 * further decoded fields keyed by AISParameter, which Has and ToString read.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils.AIS {
    public class AISReport {
        public Dictionary<AISParameter, object> Parameters { get; }
        public DateTime TimeOfReportReceived { get; set; }

        public uint RepeatIndicator { get; }
        public uint MessageID { get; }
        public int MMSI { get; }

        public AISReport(uint messageID, uint repeatIndicator, int mmsi, Dictionary<AISParameter, object> parameters) {
            this.MessageID = messageID;
            this.MMSI = mmsi;
            this.RepeatIndicator = repeatIndicator;
            // Stores the caller's dictionary itself, so later changes to it show through
            // Parameters.
            this.Parameters = parameters;
        }

        public bool Has(AISParameter parameter) {
            return this.Parameters.ContainsKey(parameter);
        }

        public override string ToString() {
            // Builds one "Name: value" line per header field and then one per parameter, each
            // ending in \n.
            string str = "" +
                string.Format("Message ID: {0}\n", MessageID) +
                string.Format("Repeat indicator: {0}\n", RepeatIndicator) +
                string.Format("MMSI: {0}\n", MMSI);

            foreach(KeyValuePair<AISParameter, object> pair in Parameters) {
                AISParameter parameter = pair.Key;
                // A null value in the dictionary makes this throw NullReferenceException.
                string value = pair.Value.ToString();
                str += string.Format("{0}: {1}\n", parameter, value);
            }

            return str;
        }
    }
}
