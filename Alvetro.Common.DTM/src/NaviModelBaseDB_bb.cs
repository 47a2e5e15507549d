/*
 * Reads and writes per-file extents through pointDB and classifies every file id from 0 to
 * getMaxFileID. Files count as survey blocks unless their names mark them as surfaces, colour
 * layers or sidescan intensity layers, and the surface and source-file lists are built by probing
 * each id in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM
{
    public abstract partial class NaviModelBaseDB : Maps.DAL.pixelHandler.tiledb
    {
        public EBoundingBox getBoundingBox(int fileID)
        {
            EBoundingBox bb = new EBoundingBox();

            double minx, maxx;
            double miny, maxy;
            double minz, maxz;

            // An axis is filled only when both reads succeed and neither value is int.MinValue.
            // The values are ordered with Min and Max in case they were stored the wrong way
            // round.
            if (this.pointDB.getEMin(fileID, out minx) && pointDB.getEMax(fileID, out maxx))
            {
                if (minx != int.MinValue && maxx != int.MinValue)
                {
                    bb.xmin = Math.Min(minx, maxx);
                    bb.xmax = Math.Max(minx, maxx);
                }
            }

            if (this.pointDB.getNMin(fileID, out miny) && pointDB.getNMax(fileID, out maxy))
            {
                if (miny != int.MinValue && maxy != int.MinValue)
                {
                    bb.ymin = Math.Min(miny, maxy);
                    bb.ymax = Math.Max(miny, maxy);
                }
            }

            if (this.pointDB.getZMin(fileID, out minz) && pointDB.getZMax(fileID, out maxz))
            {
                if (minz != int.MinValue && maxz != int.MinValue)
                {
                    bb.zmin = Math.Min(minz, maxz);
                    bb.zmax = Math.Max(minz, maxz);
                }
            }

            // Returns null unless x and y are both valid; z may remain unset.
            if (!bb.IsValidXY)
            {
                return null;
            }
            return bb;
        }

        public void setBoundingBox(int fileID, EBoundingBox bb_cm_)
        {
            // The box is passed through snapToBound(1d) first. Each axis is written only when
            // valid, so stored values for invalid axes are left as they are.
            EBoundingBox bb = bb_cm_.snapToBound(1d);

            if (bb.IsValidX)
            {
                pointDB.setEMin(fileID, bb.xmin);
                pointDB.setEMax(fileID, bb.xmax);
            }

            if (bb.IsValidY)
            {
                pointDB.setNMin(fileID, bb.ymin);
                pointDB.setNMax(fileID, bb.ymax);
            }

            if (bb.IsValidZ)
            {
                pointDB.setZMin(fileID, bb.zmin);
                pointDB.setZMax(fileID, bb.zmax);
            }
        }

        public List<string> getAllSurfacesThatActuallyHaveTiles()
        {
            List<string> rs = new List<string>();
            int maxfileid = getMaxFileID();
            for (int fileid = 0; fileid <= maxfileid; fileid++)
            {
                // Level 0 holds a single tile, so any stored tile (0, 0, 0) means the surface has
                // tiles. Ids whose name is null are left out.
                int[] map = loadMap(fileid, 0, 0, 0);
                if (map != null)
                {
                    string fn = getFileName(fileid);
                    if (fn != null)
                    {
                        rs.Add(fn);
                    }
                }
            }
            return rs;
        }

        public List<int> getSourceFiles()
        {
            List<int> rs = new List<int>();
            int maxfileid = getMaxFileID();
            for (int fileid = 0; fileid <= maxfileid; fileid++)
            {
                if (isSurveyBlock(fileid))
                {
                    rs.Add(fileid);
                }
            }

            return rs;
        }


        private bool isSurveyBlock(int fileID)
        {
            return isSurveyBlock(getFileName(fileID));
        }

        /// <summary>
        /// True when fn ends with iname, or when the text after the first occurrence of iname
        /// parses as an int. For example, "x.sidescanA2" with ".sidescanA" yields "2" and true,
        /// while "x.sidescanAb" gives false. Exceptions give false.
        /// </summary>
        public static bool isIntensityLayer(string fn, string iname)
        {
            if (fn.EndsWith(iname))
            {
                return true;
            }
            try
            {
                int idx = fn.IndexOf(iname);
                if (idx == -1)
                {
                    return false;
                }
                int chc;
                if (int.TryParse(fn.Substring(idx + iname.Length), out chc))
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        public bool hasBeamsForFileID(int fileID)
        {
            int nbpoints;
            // A file with no stored point count counts as having no beams.
            if (!this.pointDB.getNbPoints(fileID, out nbpoints))
            {
                return false;
            }
            return nbpoints > 0;
        }

        public class DbFileInfo
        {
            public string name;
            public int id;
        }
        public List<DbFileInfo> getSourceFilesInfo()
        {
            List<DbFileInfo> rs = new List<DbFileInfo>();

            int maxfileid = getMaxFileID();
            for (int fileid = 0; fileid <= maxfileid; fileid++)
            {
                string fn = getFileName(fileid);

                if (isSurveyBlock(fn))
                {
                    DbFileInfo dbi = new DbFileInfo();
                    dbi.name = fn;
                    dbi.id = fileid;
                    rs.Add(dbi);
                }
            }

            return rs;
        }

        /// <summary>
        /// A null name is never a survey block. Any other name counts as one unless it ends in .map
        /// or .rgb or is a .sidescanI, .sidescanA or .sidescanR intensity layer.
        /// </summary>
        private static bool isSurveyBlock(string fn)
        {
            if (fn == null) { return false; }
            if (fn.EndsWith(".map")) { return false; }
            if (fn.EndsWith(".rgb")) { return false; }
            if (isIntensityLayer(fn, ".sidescanI")) { return false; }
            if (isIntensityLayer(fn, ".sidescanA")) { return false; }
            if (isIntensityLayer(fn, ".sidescanR")) { return false; }
            return true;
        }
    }
}
