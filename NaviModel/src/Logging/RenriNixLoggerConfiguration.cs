/*
 * Filter settings shared by loggers; EventId 0 means every event passes.
 */
using Microsoft.Extensions.Logging;

namespace NaviModel.Logging
{
    public class RenriNixLoggerConfiguration
    {
        public int EventId { get; set; }

        public LogLevel LogLevel { get; set; } = LogLevel.Information;
    }
}
