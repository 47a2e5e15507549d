using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroNor;
using NaviModel.Runline;

namespace NaviModel
{
	public class EDigitizedLineProfile : EProfile
	{
		/// <summary>
		/// Holds the line through a reference rather than a plain field, so that when the line is
		/// deleted the profile sees null instead of a dead object.
		/// </summary>
		NMReference<EDigitizedLine> eee = new NMReference<EDigitizedLine>(); // when the actual line profile aligns to, is deleted, this, best case, returns null.

		public EDigitizedLine digLine {
			get	{ return eee.Target; }
			set { eee.Target = value; }
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static new string s_GetTypeName() // This is going to be needed when statics work as intended.
		{
			return "DigitizedLineProfile";
		}

		public EDigitizedLineProfile() : base()
		{
			EModel.Name = "Digitized Line Profile";
		}

		string gggg
		{
			get
			{
				if (digLine != null)
					return digLine.GetLabel();
				else
					return "<nothing>";
			}
			// A cancelled dialog returns before Refresh, so the profile keeps its old line and is
			// not redrawn.
			set
			{
				if (value == "<nothing>")
					digLine = null;

				if (value == "Select...")
				{
					var displayElements = new List<List<string>>();
					var selectableElements = new List<ENMSelectable>();

					foreach (var ms in this.GetDataModel().getSelectables<ENMSelectable>())
					{
						String designation = null;
						if (ms is EDigitizedLine)
							designation = "Digitized Line";

						if (designation == null)
							continue;

						displayElements.Add(new List<string>() { designation, ms.GetLabel() });
						selectableElements.Add(ms);
					}

					var win = new ListSelectWindow(new List<string>() { "Type", "Object" }, displayElements, false, "Align to...", 0);
					if (win.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
						return;
					// selectedIndex points into selectableElements because it was filled in step
					// with displayElements, one entry per listed row.
					digLine = selectableElements[win.selectedIndex] as EDigitizedLine;
				}

				Refresh();
			}
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc); // this populates the first group, which is a series of properties that belong to all profiles.

			dgc.addCategory("Line Profile"); // This is where we add our new fields.

			dgc.addList("Digitized Line", "gggg", new string[] { "<nothing>", "Select..." }, "Line object to align the profile to.");
		}

		/// <summary>
		/// Hands back the line's own point list, not a copy, and leaves xmin and xmax as the caller
		/// passed them. Returns null while no line is chosen.
		/// </summary>
		public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
		{
			if (digLine == null)
				return null;

			return digLine.m_vPointList_cm;
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			ser.SerializeReference(this.eee, "DigitizedLine");
		}
	}
}
