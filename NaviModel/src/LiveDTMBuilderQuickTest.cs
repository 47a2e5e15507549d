/*
 * Runs one smoke check of LiveDTMBuilder against an in-memory database. A single point at the
 * origin with depth 17.0 is queued and processed in one step. The method returns true only if two
 * things hold. Tile (0,0) at level 0 of the "depth.map" file must hold exactly one filled cell,
 * with value 1700 (the input scaled by 100). The "GG" bounding box must shrink to that single
 * point.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace NaviModel
{
	public class LiveDTMBuilderQuickTest
	{
		/// <summary>
		/// Bridge stub handed to the builder: it always reports alive and ignores every replaceMap
		/// call, so the test checks results only through the database.
		/// </summary>
		class qq : IDTMBridge
		{
			public bool alive()
			{
				return true;
			}

			public void replaceMap(DTMTileInfo dtmTile, int[] data)
			{
			}
		}

		public static bool live_dtm_with_one_point_creates_depth_tile()
		{
			MemDB db = new MemDB("livedtm", 50);
			qq qq = new qq();
			AttributesInfo attributesInfo = new AttributesInfo();
			List<DatabaseRecord> list = new List<DatabaseRecord>();
			list.Add(new DatabaseRecord(0.0, 0.0, 17.0, new AttributesBuffer(1, attributesInfo), 0));
			LiveDTMBuilder liveDTMBuilder = new LiveDTMBuilder(qq, db, "GG");
			liveDTMBuilder.begin();
			liveDTMBuilder.EnqueueNewPoints(list, DatabaseRecordUtilities.EditPointMethod.Default);
			liveDTMBuilder.step();
			int fileID = db.getFileID("depth.map", create: false);
			int boundingBoxFileID = db.getFileID("GG", create: false);
			DTMTileInfo dTMTileInfo = new DTMTileInfo
			{
				tX = 0,
				tY = 0,
				level = 0,
				mapID = fileID
			};
			int[] array = db.loadMap(dTMTileInfo);
			EBoundingBox boundingBox = db.getBoundingBox(boundingBoxFileID);
			// The tile must have 4096 cells, and the point must land at index 32 + 64*32 = 2080.
			return 1 != 0 && array != null && array.Length == 4096 && array[32 + 64 * 32] == 1700 && numActiveCells(array) == 1 && boundingBox.xmin == 0.0 && boundingBox.xmax == 0.0 && boundingBox.ymin == 0.0 && boundingBox.ymax == 0.0 && boundingBox.zmin == 1700.0 && boundingBox.zmax == 1700.0;
		}

		/// <summary>
		/// Counts cells that are not int.MinValue, the value this test treats as empty; with one
		/// point written the expected count is 1.
		/// </summary>
		private static int numActiveCells(int[] map)
		{
			int num = 0;
			int[] array = map;
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] != int.MinValue)
				{
					num++;
				}
			}
			return num;
		}
	}
}
