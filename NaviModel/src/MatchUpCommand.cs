/*
 * Shifts survey soundings by the offset that carries a source line onto a target line, and writes
 * the shifted points to a temporary xyz text file. MatchUpSettings lets the user pick the two
 * lines by index from every digitized line in the data model. MatchUpCommand takes source points,
 * target points, survey files and a database tree from argsin, then scans every tile touching the
 * files' bounding boxes. Each matched point is marked deleted in the database and written out at
 * its shifted position, after which the maps are rebuilt. wExecute returns a message (null on
 * success) and the xyz path in argsout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

using CaltaTec;


namespace NaviModel
{
	#region MatchUpSettings
	class MatchUpSettings : Host
	{
	    public int source;
	    public int destin;
	    public List<EDigitizedLine> allLines;
	    List<string> lineNames;

		public virtual void ExposeGui(AutoControl.Handler v)
		{
		    // The warning is computed again after the first combo, so the target combo reflects a
		    // source index the user just changed.
		    string sourceDestination = source == destin ? "Source and destination cannot be the same" : null;

		    v.Combo("Source line (From here...)", ref source, lineNames, false, sourceDestination);
		    sourceDestination = source == destin ? "Source and destination cannot be the same" : null;
		    v.Combo("Target line (To here...)", ref destin, lineNames, false, sourceDestination);
		}

	    public MatchUpSettings()
	    {
	        source = 0;
            destin = 1;

	        // lineNames is filled in the same order as allLines, so a combo index selects the line
	        // at that index in allLines.
	        allLines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
	        lineNames = new List<string>(allLines.Count);

	        foreach (EDigitizedLine digiLine in allLines)
	            lineNames.Add(digiLine.GetLabel());
	    }
	}
	#endregion

	#region MatchUpCommand
	class MatchUpCommand : SimpleCommand
	{
	    /// <summary>
	    /// Any exception becomes the returned message; the path stays null if run fails before a
	    /// file name is chosen.
	    /// </summary>
	    public override void wExecute(progressCallback progress)
		{
		    string res;
		    string xyzNewFilepath = null;

		    try
		    {
		        res = run(progress, ref xyzNewFilepath);
		    }
		    catch (Exception e)
		    {
		        res = e.Message;
		    }

		    argsout = new object[] { res, xyzNewFilepath };
        }

	    public string run(progressCallback progress, ref string xyzfile)
	    {
	        // A wrong-typed argument turns into null through the as-casts and then fails on first
	        // use, which wExecute reports as a message.
	        List<EVector3D> sourceLines = argsin[0] as List<EVector3D>;
	        List<EVector3D> targetLines = argsin[1] as List<EVector3D>;
	        List<DBSurveyFile> fileList = argsin[2] as List<DBSurveyFile>;
            DBTree dbTree = argsin[3] as DBTree;

            NaviModelBaseDB gdb = dbTree.db;

	        //Create conversion points
	        List<EVector3D> targetLine2D = new List<EVector3D>(targetLines.Count);
	        // Flattening to z = 0 keeps the nearest-point search and the normals horizontal;
	        // targetLines still supplies the 3D interpolated position.
	        for (int i = 0; i < targetLines.Count; i++)
	        {
	            EVector3D v = targetLines[i];
	            targetLine2D.Add(new EVector3D(v.x, v.y, 0));
	        }

	        ETouchTree<EVector3D> targetTree = new ETouchTree(targetLine2D, 1e-2);

	        List<EVector3D> targetNormals = Geometry.CalculateNormalList(targetLine2D);

			EPolyline3D sourcePolyline = new EPolyline3D();
	        sourcePolyline.SetPoints(sourceLines, 1e-2);

	        List<int> fileIds = new List<int>();
	        List<int[]> tileIds = new List<int[]>();
	        //Instead of using files, we find all tileIDs to look at
	        for (int i = 0; i < fileList.Count; i++)
	        {
	            DBSurveyFile sFile = fileList[i];
	            fileIds.Add(sFile.fileID);

	            EBoundingBox boundingBox = sFile.GetBoundingBox();
	            boundingBox.xmax += 1;
	            boundingBox.ymax += 1;

                EPolygon2D boundary = new EPolygon2D(boundingBox);

                List<int[]> maps = dbTree.db.getMapsInBoundary(boundary, 32);

                if (maps != null)
	                tileIds.AddRange(maps);
	        }

	        // Overlapping boxes can return the same tile more than once. fileIds must be ascending
	        // because BinarySearch below depends on it, and a single-file list is already in
	        // order.
	        if (fileList.Count > 1)
	        {
	            //Retain only unique tiles, these come in id order
	            tileIds = DBSurvey.removeDoubletMaps(tileIds);
	            //Join list is in id order
	            fileIds.Sort();
	        }

            commitMapData commitData = new commitMapData(gdb);

	        string tempDirName = DataModel.getTempFolder() + "\\navimodel.matchup";
	        if (EFile.CreateDirectory(tempDirName) == null)
	            return "Couldn't create temporary directory\n" + tempDirName;

	        //Get filename list, find next free temp filename
	        List<string> lst = gdb.getFileNames();
	        // Tries MatchUp.xyz, then MatchUp1.xyz, MatchUp2.xyz and so on, stopping at the first
	        // name not already among the database's file names.
	        int jj = 0;
	        string fname;
	        for (;;)
	        {
	            fname = "MatchUp";
	            if (jj > 0) fname += jj.ToString();
	            fname += ".xyz";

	            if (!lst.Contains(fname))
	                break;
	            jj++;
	        }

	        xyzfile = tempDirName + "\\" + fname;

	        StreamWriter sw = new StreamWriter(xyzfile);

	        //Loop selected tiles!
	        for (int i = 0; i < tileIds.Count; i++)
	        {
	            // Reports progress after each tile; with 4 tiles the values are 0.25, 0.5, 0.75
	            // and 1.
	            progress(((double)(i + 1) / tileIds.Count), "Match up");

	            List<DatabaseRecord> allRecords = gdb.iteratePointsInTile(tileIds[i][0], tileIds[i][1]).ToList();

	            //Found records to edit
	            int edited = 0;
	            for (int pp = 0; pp < allRecords.Count; pp++)
	            {
	                DatabaseRecord record = allRecords[pp];
	                if (record.IsRejected) continue;

	                if (fileIds.BinarySearch(record.sourceID) < 0) continue;

	                EVector3D soundingPos = new EVector3D(record.E_cm, record.N_cm, 0);

	                int index;
	                double fraction;
	                targetTree.FindNearestAlong(soundingPos, null, out index, out fraction, false);

	                // A fraction outside 0 to 1 means the projection falls beyond the found
	                // segment, so the point is skipped. Otherwise index + 1 is read as the segment
	                // end.
	                if (fraction < 0 || fraction > 1) continue;

	                EVector3D p = targetLines[index];
	                EVector3D pNext = targetLines[index + 1];

	                EVector3D targetP = p + (pNext - p)*fraction;

	                EVector3D n = targetNormals[index];
	                EVector3D nNext = targetNormals[index + 1];
	                // The normal is interpolated linearly between the two vertex normals.
	                EVector3D normal = (n + (nNext - n)*fraction);

					double nx = normal.x;
					double ny = normal.y;
	                // Rotates the vector by 90 degrees in the xy plane, for example (1, 0) becomes
	                // (0, -1); this rotated vector is the normal of the plane through targetP.
	                normal.x = ny;
	                normal.y = -nx;

	                EPlane plane = new EPlane(targetP, normal);

	                List<EVector3D> hitPoints = new List<EVector3D>();
	                sourcePolyline.PlaneIntersections(plane, hitPoints);
	                //no hit in plane
	                if (hitPoints.Count == 0) continue;

					//Correct move vector
					EVector3D moveVector = targetP - hitPoints[0]; //Source
	                // Only the first hit is used. Adding the record position to the offset gives
	                // the shifted point in centimetres: with hit (100, 0, 0), targetP (150, 20, 0)
	                // and record (120, 10, 500), the result is (170, 30, 500), written as 1.700000
	                // 0.300000 5.000000.
	                moveVector.x += record.E_cm;
	                moveVector.y += record.N_cm;
	                moveVector.z += record.depth_cm;

	                // The original record is marked deleted, and the tile's records are committed
	                // only if at least one was changed.
	                record.deleted = true;
	                edited++;

					//Write 
					string xyz = (moveVector.x*1e-2).ToString("F6", CultureInfo.InvariantCulture);
	                string yyz = (moveVector.y*1e-2).ToString("F6", CultureInfo.InvariantCulture);
	                string zxz = (moveVector.z*1e-2).ToString("F6", CultureInfo.InvariantCulture);

	                sw.WriteLine(xyz + " " + yyz + " " + zxz);
	            }

	            if (edited > 0)
	            {
	                gdb.modifyPoints(allRecords, commitData, false, null, true);
	            }
	        }

	        sw.Close();

	        // The tile list is released before createMapsFromPoints rebuilds the maps from the
	        // collected commit data.
	        tileIds = null;
	        GC.Collect();

	        gdb.createMapsFromPoints(progress, commitData);

	        gdb.report("Match up", null);

	        return null;
	    }

    }
	#endregion
}
