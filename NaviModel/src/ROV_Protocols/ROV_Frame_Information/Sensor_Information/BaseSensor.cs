/*
 * Abstract base for sensors that holds a Guid identity and an optional SensorData reference;
 * subclasses supply the type name and may override serialization and the Guid list.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information {
    internal abstract class BaseSensor : ISensorIdentification, ESerializable {
        private SensorData sensorData;

        public BaseSensor(Guid guid) {
            this.Guid = guid;
        }

        /// <summary>
        /// Assigns a fresh random Guid to each sensor built this way.
        /// </summary>
        public BaseSensor() {
            this.Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Null until SetSensorData is called.
        /// </summary>
        public virtual SensorData SensorData => this.sensorData;

        public abstract string GetTypeName();

        public Guid Guid { get; protected set; }

        /// <summary>
        /// Builds a new one-element list holding this sensor's Guid on each call.
        /// </summary>
        public virtual List<Guid> GetSensorsGUID() {
            return new List<Guid>() {
                this.Guid
            };
        }

        public void SetSensorData(SensorData sensorData) {
            this.sensorData = sensorData;
        }

        public virtual void Serialize(ESerializer ser) { }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }
    }
}
