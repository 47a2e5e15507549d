namespace NaviModel.MissionPlan.Behaviors
{
    /// <summary>
    /// Exports a line as GeoJSON or GPRTX.
    /// </summary>
    internal interface IGeoJSONBehavior
    {
        /// <summary>
        /// Exports a line as geoJson, triming off the start and ending points
        /// </summary>

        string ExportGeoJson(double minSegmentLength);
        /// <summary>
        /// minSegmentLength sets the shortest segment kept in the export.
        /// </summary>
        string ExportGPRTX(double minSegmentLength);
    }
}
