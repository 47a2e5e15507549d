using System;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    /// <summary>
    /// Simple logging utils 
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Log entries are sent to this
        /// </summary>
        private static MessageEater _logger;

        /// <summary>
        /// Gets or sets singleton message logger.
        /// If not set to either ConsoleLogger or Log4Net thinggy initializes with a ConsoleLogger
        /// </summary>
        public static MessageEater logger
        {
            get
            {
                // Without a lock, the first concurrent reads can each create a ConsoleLogger.
                // Setting null brings back the default on the next read.
                if (_logger != null) return _logger;

                _logger = new ConsoleLogger();

                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        /// <summary>
        /// Write an error to log
        /// Relays input to this.logger.logError
        /// </summary>
        /// <param name="s">error to log</param>
        public static void error(string s)
        {
            // Every call goes through the property, so a logger swapped at runtime applies to the
            // next message.
            logger.logError(s);
        }

        /// <summary>
        /// Write a message to log
        /// Relays input to this.looger.logMessage
        /// </summary>
        /// <param name="s">message to log</param>
        public static void message(string s)
        {
            logger.logMessage(s);
        }

        /// <summary>
        /// Writes a list of messages
        /// </summary>
        /// <param name="a">those messages</param>
        public static void message(IEnumerable<string> a)
        {
            // The whole sequence goes to the logger, which enumerates it. ConsoleLogger trims
            // trailing whitespace from each line.
            logger.logMessage(a);
        }

        /// <summary>
        /// Object that actually writes a message into somewhere.
        /// Could be stdout (Console), log4j, or couchdb, for example
        /// </summary>
        public interface MessageEater
        {
            /// <summary>
            /// Are logging an error
            /// </summary>
            /// <param name="s">error to log</param>
            void logError(string s);

            /// <summary>
            /// Are logging a message
            /// </summary>
            /// <param name="s">message to log</param>
            void logMessage(string s);

            /// <summary>
            /// Are logging a list of messages
            /// </summary>
            /// <param name="s">the message</param>
            void logMessage(IEnumerable<string> s);
        }
    }

    /// <summary>
    /// Simple Console Logger
    /// </summary>
    public class ConsoleLogger : Log.MessageEater
    {
        /// <summary>
        /// Writes error to stderr
        /// </summary>
        /// <param name="s">error to write</param>
        public void logError(string s)
        {
            Console.Error.WriteLine(s);
        }

        /// <summary>
        /// Writes a message to stdout
        /// </summary>
        /// <param name="s">message to write</param>
        public void logMessage(string s)
        {
            Console.WriteLine(s);
        }

        /// <summary>
        /// Writes messages to stdout
        /// </summary>
        /// <param name="a">messages to write</param>
        public void logMessage(IEnumerable<string> a)
        {
            // A null entry would throw on TrimEnd, so callers must not pass null elements.
            foreach (var s in a)
            {
                Console.WriteLine(s.TrimEnd());
            }
        }
    }
}
