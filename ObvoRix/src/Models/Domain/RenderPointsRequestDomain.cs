namespace ObvoRix.Models.Domain
{
    /// <summary>
    /// Settings for rendering a survey file as points; EPSG codes are given as text.
    /// </summary>
    public class RenderPointsRequestDomain
    {
        public double CustomVerticalOffset { get; set; }
        public string DataProductSubtype { get; set; }
        public string DataProductType { get; set; }
        public string VectorColour { get; set; }
        public string ElevUnits { get; set; }
        public string Epsg { get; set; }
        public string Name { get; set; }
        public string OrgUuid { get; set; }
        public string VerticalEpsg { get; set; }
        public bool ZPositiveDown { get; set; }
    }
}
