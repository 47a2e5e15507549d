/*
 * Describes one node of the deep learning mapping tree: either an event type or a model class
 * mapped under it. Each node carries the edges that trigger events and the detection tuning
 * values. It is persisted through ESerializer, and ToString renders the class and its edges as
 * text.
 */
using System.Collections.Generic;
using System;
using Alvetro.Common.ESerializer;

namespace NaviModel.DeepLearning
{
    public class DlEventType : ESerializable
    {
        public string DlModel
        {
            get { return this._dlModel; }
            set { this._dlModel = value; }
        }

        public string DlClassName
        {
            get { return _dlClassName; }
            set { _dlClassName = value; }
        }

        public string DlClassId
        {
            get { return _dlClassId; }
            set { _dlClassId = value; }
        }

        public HashSet<DlTrigger> Triggers
        {
            get { return this._triggers; }
            set { this._triggers = value; }
        }

        public DlTreeType TreeType { get; set; }
        public Guid EventTypeGuid { get; set; }
        public Guid MaterialGuid { get; set; }
        public bool IsUsedInSetup { get; set; }
        /// <summary>
        /// The defaults 0.2, 7 and 0.5 match the constructor defaults and the values the Add dialog
        /// starts with.
        /// </summary>
        public double SpatialFrameInterval { get; set; } = 0.2;
        public int SmoothingWindowSize { get; set; } = 7;
        public double ConfidenceThreshold { get; set; } = 0.5;

        private string _dlModel;
        private string _dlClassName;
        private string _dlClassId;
        private HashSet<DlTrigger> _triggers;
        /// <summary>
        /// A parameterless instance is a class node with the property defaults and a null trigger
        /// set.
        /// </summary>
        public DlEventType()
        {
            TreeType = DlTreeType.dlClassType;
        }

        /// <summary>
        /// The optional arguments default to the property initialisers' values, and etGuid defaults
        /// to an empty Guid. The trigger set is stored as given.
        /// </summary>
        public DlEventType(DlTreeType tt, string dlClassName = null, double confidenceThreshold = 0.5,
            double spatialFrameInterval = 0.2, int smoothingWindowSize = 7, string dlClassId = null, HashSet<DlTrigger>
            triggers = null,
            Guid etGuid = default)
        {
            TreeType = tt;
            _dlClassName = dlClassName;
            _dlClassId = dlClassId;
            EventTypeGuid = etGuid;
            _triggers = triggers;
            ConfidenceThreshold = confidenceThreshold;
            SpatialFrameInterval = spatialFrameInterval;
            SmoothingWindowSize = smoothingWindowSize;
        }

        public override string ToString()
        {
            // Builds "class:" plus each edge name followed by "-", then drops the last character.
            // Example: class "car" with PosMid and Stop gives "car:posmid-stop"; with no triggers,
            // "car:" becomes "car". Any edge other than Start, PosMid or NegMid prints as "stop".
            string result = this.DlClassName + ":";

            foreach (DlTrigger t in this.Triggers)
            {
                DlEdge bit = t.Edge;
                string edge = (bit == DlEdge.Start)
                    ? "start"
                    : bit == DlEdge.PosMid
                        ? "posmid"
                        : bit == DlEdge.NegMid
                            ? "negmid"
                            : "stop";
                edge += "-";
                result += edge;
            }

            return result.Remove(result.Length - 1);
        }

        /// <summary>
        /// Covers only the model name, class name, class id and triggers, with "NONE" as the
        /// default for each string. TreeType, the Guids, IsUsedInSetup and the tuning values are
        /// not included.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref this._dlModel, "DLModel", "NONE");
            ser.SerializeString(ref this._dlClassName, "DlClass", "NONE");
            ser.SerializeString(ref this._dlClassId, "DlId", "NONE");
            ser.SerializeHashSet(ref this._triggers, "DlTriggers");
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
            return "DeeplearningEventType";
        }
    }
}
