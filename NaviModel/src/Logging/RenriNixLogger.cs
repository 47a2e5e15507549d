/*
 * Turns each log entry that passes a level and event-id filter into one padded text line and sends
 * it to GlobalSingleton, Error and Critical through LogError and all other levels through
 * LogMessage.
 */
using Microsoft.Extensions.Logging;
using System;

namespace NaviModel.Logging
{
    public class RenriNixLogger : ILogger
    {
        private readonly string _name;
        private readonly RenriNixLoggerConfiguration _config;

        public RenriNixLogger(string name, RenriNixLoggerConfiguration config) =>
            (_name, _config) = (name, config);

        public IDisposable BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Levels are ordered, so the default Information setting drops Debug and Trace.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel >= _config.LogLevel;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // An EventId of 0 turns the id filter off; any other value admits only that one id.
            if (_config.EventId == 0 || _config.EventId == eventId.Id)
            {
                string message;
                if (formatter == null)
                {
                    message = state.ToString();
                }
                else
                {
                    message = formatter(state, exception);
                }

                // The exception is appended only when the message equals the bare state text, as
                // happens with no formatter.
                if (exception != null && message == state.ToString())
                {
                    message += $" - {exception}";
                }

                // Pads the id to two characters and the level to twelve: id 5 at Warning gives "[
                // 5: Warning     ]".
                string stringBuilder = $"[{eventId.Id,2}: {logLevel,-12}]     {_name} - {message}";
                if (logLevel == LogLevel.Error || logLevel == LogLevel.Critical)
                {
                    GlobalSingleton.LogError(stringBuilder);
                }
                else
                {
                    GlobalSingleton.LogMessage(stringBuilder);
                }
            }
        }
    }
}
