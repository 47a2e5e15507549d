/*
 * Adds a list of position records to the success flag and message.
 */
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class ListPositionsResponseResultDto : BaseResponseResultDto
    {
        public List<PositionsDto> Positions { get; set; }
    }
}
