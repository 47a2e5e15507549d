/*
 * Holds a vehicle's Guid identifier and its name, both publicly settable.
 */
using System;

namespace IxbeLia.Dto
{
    public class VehicleDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
