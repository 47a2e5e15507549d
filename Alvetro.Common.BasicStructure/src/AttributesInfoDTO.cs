/*
 * Plain data holder pairing a version number with attribute descriptions.
 */
using System.Collections.Generic;

namespace Alvetro.Common.BasicStructure
{
    public class AttributesInfoDTO
    {
        public int Version { get; set; }
        public List<EAttributeDTO> Attributes { get; set; }
    }
}
