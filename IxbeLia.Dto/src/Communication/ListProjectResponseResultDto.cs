/*
 * Adds a list of projects to the success flag and message.
 */
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class ListProjectResponseResultDto : BaseResponseResultDto
    {
        public List<ProjectDto> Projects { get; set; }
    }
}
