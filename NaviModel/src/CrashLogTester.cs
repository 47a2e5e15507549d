/*
 * Gives a static entry point that always throws a private exception type, so crash logging can be
 * exercised on demand; the parameterless constructor supplies a fixed message.
 */
using System;
using System.Linq;
using static Alvetro.Utils.ECrashLog;

namespace NaviModel
{
    public class CrashLogTester
    {
        public static void s_onGenerateTestCrash()
        {
            throw new CrashLogTestException();
        }

        /// <summary>
        /// Private, so code outside CrashLogTester can only catch it as Exception.
        /// </summary>
        private class CrashLogTestException : Exception
        {
            public CrashLogTestException()
                : this("Test exception generated from RenriNix") { }

            public CrashLogTestException(string message)
                : base(message) { }

            public CrashLogTestException(string message, Exception innerException)
                : base(message, innerException) { }
        }
    }
}
