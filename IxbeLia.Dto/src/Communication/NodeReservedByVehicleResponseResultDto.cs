/*
 * Adds a list of Guid identifiers and one further NextId to the success flag and message.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class NodeReservedByVehicleResponseResultDto : BaseResponseResultDto
    {
        public List<Guid> Ids { get; set; }
        public Guid NextId { get; set; }
    }
}
