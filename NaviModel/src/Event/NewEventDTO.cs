/*
 * One row of the dashboard "rows" array, holding an item's identity, its grandparent, parent and
 * level names, and optional position values. The dashboard importer reads it, and
 * ExportEventsToElementzJson writes it. Absent numbers stay null rather than 0.
 */
namespace NaviModel.Event
{
    public class NewEventDTO
    {
        public string ItemName { get; set; }
        public string? ItemTag { get; set; }
        public int ItemId { get; set; }
        public string? ItemDesc { get; set; }
        public string? LevelName { get; set; }
        public string? ParentName { get; set; }
        public string? GParentName { get; set; }
        public string? ComponentType { get; set; }
        public double? CXyzEasting { get; set; }
        public double? CXyzNorthing { get; set; }
        public double? CXyzDepth { get; set; }
        public double? CXyzAltitude { get; set; }
        public double? CXyzHeading { get; set; }
        public double? CXyzKp { get; set; }
        public string? CXyzSource { get; set; }
        public string? CXyzCorrection { get; set; }
    }
}
