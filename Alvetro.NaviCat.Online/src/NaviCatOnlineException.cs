/*
 * Declares an Exception subclass whose three constructors forward to the matching base
 * constructors.
 */
using System;

namespace Alvetro.NaviCat.Online
{
    public class NaviCatOnlineException : Exception
    {
        public NaviCatOnlineException()
        {
        }

        public NaviCatOnlineException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passes e to the base as InnerException, keeping the underlying cause.
        /// </summary>
        public NaviCatOnlineException(string message, Exception e) : base(message, e)
        {
        }
    }
}
