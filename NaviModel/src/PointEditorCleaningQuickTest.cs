/*
 * Checks the point-editor round trip over two DTMs. It builds two in-memory databases with depth
 * maps, then runs the cleaning with a function that rewrites the edit file so that every record is
 * flagged. It then reads each first depth tile back to confirm that only cells inside the polygon
 * were emptied. The rec layout and the reader and writer must match the seven-int records that run
 * compares.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.IO;

namespace NaviModel
{
	public class PointEditorCleaningQuickTest
	{
		private class rec
		{
			public int blobid;

			public int index;

			public int E;

			public int N;

			public int depth;

			public int flag;

			public int sourceid;
		}

		/// <summary>
		/// A DTM entry whose done ignores the cleaning result; the test judges success from the
		/// maps instead.
		/// </summary>
		private class E : PointEditorCleaning.DtmEntry
		{
			public E(MemDB db)
				: base(db)
			{
			}

			public override void done(PointEditorCleaning.CleanResult cr)
			{
			}
		}

		/// <summary>
		/// Two DTMs of three points each; only points at 2.5 and 3.5 m lie in the 200 by 100 cm box
		/// centred at 300 cm, so rejecting everything should empty only those cells.
		/// </summary>
		public static bool aa()
		{
			List<EVector3D> firstPoints = new List<EVector3D>();
			firstPoints.Add(new EVector3D(0.5, 0.5, 0.0));
			firstPoints.Add(new EVector3D(1.5, 0.5, 0.0));
			firstPoints.Add(new EVector3D(2.5, 0.5, 0.0));
			List<EVector3D> v = new List<EVector3D>();
			v.Add(new EVector3D(3.5, 0.5, 0.0));
			v.Add(new EVector3D(4.5, 0.5, 0.0));
			v.Add(new EVector3D(5.5, 0.5, 0.0));
			MemDB firstDb = makedb(firstPoints, "DTM1", "F1");
			MemDB secondDb = makedb(v, "DTM2", "F2");
			// The polygon is in centimetres. Centred at (300, 50) with size 200 by 100, it spans x
			// from 200 to 400 and takes in the points at 250 and 350 cm.
			List<EVector3D> polygon_cm = Alvetro.Utils.LocalGeometry.makeBox(300.0, 50.0, 200.0, 100.0);
			List<PointEditorCleaning.DtmEntry> dtmEntries = new List<PointEditorCleaning.DtmEntry>();
			dtmEntries.Add(new E(firstDb));
			dtmEntries.Add(new E(secondDb));
			string tempFolder = QuickTest.getTempFolder();
			// delete_all_points replaces the external editor process and runs synchronously on the
			// edit file, so the maps are rebuilt before loadMap is called.
			PointEditorCleaning.run(polygon_cm, dtmEntries, tempFolder, null, delete_all_points);
			int[] depthMap1 = firstDb.loadMap(firstDb.getFileID("depth.map", create: false), 0, 0, 32);
			int[] depthMap2 = secondDb.loadMap(secondDb.getFileID("depth.map", create: false), 0, 0, 32);
			// Map cells 0 to 5 line up with the six points, one per metre. Kept points still read
			// depth 0, and rejected ones read int.MinValue.
			return 1 != 0 && depthMap1[0] == 0 && depthMap1[1] == 0 && depthMap1[2] == int.MinValue && depthMap2[3] == int.MinValue && depthMap2[4] == 0 && depthMap2[5] == 0;
		}

		private static void delete_all_points(string fn)
		{
			List<rec> list = readpoints(fn);
			for (int i = 0; i < list.Count; i++)
			{
				// Setting bit 0 makes updateModifiedPoints treat the record as rejected, wherever
				// the flag word differs from the original copy.
				list[i].flag = 1;
			}
			writepoints(list, fn);
			// The write time is moved forward so run sees the file as changed even when the edit
			// finishes within the timer resolution.
			new FileInfo(fn).LastWriteTime = DateTime.Now.AddSeconds(5.0);
		}

		/// <summary>
		/// The field order matches what updateModifiedPoints reads: blob ID, index, three
		/// coordinates, flags, then source ID.
		/// </summary>
		private static List<rec> readpoints(string fn)
		{
			BinaryReader binaryReader = EFile.readFile(fn, false);
			// Each record is 28 bytes: seven ints in the ".dbpoints2" layout.
			int recordCount = (int)(binaryReader.BaseStream.Length / 28);
			List<rec> list = new List<rec>();
			for (int i = 0; i < recordCount; i++)
			{
				rec item = new rec
				{
					blobid = binaryReader.ReadInt32(),
					index = binaryReader.ReadInt32(),
					E = binaryReader.ReadInt32(),
					N = binaryReader.ReadInt32(),
					depth = binaryReader.ReadInt32(),
					flag = binaryReader.ReadInt32(),
					sourceid = binaryReader.ReadInt32()
				};
				list.Add(item);
			}
			binaryReader.Close();
			return list;
		}

		/// <summary>
		/// Rewriting every record in the same order keeps the file the same length as the original,
		/// because run reads both files in step.
		/// </summary>
		private static void writepoints(List<rec> v, string fn)
		{
			BinaryWriter binaryWriter = new BinaryWriter(EFile.writeFileStream(fn, true));
			for (int i = 0; i < v.Count; i++)
			{
				rec rec = v[i];
				binaryWriter.Write(rec.blobid);
				binaryWriter.Write(rec.index);
				binaryWriter.Write(rec.E);
				binaryWriter.Write(rec.N);
				binaryWriter.Write(rec.depth);
				binaryWriter.Write(rec.flag);
				binaryWriter.Write(rec.sourceid);
			}
			binaryWriter.Close();
		}

		private static MemDB makedb(List<EVector3D> v, string dtmname, string filename)
		{
			MemDB memDB = new MemDB(dtmname, 100);
			DbTestHelper.addFileToDb(filename, v, memDB);
			// Building the maps here creates depth.map before the cleaning, which the final checks
			// load.
			memDB.createMapsFromPoints(null, null);
			return memDB;
		}
	}
}
