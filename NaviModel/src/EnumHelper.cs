using System;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Looks enum values up by the text shown for them (their FriendlyName).
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// The value whose FriendlyName (else identifier) is name; throws ArgumentException, as
        /// Enum.Parse does, when no value has it.
        /// </summary>
        public static T GetEnumValueFromFriendlyName<T>(string name) where T : struct, Enum
        {
            foreach (T t in Enum.GetValues(typeof(T)))
                if (((Enum)(object)t).FriendlyName() == name)
                    return t;
            return (T)Enum.Parse(typeof(T), name);
        }
    }
}
