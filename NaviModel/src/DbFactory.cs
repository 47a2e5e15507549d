/*
 * Creates or opens a point database, choosing the storage from the file name. createdb tries, in
 * order, a Postgres store for names ending ".pg.db", an in-memory store for ".mem.db", and
 * otherwise a SQLite file. The first two return null for other names, so the SQLite branch takes
 * every remaining name and handles the overwrite and file-system checks. A null from createdb
 * means the user declined or creation failed.
 */
using System;
using System.IO;
using Alvetro.DBIO;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using System.Windows.Forms;
using Alvetro.Postgres;
using Alvetro.SQlite;
using CaltaTec;

namespace NaviModel
{
    public class DbFactory
    {
        public static NaviModelBaseDB createdb(string sFile, int nCellSize, int nCellSizeIntensity)
        {
            NaviModelBaseDB db = null;

            db = tryCreatePostgres(sFile, nCellSize, nCellSizeIntensity);
            if (db != null) return db;

            db = tryCreateMemDb(sFile, nCellSize, nCellSizeIntensity);
            if (db != null) return db;

            db = trycreateSqliteDb(sFile, nCellSize, nCellSizeIntensity);
            if (db != null) return db;

            return null;
        }

        /// <summary>
        /// Opening always uses the file-based database class, whatever the name.
        /// </summary>
        public static NaviModelBaseDB opendb(string sfile)
        {
            return new NaviModelDB(new BlobPackerFactory(), sfile);
        }

        private static NaviModelBaseDB trycreateSqliteDb(string sFile, int nCellSize, int nCellSizeIntensity)
        {
            // A missing database extension is appended before the existence check.
            if (!NaviModelDB.isDBExtension(sFile)) sFile += NaviModelDB.DBExtension();

            if (File.Exists(sFile))
            {
                // An existing file is deleted when the hack flag is set or the user confirms;
                // Cancel or a failed delete returns null without creating anything.
                if (hacks.no_file_already_exists_message || EMessageBox.Show(sFile + "\n\n" + "already exists, overwrite?", "File already exist", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    try
                    {
                        File.Delete(sFile);
                    }
                    catch (Exception ex)
                    {
                        EMessageBox.Show("Couldn't delete file: " + ex.Message, "Error");
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            // The drive letter comes from an "X:" prefix; paths without one, such as relative or
            // network paths, are checked against drive c.
            var diskDriveLetter = "c";
            if (sFile.Length > 1 && sFile[1] == ':') diskDriveLetter = sFile[0] + "";

            DriveInfo di = null;

            string diskDriveFormat = null;
            // Any failure while reading the drive format leaves it null, which skips the FAT
            // warning.
            try
            {
                di = new DriveInfo(diskDriveLetter);

                if (di != null) diskDriveFormat = di.DriveFormat.ToUpper();
            }
            catch (Exception)
            {
            }

            if (diskDriveLetter != null && diskDriveFormat != null)
            {
                // Every FAT format triggers the warning: FAT32 is given a 4 GB limit, and FAT16
                // and other FAT variants 2 GB; answering No returns null.
                int maxGB = 2;
                if (diskDriveFormat.StartsWith("FAT16")) maxGB = 2;
                if (diskDriveFormat.StartsWith("FAT32")) maxGB = 4;
                if (diskDriveFormat.StartsWith("FAT"))
                {
                    if (EMessageBox.Show("Your " + diskDriveLetter + " drive seems to be " + diskDriveFormat + "\n" + diskDriveFormat + " only supports " + maxGB + " GB of data pr. file.\nIf you continue, large datasets will result in a corrupted DB file.\n\n"
                                         + "Do you wish to continue?", "FAT Filesystem", MessageBoxButtons.YesNo) == DialogResult.No) return null;
                }
            }

            try
            {
                // An exception from the constructor is swallowed and becomes a null result.
                return new NaviModelDB(new BlobPackerFactory(), sFile, nCellSize, 64, nCellSizeIntensity);
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static NaviModelBaseDB tryCreateMemDb(string sFile, int nCellSize, int nCellSizeIntensity)
        {
            // The store name drops only the last extension, so "survey.mem.db" becomes
            // "survey.mem".
            if (!sFile.EndsWith(".mem.db")) return null;

            return new MemDB(Path.GetFileNameWithoutExtension(sFile), nCellSize);
        }

        private static NaviModelBaseDB tryCreatePostgres(string sFile, int nCellSize, int nCellSizeIntensity)
        {
            if (!sFile.EndsWith(".pg.db")) return null;

            // Fields are separated by '@': user, server, password, database, survey name, and a
            // writable flag that bool.Parse must accept. The survey name is the file name of the
            // fifth field without its extension, in lower case. A name with fewer than six fields
            // throws on indexing.
            var s = sFile.Split('@');
            var user = s[0];
            var server = s[1];
            var pass = s[2];
            var database = s[3];
            var surveyname = Path.GetFileNameWithoutExtension(s[4]).ToLower();
            var write = bool.Parse(s[5]);

            return new NaviModelDBPostgresZOrder(new BlobPackerFactory(), server, pass, database, surveyname, write, user, nCellSize, 64, nCellSizeIntensity);
        }

        private static NaviModelBaseDB tryCreateMSqlite(string sFile, int nCellSize, int nCellSizeIntensity)
        {
            return new NaviModelDBSQLiteZOrder(new BlobPackerFactory(), sFile, nCellSize, 64, nCellSizeIntensity);
        }
    }
}
