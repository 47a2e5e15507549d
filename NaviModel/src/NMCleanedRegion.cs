/*
 * Shows a cleaned region, stored in the database as a polyline, as a survey region node. The
 * constructor copies the polyline points as the area and reads the region's info string once. The
 * property grid later splits that string into entries of the form name=value=description,
 * separated by ';'. Deleting asks for confirmation and removes the node from its parent with a
 * DELETED event. OnRemoved answers that event by having the survey three parents up undelete the
 * line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
	public class NMCleanedRegion : DBSurveyRegion
	{
		public DataPolyline line;

		private string info;

		public NMCleanedRegion(NaviModelBaseDB db, DataPolyline r)
		{
			line = r;
			area = new List<EVector3D>(r.points);
			EModel.Name = r.name;
			// info is fetched only here, so the grid shows the text as it was when the node was
			// built.
			info = db.getCleanedRegionInfo(line.db_id);
		}

		public override string GetLabel()
		{
			string label = EModel.Name;
			if (line != null)
			{
				label = label + " " + line.db_id;
			}
			return label;
		}

		public override string getRegionTypeName()
		{
			return "Cleaned";
		}

		public override void OnRemoved(RemoveEvents mode)
		{
			if (mode == RemoveEvents.DELETED)
			{
				((DBSurvey)m_Parent.m_Parent.m_Parent).undeleteRegion(line);
			}
		}

		public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
		{
			return ((DBSurvey)m_Parent.m_Parent.m_Parent).OnDoubleClick(Glp, e);
		}

		public override void OnDelete(object sender, EventArgs e)
		{
			// Only the first choice, Yes, removes the node.
			if (EMessageBox.Show("All points in the region are accepted", "Remove region", "Yes|Cancel") == 0)
			{
				ENMSelectable parent = (ENMSelectable)m_Parent;
				if (parent != null)
				{
					parent.RemoveChild(this, RemoveEvents.DELETED);
				}
			}
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Cleaned Region Properties");
			dgc.add("Area ID", line.db_id).setDescription("Region id in dtm").setReadOnly(readOnly: true);
			if (info == null)
			{
				return;
			}
			// Example: "Accepted=12=Number of points accepted" yields name "Accepted", value "12"
			// and that description; entries without '=' are skipped and parts after the third are
			// ignored.
			string[] entries = info.Split(';');
			foreach (string entry in entries)
			{
				string[] parts = entry.Split('=');
				if (parts.Length < 2)
				{
					continue;
				}
				string entryName = parts[0];
				string entryValue = parts[1];
				string value = null;
				if (parts.Length > 2)
				{
					value = parts[2];
				}
				// A value that parses with this pattern gets an " (... ago)" suffix measured from
				// now; a result of DateTime.MinValue leaves the value unchanged.
				DateTime dateTime = ParsingTool.parseTime(entryValue, "yyyy-MM-dd HH:mm");
				if (dateTime != DateTime.MinValue)
				{
					entryValue = entryValue + " (" + EUtil.FormatHumanReadable(DateTime.Now - dateTime) + " ago)";
				}
				dgc.add(entryName, entryValue).setReadOnly(readOnly: true).setDescription(value);
			}
		}
	}
}
