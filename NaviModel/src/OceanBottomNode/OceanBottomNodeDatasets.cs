/*
 * Declares an ENMSelectable subtype that adds no members of its own; its constructor is empty.
 */
using static SelroNor.AutoControl;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using NaviModel.OceanBottomNode;
using NaviModel.OceanBottomNode.ServerAccessStorage;
namespace NaviModel.OceanBottomNode
{
    public  class OceanBottomNodeDatasets:ENMSelectable
    {

        public OceanBottomNodeDatasets()
        {
        }      
    }
}
