/*
 * Creates loggers on demand, keeping one per category name and giving all of them the provider's
 * single configuration object, so later changes to that object reach every logger.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace NaviModel.Logging
{
    public class RenriNixLoggerProvider : ILoggerProvider
    {
        private readonly RenriNixLoggerConfiguration _config;

        private readonly ConcurrentDictionary<string, RenriNixLogger> _loggers = new ConcurrentDictionary<string, RenriNixLogger>();

        public RenriNixLoggerProvider(RenriNixLoggerConfiguration config) => _config = config;

        /// <summary>
        /// GetOrAdd returns the cached logger when a name repeats, so the same category always
        /// yields the same instance.
        /// </summary>
        public ILogger CreateLogger(string categoryName) =>
            _loggers.GetOrAdd(categoryName, name => new RenriNixLogger(name, _config));

        public void Dispose()
        {
            _loggers.Clear();
        }
    }
}
