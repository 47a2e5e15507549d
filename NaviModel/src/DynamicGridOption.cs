/*
 * Base for options that are shown in a dynamic property grid and serialized through ESerializer.
 * Subclasses supply both the grid content and the serialization. The name shown for an option
 * defaults to a readable form of its runtime class name.
 */
using System.Collections.Generic;

using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using SelroNor;

namespace NaviModel
{
    public abstract class DynamicGridOption : dynamicGridContent.IPropertyHost, ESerializable
    {
        public string GetTypeName()
        {
            return GetType().Name;
        }
        public abstract void GetDynamicGrid(dynamicGridContent dgc);

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public abstract void Serialize(ESerializer ser);

        public override string ToString()
        {
            return getOptionName();
        }

        /// <summary>
        /// ToString returns this name, so an override here also changes how the option is listed.
        /// </summary>
        public virtual string getOptionName()
        {
            return EUtil.makeClassNameHumanReadable(GetType().Name);
        }
    }
}
