/*
 * Adds a Font field to the ESerializer's XML round trip: on save the font is binary-serialized,
 * Base64-encoded and stored as the text of a child element of the serializer's current element; on
 * load that text is decoded back, with the given default used whenever defaults are requested, the
 * element is missing or empty, or decoding fails.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

namespace CaltaTec
{
	public static class ESerializerFontExtension
	{
		public static void SerializeFont(this Alvetro.Common.ESerializer.ESerializer serializer, ref Font font, string sName, Font defaultFont)
		{
			if (serializer.IsSaving())
			{
				string s = FontConverter.ToBase64String(font);
				XElement element = new XElement(sName);
				// A failed conversion returns null, which is written as an empty element; loading
				// reads that back as the default.
				element.Value = s ?? string.Empty;
				serializer.Peek().Add(element);

			}
			else
			{
				font = defaultFont;
				if (!serializer.isUsingDefaults())
				{
					XElement element = serializer.Peek().Element(sName);
					if (element != null)
					{
						string v = element.Value;
						if (!string.IsNullOrEmpty(v))
							font = FontConverter.FromBase64String(v) ?? defaultFont;
					}
				}
			}
		}

		public static class FontConverter
		{
			public static string ToBase64String(Font font)
			{
				try
				{
					using (var ms = new MemoryStream())
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(ms, font);
						return Convert.ToBase64String(ms.ToArray());
					}
				}
				catch
				{
				}
				return null;
			}

			public static Font FromBase64String(string font)
			{
				try
				{
					using (var ms = new MemoryStream(Convert.FromBase64String(font)))
					{
						BinaryFormatter bf = new BinaryFormatter();
						bf.Binder = new FontOnlyBinder();
						return (Font)bf.Deserialize(ms);
					}
				}
				catch
				{
				}
				return null;
			}

			/// <summary>
			/// Resolves only Font, FontStyle and GraphicsUnit by full name; any other type throws,
			/// which FromBase64String catches and turns into null.
			/// </summary>
			private sealed class FontOnlyBinder : SerializationBinder
			{
				public override Type BindToType(string assemblyName, string typeName)
				{
					if (typeName == typeof(Font).FullName)
						return typeof(Font);
					if (typeName == typeof(FontStyle).FullName)
						return typeof(FontStyle);
					if (typeName == typeof(GraphicsUnit).FullName)
						return typeof(GraphicsUnit);
					throw new SerializationException("Type not allowed: " + typeName);
				}
			}
		}
	}
}
