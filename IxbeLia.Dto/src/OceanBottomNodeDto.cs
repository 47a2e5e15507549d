using System;

namespace IxbeLia.Dto
{
    /// <summary>
    /// One ocean-bottom node: planned X/Y/Z, where it was actually laid, and its state
    /// ("Reserved", "DeployInProgress", "Laid", "RecoverInProgress", "PickedUp", "Missed", "None").
    /// </summary>
    public class OceanBottomNodeDto
    {
        public Guid Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double ActualX { get; set; }
        public double ActualY { get; set; }
        public double ActualZ { get; set; }
        public string Status { get; set; }
    }
}
