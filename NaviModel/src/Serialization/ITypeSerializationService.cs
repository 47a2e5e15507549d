/*
 * Creates an ESerializable from a serialized type name and lists the custom type names for a given
 * Type.
 */
using Alvetro.Common.ESerializer;
using System;

namespace NaviModel.Serialization
{
    public interface ITypeSerializationService
    {
        ESerializable CreateSerializable(string serializedTypeName);

        string[] GetCustomTypeNamesOfType(Type t);
    }
}
