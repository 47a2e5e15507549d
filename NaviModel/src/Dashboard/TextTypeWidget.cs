/*
 * Dashboard text tile that shows a string taken from a named value of a provider node through a
 * LinkedString, and saves that link under "Host". The text of Int32.MinValue is treated as no
 * value and shown as empty, both in asString and in getStringAndAttributes.
 */
using System;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Drawing.Drawing2D;

namespace NaviModel.Dashboard
{
	class TextTypeWidget : ThreeLinesWidget
	{
		LinkedString linkedstring = new LinkedString();
		public TextTypeWidget() { }
		/// <summary>
		/// Links the tile to the named value on provider and uses that name as the model name.
		/// </summary>
		public TextTypeWidget(ENMSelectable provider, string name)
		{
			linkedstring.setLink(provider, name);
			EModel.Name = name;
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		/// <summary>
		/// Static, so the type name can be had without an instance; it joins the class name and
		/// TextData with '|'.
		/// </summary>
		public static string s_GetTypeName()
		{
			return "TextTypeWidget" + "|" + "TextData";
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Series");
			dgc.addStringReadOnly("Provider", linkedstring.Provider?.GetLabel());
			dgc.addStringReadOnly("Name", linkedstring.Dataname);
		}

		public override double getValueAsDouble()
		{
			return base.getValueAsDouble();
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.LinkedString(linkedstring, "Host", "");
		}
		public override string asString()
		{
			// The Int32.MinValue text marks a missing value, so it is shown as an empty string.
			if (linkedstring.str == Int32.MinValue.ToString())
				return "";
			return linkedstring.str;
		}
		public override void getStringAndAttributes(out string val, out string att)
		{
			linkedstring.getStringAndAttributes(out val, out att);
			if (val == Int32.MinValue.ToString())
				val = "";
		}
	}
}
