/*
 * Writes the "3 Instruments Used" section of a PDF report: a sensor bullet list, then optional
 * sound-velocity and tide tables, with each subsection also entered in the table of contents.
 * Layout follows a y coordinate that starts near the page top and moves down as content is
 * written. When y falls below 400 and more content follows, a new A4 page is started with y reset
 * to 120 below its top. The helper methods only turn the settings into bullet lines and two-column
 * string tables.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Ctrls = SelroNor;

namespace NaviModel.MBE_Calibration.Report
{
	public class SensorPage
	{
		public static void AddPage(PdfFile report, SensorPageSettings settings)
		{
			PdfFile.PdfPage p = report.addPage(PdfFile.pageSize.A4);
			report.getTableOfContent().addChild("3 Instruments Used", p);
			p.setFont(report.getSimpleFont("Helvetica"), 20);
			p.setColor(0, 91.0 / 255, 130.0 / 255);
			p.writeString(93, p.Height - 150, "3 Instruments Used", false, 100);
			p.setFont(report.getSimpleFont("Helvetica"), 16);
			p.writeString(93, p.Height - 190, "3.1 Sensors", false, 100);
			// getChild finds the parent by its exact title, so this must come after the parent
			// entry is added and use the same text.
			report.getTableOfContent().getChild("3 Instruments Used").addChild("3.1 Sensors", p);
			p.setColor(0, 0, 0);
			p.setFont(report.getSimpleFont("Helvetica"), 10);

			PdfFile.PdfPage.BulletTree tree = new PdfFile.PdfPage.BulletTree("Root");
			foreach (var sensor in GetLDASensorOrder(settings.vSensors))
			{
				// Platform and vehicle entries are left out of the list; the echo sounder gets its
				// own heading text.
				if (sensor.Key != Ctrls.NaviEditBlock.Sensors.Platform && sensor.Key != Ctrls.NaviEditBlock.Sensors.Vehicle)
				{
					var title = sensor.Key.FriendlyName();
					if (sensor.Key == Ctrls.NaviEditBlock.Sensors.EchoSounder)
						title = "Echo Sounder Type";
					tree.AddChild(title, GetCOValues(sensor));
				}
			}

			// The y returned below the bullets becomes the cursor for the sections that follow.
			double y = p.AddBulletPoints(93, p.Height - 220, tree);
			if (y < 400)
			{
				// A new page is opened only if a table will follow, so the section never ends on
				// an empty page.
				if (settings.m_vBlockSoundVelocity.Count > 0 || settings.m_vBlockTide.Count > 0)
				{
					p = report.addPage(PdfFile.pageSize.A4);
					y = p.Height - 120;
				}
			}
			if (settings.m_vBlockSoundVelocity.Count > 0)
			{
				p.setColor(0, 91.0 / 255, 130.0 / 255);
				p.setFont(report.getSimpleFont("Helvetica"), 16);
				p.writeString(93, y - 30, "3.2 Sound Velocity", false, 100);
				report.getTableOfContent().getChild("3 Instruments Used").addChild("3.2 Sound Velocity", p);
				p.setColor(0, 0, 0);
				p.setFont(report.getSimpleFont("Helvetica"), 10);

				// The table spans the page width less 93 on each side; y then drops by the table
				// height plus the 60 offset and three more lines, e.g. from 500 with a 100-high
				// table to 340 minus three lines, before the policy sentence is written.
				var size = p.CreateTable(93, y - 60, p.Width - 186, GetSoundVelocityTableContent(settings));
				y -= size.Height + 60;
				y -= p.GetLineHeight() * 3;
				p.writeString(93, y, string.Format("Sound Velocity {0} for calculation results", settings.sSoundVelocityPolicy), false, 100);
			}
			if (settings.m_vBlockTide.Count > 0)
			{
				// Checked again because the sound-velocity table may have pushed y down.
				if (y < 400)
				{
					p = report.addPage(PdfFile.pageSize.A4);
					y = p.Height - 120;
				}
				p.setColor(0, 91.0 / 255, 130.0 / 255);
				p.setFont(report.getSimpleFont("Helvetica"), 16);
				p.writeString(93, y - 30, "3.3 Tide Correction", false, 100);
				report.getTableOfContent().getChild("3 Instruments Used").addChild("3.3 Tide Correction", p);
				p.setColor(0, 0, 0);
				p.setFont(report.getSimpleFont("Helvetica"), 10);

				var size = p.CreateTable(93, y - 60, p.Width - 186, GetTideTableContent(settings));
				y -= size.Height + 60;
				y -= p.GetLineHeight() * 3;
				p.writeString(93, y, string.Format("Tide {0} for calculation results", settings.sTidePolicy), false, 100);
			}
		}

		private static List<string> GetCOValues(KeyValuePair<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>> vItems)
		{
			var vList = new List<string>();
			// Echo sounder and IMU lines show only the name; all others append the C-O value with
			// three decimals, e.g. "Name (C-O: 0.125)".
			foreach (var item in vItems.Value)
				if (vItems.Key == Ctrls.NaviEditBlock.Sensors.EchoSounder || vItems.Key == Ctrls.NaviEditBlock.Sensors.Imu)
					vList.Add(item.Name);
				else
					vList.Add(string.Format("{0} (C-O: {1:0.000})", item.Name, item.c_o));

			return vList;
		}

		private static IEnumerable<KeyValuePair<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>>> GetLDASensorOrder(
			Dictionary<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>> vSensors)
		{
			//sort the sensors in this order: EchoSounder, Imu and all other sensors.
			var tempSensors = vSensors.ToDictionary(x => x.Key, y => y.Value);
			// The copy is edited so the caller's dictionary stays unchanged; echo sounder and IMU
			// values are still read from the original.
			var sensors = new List<KeyValuePair<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>>>();
			if (tempSensors.ContainsKey(Ctrls.NaviEditBlock.Sensors.EchoSounder))
			{
				sensors.Add(new KeyValuePair<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>>(Ctrls.NaviEditBlock.Sensors.EchoSounder, vSensors[Ctrls.NaviEditBlock.Sensors.EchoSounder]));
				tempSensors.Remove(Ctrls.NaviEditBlock.Sensors.EchoSounder);
			}

			if (tempSensors.ContainsKey(Ctrls.NaviEditBlock.Sensors.Imu))
			{
				sensors.Add(new KeyValuePair<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>>(Ctrls.NaviEditBlock.Sensors.Imu, vSensors[Ctrls.NaviEditBlock.Sensors.Imu]));
				tempSensors.Remove(Ctrls.NaviEditBlock.Sensors.Imu);
			}

			// Remaining sensors follow in the copy's enumeration order.
			sensors.AddRange(tempSensors.Select(sensor => new KeyValuePair<Ctrls.NaviEditBlock.Sensors, List<Ctrls.NaviEditBlock.sensorInfo>>(sensor.Key, sensor.Value)));

			return sensors;
		}

		private static string[,] GetTideTableContent(SensorPageSettings settings)
		{
			// One row per pair plus a header row; each block's lines are joined with newlines into
			// a single cell, and an empty list yields only the header.
			var tabeData = new string[settings.m_vBlockTide.Select(x => x.Key).Count() + 1, 2];
			tabeData[0, 0] = "Block";
			tabeData[0, 1] = "Tide Information";
			var i = 1;
			foreach (var item in settings.m_vBlockTide)
			{
				tabeData[i, 0] = item.Key;
				tabeData[i, 1] = string.Join(Environment.NewLine, item.Value);
				i++;
			}
			return tabeData;
		}

		private static string[,] GetSoundVelocityTableContent(SensorPageSettings settings)
		{
			// Same layout as the tide table, filled from the sound-velocity pairs.
			var tabeData = new string[settings.m_vBlockSoundVelocity.Select(x => x.Key).Count() + 1, 2];
			tabeData[0, 0] = "Block";
			tabeData[0, 1] = "SoundVelocity Information";
			var i = 1;

			foreach (var item in settings.m_vBlockSoundVelocity)
			{
				tabeData[i, 0] = item.Key;
				tabeData[i, 1] = string.Join(Environment.NewLine, item.Value);
				i++;
			}

			return tabeData;
		}
	}
}
