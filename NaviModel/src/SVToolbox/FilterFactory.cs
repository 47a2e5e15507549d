/*
 * Creates filter instances from a stored type name during deserialization: the angle filter name
 * gives an angle filter, and any other name, including the null filter's, gives a null filter.
 */
using Alvetro.Common.ESerializer;
using Alvetro.SVToolbox;

namespace NaviModel.SVToolbox
{
    public class FilterFactory : IObjectFactory
    {
        public ESerializable CreateSerializable(string sTypeName, string guid = null) {
            switch (sTypeName) {
                case "OverlapNULLFilter": {
                    return new OverlapNULLFilter();
                }
                case "OverlapAngleFilter": {
                    return new OverlapAngleFilter();
                }
                default: {
                    return new OverlapNULLFilter();
                }
            }
        }
    }
}
