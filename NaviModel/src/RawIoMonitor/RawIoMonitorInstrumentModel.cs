/*
 * Defines two plain property bags with no logic. One holds an instrument's monitoring summary:
 * name, type, status, rate, waiting, latency and time since last. The other holds its raw-data
 * view: throughput in bytes per second, the raw data and the expected format.
 */
using System;

namespace NaviModel.RawIoMonitor
{
    public class RawIoMonitorInstrumentModel
    {
        public int Id { get; set; }
        public string TimeSinceLast { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Option { get; set; }
        public double Rate { get; set; }
        public double Waiting { get; set; }
        public double Latency { get; set; }
        public string More { get; set; }
    }

    public class RawIoMonitorInstrumentRawDataModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double BytesPerSecond { get; set; }
        public string RawData { get; set; }
        public string ExpectedFormat { get; set; }
    }

}
