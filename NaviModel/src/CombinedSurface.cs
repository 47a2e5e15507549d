using System.Collections.Generic;
using System.IO;
using Alvetro.Common.DTM;

namespace NaviModel
{
    /// <summary>
    /// Surfaces are looked up in the order they were added, so earlier ones take priority where
    /// they overlap.
    /// </summary>
    class CombinedSurface : ISurface
    {
        /// <summary>
        /// This is the finest cell size among all the surfaces. With no surfaces it returns
        /// int.MaxValue.
        /// </summary>
        public int CellSize_cm
        {
            get
            {
                int minCell = int.MaxValue;
                foreach (var surface in surfaces)
                    minCell = System.Math.Min(surface.CellSize_cm, minCell);
                return minCell;
            }
        }

        /// <summary>
        /// int.MinValue means no data. The first surface that has data for the cell wins, and
        /// int.MinValue is returned if none of them do.
        /// </summary>
        public int getCell(int e, int n)
        {
            foreach (var surface in surfaces)
            {
                int k = surface.getCell(e, n);
                if (k != int.MinValue)
                    return k;
            }

            return int.MinValue;
        }

        List<TileCache> surfaces = new List<TileCache>();
        /// <summary>
        /// Adds a surface from a database file with a specific surface name contained in this set.
        /// </summary>
        /// <param name="dbfile">Database file</param>
        /// <param name="surface">Specific surface in the database</param>
        private void add(string dbfile, string surface)
        {
            if (!File.Exists(dbfile))
                throw new System.Exception("db file {" + dbfile + "} does not exist");

            var scache = new TileCache(DbFactory.opendb(dbfile), 32, surface);

            surfaces.Add(scache);
        }
        /// <summary>
        /// Create a set of surfaces from a list of files, newline separated, can contain expandable directories
        /// </summary>
        /// <param name="files">List of dbfiles, newline separated</param>
        public static CombinedSurface fromDbFiles(string files, string surface)
        {
            var filelist = CliSerializer.collectFiles(files, "*.db");

            var combinedSurface = new CombinedSurface();
            foreach (var file in filelist)
                combinedSurface.add(file, surface);

            return combinedSurface;
        }

    }
}
