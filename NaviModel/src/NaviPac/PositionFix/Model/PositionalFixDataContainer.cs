/*
 * Collects the samples of one recording run together with its vessel identity, requested sample
 * count, start time and completion flag. Samples are appended through AddFixSample, which raises
 * FixSampleAdded after each append so listeners can follow a live recording. The copy constructor
 * deep-copies every sample. Counts are given both for all samples and for those flagged IsUsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviPac.PositionFix.Model
{
    public class PositionalFixDataContainer : ESerializable
    {
        /// <summary>
        /// A public field, so Serialize can pass it by ref to SerializeList.
        /// </summary>
        public List<PositionalFixData> positionalFixData = new List<PositionalFixData>();

        public int PositionalFixSamplesRequested
        {
            get;
            set;
        }
        
        public Guid VesselId
        {
            get;
            set;
        }

        public short ObjectNo
        {
            get;
            set;
        }

        public string VesselName { get; set; }
        
        /// <summary>
        /// A field rather than a property, so it can be serialized by ref; MinValue means no start
        /// time has been set.
        /// </summary>
        public DateTime RecordingStart_UTC = DateTime.MinValue;

        public event EventHandler<PositionalFixData> FixSampleAdded;

        public bool SamplingIsComplete { get; set; }
               
        public PositionalFixDataContainer(){}

        /// <summary>
        /// Each sample is deep-copied, and event subscribers are not carried over to the copy.
        /// </summary>
        public PositionalFixDataContainer(PositionalFixDataContainer data)
        {
            foreach(var d in data.positionalFixData)
            {
                positionalFixData.Add(new PositionalFixData(d));
            }
            PositionalFixSamplesRequested = data.PositionalFixSamplesRequested;
            ObjectNo = data.ObjectNo;
            VesselId = data.VesselId;
            VesselName = data.VesselName;
            RecordingStart_UTC = data.RecordingStart_UTC;
        }

        /// <summary>
        /// Counts every sample, used or not; PositionFix reports this count as SamplesTaken.
        /// </summary>
        public int SamplesUsed
        {
            get
            {
                return positionalFixData.Count;
            }
        }

        public int SamplesSelected
        {
            get
            {
                return positionalFixData.Count(o => o.IsUsed);
            }
        }

        #region ESerializable
        public void Serialize(ESerializer ser)
        {
            ser.SerializeList<PositionalFixData>(ref positionalFixData , nameof(positionalFixData));
            ser.SerializeInt(() => PositionalFixSamplesRequested, n => PositionalFixSamplesRequested = n, nameof(PositionalFixSamplesRequested), PositionalFixSamplesRequested);
            ser.SerializeGuid(() => VesselId, n => VesselId = n, nameof(VesselId), VesselId);
            // The short is serialized through the int API and cast back to short on load.
            ser.SerializeInt(() => ObjectNo, n => ObjectNo = (short)n, nameof(ObjectNo), ObjectNo);
            ser.SerializeString(() => VesselName, n => VesselName = n, nameof(VesselName), VesselName);
            ser.SerializeDateTime(ref RecordingStart_UTC, nameof(RecordingStart_UTC), DateTime.MinValue);
            ser.SerializeBool(() => SamplingIsComplete, n => SamplingIsComplete = n, nameof(SamplingIsComplete), SamplingIsComplete);
        }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "PositionalFixDataContainer";
        }
        #endregion

        public void AddFixSample(PositionalFixData positionalFixData1)
        {
            this.positionalFixData.Add(positionalFixData1);
            // Raised after the append, so handlers already see the new sample in the list.
            FixSampleAdded?.Invoke(this, positionalFixData1);
        }        

        public string GetLabel()
        {
            // For example, 10 requested, 8 recorded and 6 flagged used gives "10 8 6" after the
            // vessel name and start time.
            return $"{VesselName} {RecordingStart_UTC.ToString("dd/MM/yyyy hh:mm:ss", CultureInfo.InvariantCulture)} {PositionalFixSamplesRequested} {SamplesUsed} {SamplesSelected}";
        }
    }
}
