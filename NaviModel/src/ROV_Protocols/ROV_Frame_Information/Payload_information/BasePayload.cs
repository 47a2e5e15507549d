/*
 * Describes an ROV payload as a name plus one instrument collection and one sensor collection,
 * which the get-only properties create once in the default constructor and keep for the object's
 * life. Subclasses fill both through Initialize. Serialize passes the name first and then hands
 * the same serializer to the instrument collection and then the sensor collection, so saving and
 * loading follow the same order.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information
{
    abstract class BasePayload : ESerializable
    {
        public abstract void Initialize();

        private string name = "ROV Payload";

        /// <summary>
        /// Name of the ROV Payload
        /// </summary>
        public string Name { get => name; private set => name = value; }
        public InstrumentPayload InstrumentPayload { get; }
        public SensorPayload SensorPayload { get;}


        /// <summary>
        /// Custom constructor with name
        /// </summary>
        /// <param name="name"></param>
        public BasePayload(string name) : this()
        {
            // Runs after the chained default constructor, so both collections already exist when
            // the name is set.
            Name = name;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public BasePayload()
        {
            InstrumentPayload = new InstrumentPayload();
            SensorPayload = new SensorPayload();
        }


        /// <inheritdoc />
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref name, "name", "ROV Payload");

            InstrumentPayload.Serialize(ser);
            SensorPayload.Serialize(ser);
        }

        /// <inheritdoc />
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        
        /// <inheritdoc />
        public string GetTypeName()
        {
            return "BasePayload";
        }
    }
}
