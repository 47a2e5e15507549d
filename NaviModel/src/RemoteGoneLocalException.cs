/*
 * Declares a parameterless exception type that carries no extra data.
 */
using System;

namespace NaviModel
{
    public class RemoteGoneLocalException : Exception
    {
        public RemoteGoneLocalException()
        {
        }
    }
}
