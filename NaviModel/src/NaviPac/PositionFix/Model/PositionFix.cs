/*
 * Wraps one sampling run's PositionalFixDataContainer with an identity Guid and a result object,
 * and derives its counts and label from that container. Results are withheld as null until the
 * container reports sampling complete. Serialization writes the container, the result and the id,
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvetro.Common.ESerializer;

namespace NaviModel.NaviPac.PositionFix.Model
{
    public class PositionFix : ESerializable, IPositionFix   // Represent a complete sample run
    {
        public DateTime StartTimestamp => _data.RecordingStart_UTC;

        public bool SamplingIsComplete => _data.SamplingIsComplete;

        /// <summary>
        /// Counts samples whose IsUsed flag is set, and returns 0 if the container or its sample
        /// list is null.
        /// </summary>
        public int SamplesUsed => _data?.positionalFixData?.Count(o => o.IsUsed) ?? 0;

        public int SamplesTaken => _data.SamplesUsed;

        public int SamplesRequested => _data.PositionalFixSamplesRequested;

        public Guid id { get; private set; } = Guid.NewGuid();

        public string VesselName => _data.VesselName;

        protected PositionalFixDataContainer _data = new PositionalFixDataContainer();

        public PositionalFixDataContainer Data => _data;

        protected PositionFixResult _results = new PositionFixResult();
        public PositionFixResult Results
        {
            get
            {
                // Callers get null while sampling is still running, even though a result object
                // already exists.
                return SamplingIsComplete ? _results : null;
            }
            set
            {
                _results = value;
            }
        }

        public string GetLabel => $"{VesselName} {StartTimestamp.ToString("dd/MM/yyyy hh:mm:ss", CultureInfo.InvariantCulture)} {SamplesRequested} {SamplesTaken} {SamplesUsed}";

        public PositionFix() { }

        /// <summary>
        /// Keeps a reference to the given container, so samples added to it later show up here; a
        /// new id is generated.
        /// </summary>
        public PositionFix(PositionalFixDataContainer data)
        {
            _data = data;
            this.id = Guid.NewGuid();
        }
        /// <summary>
        /// Deep-copies the container and keeps the given id, so this fix is detached from any live
        /// recording.
        /// </summary>
        public PositionFix(PositionalFixDataContainer data, Guid id)
        {
            _data = new PositionalFixDataContainer(data);
            this.id = id;
        }

        #region ESerializable
        public void Serialize(ESerializer ser)
        {
            ser.SerializeSerializable(_data, "Data");
            ser.SerializeSerializable(_results, "Results");
            ser.SerializeGuid(() => id, n => id = n, nameof(id), Guid.NewGuid());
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
            return "PositionFix_";
        }
        #endregion
    }
}
