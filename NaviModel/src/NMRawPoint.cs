/*
 * Wraps one raw point record as a selectable scene node. Its name, built in the constructor, sums
 * up the source file, scan metadata, cleaning class and accept state. Optional attributes are
 * copied into fields that use sentinels for "absent", and the hover overlay lists only the
 * attributes that are set. If the survey's tree or database can't be reached, the constructor
 * returns early. Drawing, double-click, colour change and the centre position then do nothing or
 * return null. A click forwards the point to the survey, and the context menu adds one colour
 * command.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
	internal class NMRawPoint : ENMSelectable
	{
		public DatabaseRecord p;

		private DBSurvey sur;

		public string file;

		public rawPointInfo pointinfo;

		/// <summary>
		/// head, beam and scan are stored 1-based (index + 1) for display; int.MinValue, also used
		/// by time, means the value is unknown.
		/// </summary>
		public int head = int.MinValue;

		public int beam = int.MinValue;

		public int scan = int.MinValue;

		public int time = int.MinValue;

		/// <summary>
		/// float.MaxValue marks quality, backscatter, range and angle as absent.
		/// </summary>
		public float quality = float.MaxValue;

		public float backscatter = float.MaxValue;

		public float range = float.MaxValue;

		public float angle = float.MaxValue;

		public NMRawPoint(DatabaseRecord p, DBSurvey sur)
		{
			EModel.Name = "Point";
			NaviModelBaseDB naviModelBaseDB = null;
			DBTree dBTree = null;
			// A null sur or tree throws here, and the catch swallows it, so both cases end up in
			// the null-database branch below.
			try
			{
				naviModelBaseDB = sur.tree.db;
				dBTree = sur.tree;
			}
			catch (Exception)
			{
			}
			if (naviModelBaseDB == null)
			{
				EModel.Name = "Point (Unknown info)";
				// Returning here leaves p and sur unset, so drawing and clicks on this point do
				// nothing, and it has no centre position.
				return;
			}
			file = naviModelBaseDB.getFileName(p.sourceID);
			if (file != null)
			{
				Alvetro.Common.Model.Base eModel = EModel;
				eModel.Name = eModel.Name + ", File=" + file;
			}
			pointinfo = naviModelBaseDB.getRawPointInfo(p);
			if (pointinfo != null)
			{
				// A scanTime_ms or headIndex of uint.MaxValue means the value is absent, so the
				// field keeps its sentinel and the name gets no entry.
				if (pointinfo.scanTime_ms != uint.MaxValue)
				{
					time = (int)pointinfo.scanTime_ms;
				}
				if (pointinfo.headIndex != uint.MaxValue)
				{
					head = (int)pointinfo.headIndex + 1;
				}
				if (pointinfo.scanTime_ms != uint.MaxValue)
				{
					Alvetro.Common.Model.Base eModel2 = EModel;
					eModel2.Name = eModel2.Name + ", ScanTime=" + pointinfo.scanTime_ms;
				}
				if (pointinfo.headIndex != uint.MaxValue)
				{
					Alvetro.Common.Model.Base eModel3 = EModel;
					eModel3.Name = eModel3.Name + ", Head=" + (pointinfo.headIndex + 1);
				}
			}
			if (p.hasbeamindex)
			{
				beam = p.beamIndex + 1;
			}
			if (p.hasscanindex)
			{
				scan = p.scanIndex + 1;
			}
			if (p.hasquality)
			{
				quality = p.quality;
			}
			if (p.hasbackscatter)
			{
				backscatter = p.backscatter;
			}
			if (p.hasrange)
			{
				range = p.range_sec;
			}
			if (p.hasangle)
			{
				angle = p.angle_deg;
			}
			if (p.hasscanindex)
			{
				Alvetro.Common.Model.Base eModel4 = EModel;
				eModel4.Name = eModel4.Name + ", Scan=" + (p.scanIndex + 1);
			}
			if (p.hasbeamindex)
			{
				Alvetro.Common.Model.Base eModel5 = EModel;
				eModel5.Name = eModel5.Name + ", Beam=" + (p.beamIndex + 1);
			}
			if (p.hasquality)
			{
				Alvetro.Common.Model.Base eModel6 = EModel;
				eModel6.Name = eModel6.Name + ", Quality=" + p.quality;
			}
			if (p.hasbackscatter)
			{
				Alvetro.Common.Model.Base eModel7 = EModel;
				eModel7.Name = eModel7.Name + ", Backscatter=" + p.backscatter;
			}
			if (p.hasrange)
			{
				Alvetro.Common.Model.Base eModel8 = EModel;
				eModel8.Name = eModel8.Name + ", Range=" + p.range_sec;
			}
			if (p.hasangle)
			{
				Alvetro.Common.Model.Base eModel9 = EModel;
				eModel9.Name = eModel9.Name + ", Bearing=" + p.angle_deg;
			}
			// dBTree is always set once the database was found. The cleaning map gives each point
			// a value. -1 means Remaining, -2 means Doublets and int.MinValue means no info. Any
			// other value is shown as a threshold for CleanSlider or as a 1-based surface for
			// CleanChunks, so 0 becomes "Surface 1".
			if (dBTree.m_Clean != null)
			{
				int data = (int)dBTree.m_Clean.GetData((uint)p.blobID, (uint)p.blobIndex);
				switch (data)
				{
				case -1:
					EModel.Name += ", Remaining";
					break;
				case -2:
					EModel.Name += ", Doublets";
					break;
				case int.MinValue:
					EModel.Name += ", No cleaning info";
					break;
				default:
					if (dBTree.m_Clean is CleanSlider)
					{
						Alvetro.Common.Model.Base eModel11 = EModel;
						eModel11.Name = eModel11.Name + ", Threshold=" + data;
					}
					if (dBTree.m_Clean is CleanChunks)
					{
						Alvetro.Common.Model.Base eModel12 = EModel;
						eModel12.Name = eModel12.Name + ", Surface " + (data + 1);
					}
					break;
				}
			}
			// A point that is not accepted is labelled REJECTED when deleted, else FILTERED.
			if (p.IsAccepted)
			{
				EModel.Name += ", ACCEPTED";
			}
			else
			{
				EModel.Name += (p.deleted ? ", REJECTED" : ", FILTERED");
			}
			this.p = p;
			this.sur = sur;
		}

		public override void drawTouchOverlays(GLParameters glp)
		{
			if (p == null)
			{
				return;
			}
			EVector3D targetENZ_cm = glp.Camera.TargetENZ_cm;
			eGl.PushMatrix();
			double e_cm = p.E_cm;
			double n_cm = p.N_cm;
			double depth_cm = p.depth_cm;
			// Positions the marker relative to the camera target. The sphere radius comes from
			// LogicSize_cm(10.0) at the point's position.
			eGl.glTranslate(e_cm - targetENZ_cm.x, n_cm - targetENZ_cm.y, depth_cm - targetENZ_cm.z);
			glp.CameraLightBeg();
			EVector3D dst_cm = new EVector3D(e_cm, n_cm, depth_cm);
			double radius_cm = glp.Camera.LogicSize_cm(10.0, dst_cm);
			eGl.glColor(255, 120, 100, 255);
			glp.DrawSphere(radius_cm);
			glp.CameraLightEnd();
			eGl.PopMatrix();
			if (!glp.StaticPar.m_bDrawHoverInformation)
			{
				return;
			}
			HoverTextFormatter hoverTextFormatter = new HoverTextFormatter();
			hoverTextFormatter.add("Source", file);
			hoverTextFormatter.addSeparator();
			// Coordinates are kept in cm and are multiplied by 0.01 to give metres before unit
			// formatting.
			hoverTextFormatter.add("Easting", EUtil.FormatWithXYUnit(e_cm * 0.01, true));
			hoverTextFormatter.add("Northing", EUtil.FormatWithXYUnit(n_cm * 0.01, true));
			hoverTextFormatter.add("Depth", EUtil.FormatWithZUnit(depth_cm * 0.01));
			hoverTextFormatter.addSeparator();
			if (head != int.MinValue)
			{
				hoverTextFormatter.add("Head", head.ToString());
			}
			if (scan != int.MinValue)
			{
				hoverTextFormatter.add("Scan", scan.ToString());
			}
			if (beam != int.MinValue)
			{
				hoverTextFormatter.add("Beam", beam.ToString());
			}
			hoverTextFormatter.addSeparator();
			if (time != int.MinValue)
			{
				hoverTextFormatter.add("Time", time + " ms");
			}
			if (quality != float.MaxValue)
			{
				hoverTextFormatter.add("Quality", quality.ToString());
			}
			if (backscatter != float.MaxValue)
			{
				hoverTextFormatter.add("Backscatter", backscatter.ToString());
			}
			if (range != float.MaxValue)
			{
				hoverTextFormatter.add("Range", range.ToString());
			}
			if (angle != float.MaxValue)
			{
				hoverTextFormatter.add("Angle", angle.ToString());
			}
			// Precedence: ne_filtered overrides deleted, which overrides the Accepted default.
			string value = "Accepted";
			if (p.deleted)
			{
				value = "Deleted";
			}
			if (p.ne_filtered)
			{
				value = "Filtered";
			}
			hoverTextFormatter.add("Status", value);
			eGl.PushMatrix();
			eGl.glTranslate(e_cm - targetENZ_cm.x, n_cm - targetENZ_cm.y, depth_cm - targetENZ_cm.z);
			glp.DrawStringPost(hoverTextFormatter.tostring(), -1, -1, blackBackground: true);
			eGl.PopMatrix();
		}

		public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
		{
			// Acts only when the release completes a click, and returns true only after the point
			// has been passed to the survey.
			if (!Glp.m_bClicked)
			{
				return false;
			}
			if (sur == null)
			{
				return false;
			}
			if (sur.tree == null)
			{
				return false;
			}
			sur.onRawPointClicked(p);
			return true;
		}

		public override bool OnDoubleClick(GLParameters glp, EventArgs e)
		{
			// Without a record there is no position to fly to, so the event is left unhandled.
			if (p == null)
			{
				return false;
			}
			glp.Camera.FlyTo(p.E_cm, p.N_cm, p.depth_cm, 50);
			return true;
		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("Change Color");
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			// After the base class takes its own items, index 0 is the "Change Color" item added
			// above; the remaining count is returned for the caller.
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0)
			{
				onChangeColor();
			}
			return nIndex;
		}

		private void onChangeColor()
		{
			if (p == null || sur == null)
			{
				return;
			}
			// The colour is keyed by source id and the hash of the database file name and is
			// picked at random, seeded from the tick count. The tree's raw points are then reset.
			DBNode.setColor(p.sourceID, sur.tree.db.FileName.GetHashCode(), EUtil.getRandomColor(Environment.TickCount));
			sur.tree.ResetRawPoints(false);
		}

		public override EVector3D GetCenterPositionENZ_cm()
		{
			if (p == null)
			{
				return null;
			}
			// Scales the metre vector by 100.
			return p.ToEVector3D_m() * 100.0;
		}
	}
}
