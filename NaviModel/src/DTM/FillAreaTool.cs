/*
 * Area tool that fills depth gaps inside a user-drawn polygon given in centimetres. It reads
 * depths from the depth maps of all selectable surveys, with the first known value winning, and
 * uses the target survey's cell size. SurfaceFiller computes the fill points, which are written to
 * a temporary .xyz file and loaded into the target survey through LoadFiles.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using Alvetro.DBIO;
using Alvetro.Utils;
using static NaviModel.DTM.SurfaceFiller;

namespace NaviModel.DTM
{
    class FillAreaTool : AreaTool
    {
        private DBSurvey sur;

        public FillAreaTool(DBSurvey sur)
        {
            this.sur = sur;
        }

        class surface : SurfaceFiller.ISurface
        {
            private TileCache tc;

            public surface(NaviModelBaseDB db)
            {
                // Each surface reads the "depth.map" tile cache of one database.
                tc = new TileCache(db, 32, "depth.map");
            }

            public int getCellSize_cm()
            {
                return tc.CellSize_cm;
            }

            public double getz_cm(double e, double n)
            {
                // Returns the tile cache's interpolated z at (e, n) as it is, including an
                // unknown-z marker where there is no data.
                return tc.getInterpolatedz(e, n);
            }
        }

        class multisurface : SurfaceFiller.ISurface
        {
            int cellsize;
            List<surface> surfaces = new List<surface>();
            public multisurface(DBSurvey sur)
            {
                // One surface is built for every selectable survey, in the order getSelectables
                // returns them.
                List<DBSurvey> all = GlobalSingleton.DataModel.getSelectables<DBSurvey>(true);
                this.surfaces = all.Select(k => new surface(k.tree.db)).ToList();

                // The cell size comes only from the target survey, even though depths are read
                // from every survey.
                this.cellsize = sur.GetCellsize();
            }

            public int getCellSize_cm()
            {
                return cellsize;
            }

            public double getz_cm(double e, double n)
            {
                // Surfaces are tried in list order, and the first known z is returned; the unknown
                // marker is returned only when all of them lack data.
                for (int i = 0; i < surfaces.Count; i++)
                {
                    double z = surfaces[i].getz_cm(e, n);
                    if (z != EVector3D.GetUnknownzValue())
                    {
                        return z;
                    }
                }
                return EVector3D.GetUnknownzValue();
            }
        }

        private SurfaceFiller.ISurface getSurface()
        {
            return new multisurface(sur);
        }
       
        protected override void execute(List<EVector3D> area_cm)
        {
            EPolygon2D boundary = new EPolygon2D(area_cm);
            var surface = getSurface();
            var p = SurfaceFiller.fillMissingCellsInBoundary(surface, boundary);
            // Points are in centimetres here; writing them to a temporary .xyz file lets the
            // survey add them through LoadFiles like any other input file.
            string tempFile = EUtil.GetTempFileName("Fill", ".xyz");
            EUtil.saveAsXyz(p, tempFile, 0.01, 0.01);
            sur.LoadFiles(new List<string>() { tempFile });
        }
        public override string ToString()
        {
            return "Fill Area";
        }
    }
}
