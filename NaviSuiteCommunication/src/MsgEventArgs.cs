/*
 * Carries a decoded message to event handlers: the base class holds only the header, and the
 * generic subclass adds the typed payload.
 */
using System;

namespace NaviSuiteCommunication
{
    public class AllTypedMessageEventArgs : EventArgs
    {
        public HK2_HEADER header;
        public AllTypedMessageEventArgs(HK2_HEADER h)
        {
            header = h;
        }
    }


    public class TypedMessageEventArgs<T> : AllTypedMessageEventArgs
    {
        public T value;
        public TypedMessageEventArgs(HK2_HEADER h, T t) : base(h)
        { value = t; }
    }

}
