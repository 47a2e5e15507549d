/*
 * Presents a sound velocity profile block as a selectable map object. The constructor copies the
 * block's position and start time once, and the grid, the info window and the bounding box are
 * answered from those copies, not by reading the block again.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.DTM;
using Alvetro.Utils;
using Alvetro.MGeodesy;													// SimpleGeodesy

namespace NaviModel.NaviEdit
{
	public class NEBlockSoundVelocityProfile : NaviModel.NEBlock
	{
		// Internals.
		private SimpleGeodesy geodesy;
		/// <summary>
		/// Filled from the block's StartTime through ToUniversalTime in the constructor, and both
		/// displays format this value.
		/// </summary>
		private DateTime profileDateTime_utc;				// Stored in UTC time
		private EVector3D profilePosition_m = new EVector3D();
		/// <summary>
		/// Holds one point, the profile position scaled by 100, so a position of (1000.0, 2000.0,
		/// 5.0) m gives a box point at (100000, 200000, 500).
		/// </summary>
		private EBoundingBox profileBoundingBox_cm = new EBoundingBox();

		public NEBlockSoundVelocityProfile(SelroNor.NaviEditBlock block, ProjectSettings.NaviEditSettings naviEditSettings)
			: base(block)
		{
			geodesy = block.getGeodesy();

			// The easting, northing and depth offset come from the block's tide reference X and Y
			// and its tide Z offset.
			profilePosition_m.set(block.tideXReference, block.tideYReference, block.tideZOffset);

			profileBoundingBox_cm.Add(profilePosition_m * 100.0);

			// Set time
			profileDateTime_utc = block.StartTime.ToUniversalTime();

			// Set defaults from the project settings.
			AssignDefaultSettings(naviEditSettings);
		}

		// Default settings - potentially from a user perspective.
		void AssignDefaultSettings(ProjectSettings.NaviEditSettings naviEditSettings)
		{
		} // AssignDefaultSettings

		// Perform dynamic grid population.
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			// entry is the base-class record, cast back to NaviEditBlock here to reach its file
			// name and ID.
			NaviEditBlock block = (NaviEditBlock)entry;

			// The top categories
			dgc.addCategory("Sound Velocity Profile");
			dgc.addStringReadOnly("Profile name", Label).setDescription("Sound velocity profile name");
			// The grid shows orgFilename with orgFileExt appended, while the info window below
			// shows orgFilename alone.
			dgc.add("File name", block.orgFilename + block.orgFileExt).setDescription("Original file name").setReadOnly(true);
			dgc.add("Block ID", ((NaviEditEntry)block).ID).setReadOnly(true);
			dgc.addStringReadOnly("Easting", profilePosition_m.x.FormatWithXYUnit()).setDescription("Position of sound velocity profile");
			dgc.addStringReadOnly("Northing", profilePosition_m.y.FormatWithXYUnit()).setDescription("Position of sound velocity profile");
			dgc.addStringReadOnly("Offset", profilePosition_m.z.FormatWithZUnit()).setDescription("Depth offset");
			dgc.addStringReadOnly("Time", profileDateTime_utc.ToStringEE()).setDescription("UTC Time for profile collection");
		}	// GetDynamicGrid

		// Tree view - on node.
		public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			return;
		} // GetTreeNodeInfo

		public override void getInfo(SelroNor.InfoWindow.InfoWindowItems iw)
		{
			iw.addCategory("Sound velocity profile");
	
			iw.addString("Name", Label);

			iw.addString("File name", ((NaviEditBlock)entry).orgFilename);
			iw.addInt("Block ID", ((NaviEditEntry)((NaviEditBlock)entry)).ID);
	
			iw.addString("Easting", profilePosition_m.x.FormatWithXYUnit());
			iw.addString("Northing", profilePosition_m.y.FormatWithXYUnit());
			iw.addString("Offset", profilePosition_m.z.FormatWithZUnit());

			iw.addString("Time", profileDateTime_utc.ToStringEE());

		} // getInfo

		/// <summary>
		/// Returns the stored box itself, in centimetres, so changes a caller makes to it alter
		/// what later calls return.
		/// </summary>
		public override EBoundingBox GetBoundingBox()
		{
			return profileBoundingBox_cm;
		} // GetBoundingBox

	} // NEBlockSoundVelocityProfile

} // Ns
