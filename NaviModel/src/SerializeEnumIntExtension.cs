using System;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
	/// <summary>
	/// An enum stored under its number rather than its name (SegyView's settings).
	/// </summary>
	public static class SerializeEnumIntExtension
	{
		public static void SerializeEnum_Int<T>(this ESerializer ser, string name, ref T value, T defaultValue) where T : struct
		{
			int i = Convert.ToInt32(value);
			ser.SerializeInt(ref i, name, Convert.ToInt32(defaultValue));
			if (ser.IsLoading())
				value = (T)Enum.ToObject(typeof(T), i);
		}
	}
}
