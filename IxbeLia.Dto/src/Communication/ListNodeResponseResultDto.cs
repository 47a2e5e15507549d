/*
 * Adds a list of ocean bottom nodes to the success flag and message.
 */
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class ListNodeResponseResultDto : BaseResponseResultDto
    {
        public List<OceanBottomNodeDto> Nodes { get; set; }
    }
}
