/*
 * Selectable tree entity that carries a Name string and writes it to the serializer under the key
 * "Name", next to the base fields.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.DDS
{
    public class DDSEntity : ENMSelectable
    {
        public string Name;

        public DDSEntity()
        {
        }

        /// <summary>
        /// The name goes both to the base constructor and to the serialized Name field.
        /// </summary>
        public DDSEntity(string name) : base(name)
        {
            Name = name;
        }

        /// <summary>
        /// The base fields are serialized first and Name after them. On load, Name defaults to an
        /// empty string when the key is missing.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref Name, "Name", "");
        }
    }
}
