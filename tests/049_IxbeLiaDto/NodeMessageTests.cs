using System;
using IxbeLia.Dto;
using IxbeLia.Dto.Communication;
using Newtonsoft.Json;
using Xunit;

namespace Tests.IxbeLiaDtoPart
{
    public class NodeMessageTests
    {
        [Fact]
        public void NodeReply_ReadsIntoNodeDtos()
        {
            var id = Guid.NewGuid();
            string reply = "{\"FunctionType\":\"selectAllNodes\",\"Result\":{\"Success\":true,\"Nodes\":[" +
                "{\"Id\":\"" + id + "\",\"X\":1.5,\"Y\":2.5,\"Z\":-30,\"ActualX\":1.6,\"ActualY\":2.4,\"ActualZ\":-30.2,\"Status\":\"Laid\"}]}}";

            var msg = JsonConvert.DeserializeObject<ResponseMessageDto<ListNodeResponseResultDto>>(reply);

            OceanBottomNodeDto node = Assert.Single(msg.Result.Nodes);
            Assert.Equal(id, node.Id);
            Assert.Equal(-30.2, node.ActualZ);
            Assert.Equal("Laid", node.Status);
        }
    }
}
