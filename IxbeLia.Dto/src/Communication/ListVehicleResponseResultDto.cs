/*
 * Adds a list of vehicles to the success flag and message.
 */
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class ListVehicleResponseResultDto : BaseResponseResultDto
    {
        public List<VehicleDto> Vehicles { get; set; }
    }
}
