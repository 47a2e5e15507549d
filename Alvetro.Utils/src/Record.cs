/*
 * Immutable pair of a timestamp and a value of any type; the debugger shows it as
 * minutes:seconds.milliseconds, the value and its type.
 */
using System;

namespace Alvetro.Utils{
 
    [System.Diagnostics.DebuggerDisplay("{TimeStamp.ToString(\"mm:ss.fff\")}: {Data}  Type: {typeof(T)} ")]
    public class Record<T>                          
    {
        public DateTime TimeStamp { get; private set; } 
        public T Data { get; private set; }     

        public Record(DateTime timeStamp, T data)
        {
            this.TimeStamp = timeStamp;
            this.Data = data;
        }
    }
}
