/*
 * Creates a new empty overlap item when the stored type name is exactly "OverlapItem"; any other
 * name throws an ArgumentException that includes the unrecognised name.
 */
using System;
using Alvetro.Common.ESerializer;


namespace NaviModel.SVToolbox
{
    public class OverlapItemFactory : IObjectFactory
    {
        public ESerializable CreateSerializable(string sTypeName, string guid = null) {
            switch (sTypeName) {
                case "OverlapItem": {
                    return new OverlapItem();
                }
                default: {
                    throw new ArgumentException("Unknown OverlapItem type: " + sTypeName);
                }
            }
        }
    }
}
