namespace NaviModel.Live_Data.Live_Data_Logger
{
    using Alvetro.Utils.AlvetroIO;

    internal class NullLogger : Logger
    {
        /// <summary>
        /// Clean up resources to prevent leaks.
        /// </summary>
        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Does not set log location, as no logger is associated with this.
        /// </summary>
        /// <param name="uri">EUri object to set location from.</param>
        public override void SetLogLocation(EUri uri)
        {
        }

        /// <summary>
        /// Does not log, as no logger is associated. Informs about the issue
        /// and stops further logging.
        /// </summary>
        /// <param name="text">Logging text, described for how without use.</param>
        protected override void Log(string text)
        {
            // Reaching this means the location could not be resolved. Logging pauses so that the
            // error is not repeated on every interval.
            GlobalSingleton.LogError("No logger found. This could be an indication that no logging path has been chosen, or the chosen logging path is faulty. Pausing logging.");
            this.PauseLogging();
        }
    }
}
