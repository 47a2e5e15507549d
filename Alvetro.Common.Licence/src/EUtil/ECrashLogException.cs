/*
 * An internal exception type whose three constructors pass their arguments straight to Exception.
 */
using System;

namespace Alvetro.Common.Licence.EUtil
{
    class ECrashLogException : Exception
    {
        public ECrashLogException()
        {
        }

        public ECrashLogException(string message) : base(message)
        {
        }

        /// <summary>
        /// e becomes InnerException, keeping the underlying failure reachable.
        /// </summary>
        public ECrashLogException(string message, Exception e) : base(message, e)
        {
        }
    }
}
