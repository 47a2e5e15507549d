using System;

namespace IxbeLia.Dto
{
    /// <summary>
    /// Deployment details for one laid node, identified by its id and serial number.
    /// </summary>
    public class DeploymentParametersDto
    {
        public Guid OceanBottomNodeId { get; set; }
        public double ActualX { get; set; }
        public double ActualY { get; set; }
        public double ActualZ { get; set; }
        public string ImagePath { get; set; }
        public string SerialNumber { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
