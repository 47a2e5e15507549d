using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information
{
    /// <summary>
    /// Ordered list of a payload's instruments, with lookups by exact runtime type and id.
    /// </summary>
    class InstrumentPayload : ESerializable
    {
        private List<BaseInstrument> instruments;
        public List<BaseInstrument> Instruments
        {
            get { return instruments; }
        }

        public InstrumentPayload()
        {
            instruments = new List<BaseInstrument>();
        }

        /// <summary>
        /// Adds an instrument to the instrument list of this payload
        /// </summary>
        /// <param name="instrument"></param>
        public void Add(BaseInstrument instrument)
        {
            // Duplicates are accepted; nothing checks type or id.
            this.Instruments.Add(instrument);
        }

        /// <summary>
        /// Returns the instrument of type T of this instrument payload or null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetInstrumentOfType<T>() where T : BaseInstrument
        {
            // Matches the exact runtime type only, so subclasses of T are not returned. Null when
            // nothing matches.
            return Instruments.FirstOrDefault(instrument => instrument.GetType() == typeof(T)) as T;
        }

        /// <summary>
        /// Returns all the instruments of type T of this instrument payload
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetInstrumentsOfType<T>() where T : BaseInstrument
        {
            var list = new List<T>();

            foreach(var instrument in Instruments)
            {
                // The exact-type comparison excludes derived classes, and the result keeps
                // insertion order.
                if(instrument.GetType() == typeof(T))
                {
                    list.Add(instrument as T);
                }
            }

            return list;
        }

        /// <summary>
        /// Retruns specific type with an specific Id
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public T GetInstrumentOfTypeWithId<T>(int id) where T : BaseInstrument
        {
            // Returns the first instrument with both the exact type and the id, or null. If ids
            // repeat, the earlier entry wins.
            return Instruments.FirstOrDefault(instrument => instrument.GetType() == typeof(T) && instrument.Id == (int) id) as T;
        }


        
        /// <summary>
        /// Returns the type as a string value
        /// </summary>
        /// <returns></returns>
        public string GetTypeName()
        {
            return "InstrumentPayload";
        }



        /// <summary>
        /// Serializator method for the class
        /// </summary>
        /// <param name="ser"></param>
        public void Serialize(ESerializer ser)
        {
            // The whole list is written or read under "instruments"; on load the reference may be
            // replaced.
            ser.SerializeList(ref instruments, "instruments");
        }

        /// <summary>
        /// Serializator method for the class
        /// </summary>
        /// <param name="sListName"></param>
        /// <param name="v"></param>
        /// <param name="bSaving"></param>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {

        }
    }
}
