/*
 * Adds a list of deployment parameters to the success flag and message.
 */
using IxbeLia.Dto;
using System.Collections.Generic;

namespace IxbeLia.Dto.Communication
{
    public class ListDeployParametersResultDto : BaseResponseResultDto
    {
        public List<DeploymentParametersDto> Deployments { get; set; }
    }
}
