/*
 * Adds a list of Guid identifiers to the success flag and message.
 */
using System;
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class ListGuidResponseResultDto : BaseResponseResultDto
    {
        public List<Guid> Ids { get; set; }
    }
}
