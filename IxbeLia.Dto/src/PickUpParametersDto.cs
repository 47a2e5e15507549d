/*
 * Carries one node id, its recover X, Y and Z coordinates, a serial number and a timestamp;
 * numbers start at zero and SerialNumber at null until set.
 */
using System;

namespace IxbeLia.Dto
{
    public class PickUpParametersDto
    {
        public Guid OceanBottomNodeId { get; set; }
        public double RecoverX { get; set; }
        public double RecoverY { get; set; }
        public double RecoverZ { get; set; }
        public string SerialNumber { get; set; }
        public DateTime TimeStamp { get; set; }
    }

}
