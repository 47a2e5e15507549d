/*
 * Event arguments carrying one message of any type, which stays settable afterward.
 */
using System;


namespace MessagingPatterns
{
    public class MessageArg<T> : EventArgs
    {
        public T Message { get; set; }  
        public MessageArg(T msg)
        {
            Message = msg;
        }
    }
}
