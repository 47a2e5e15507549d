/*
 * Maps each of the five stored type names it knows to a new empty instance while an overlap area
 * and the objects it contains are deserialized. Unlike the filter factory, an unknown name throws
 * an ArgumentException that carries that name instead of falling back to a default object.
 */
using System;
using Alvetro.Common.ESerializer;
using Alvetro.SVToolbox.GST;

namespace NaviModel.SVToolbox
{
    public class OverlapAreaFactory : IObjectFactory
    {
        public ESerializable CreateSerializable(string sTypeName, string guid = null) {
            switch (sTypeName) {
                case "OverlapNULLFilter": {
                    return new OverlapNULLFilter();
                }
                case "OverlapAngleFilter" : {
                    return new OverlapAngleFilter();
                }
                case "OverlapItem": {
                    return new OverlapItem();
                }
                case "OverlapArea": {
                    return new OverlapArea();
                }
                case "OverlapStatResult": {
                    return new OverlapStatResult();
                }
                default: {
                    throw new ArgumentException("Unknown OverlapArea or included type: " + sTypeName);
                }
            }
        }
    }
}
