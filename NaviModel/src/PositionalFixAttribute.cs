/*
 * A named string attribute shown read-only under "Positional Fix Attributes" in the property grid
 * and serialized as "PositionalFixValue" after the base data. Its menu and type names come from
 * static methods, so they can be read without an instance.
 */
using System;
using Alvetro.Common.ESerializer;
using SelroNor;

namespace NaviModel
{
    public class PositionalFixAttribute : ECAttribute
    {
        /// <summary>
        /// The text shown in the grid next to Name, read and written by Serialize.
        /// </summary>
        public string value;
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Positional Fix Attributes");
            dgc.addStringReadOnly(Name,value);
        }
        public override string GetMenuName()
        {
            return s_GetMenuName();
        }
        public static string s_GetMenuName()
        {
            return "Positional Fix Attribute";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "POSITIONALFIXATTRIBUTE";
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref value, "PositionalFixValue");
        }
    }
}
