/*
 * Imports one survey file into the model database as an awaitable task, and later builds surfaces
 * from the stored points. The constructor resolves the file's database ID once. AddFile resolves
 * it again and runs only if it matches: a fileImporter then runs on a started task, and its commit
 * map data is merged into the shared commitData under a lock. BuildSurfaces is called with the
 * same commitData after the files are added; it creates maps from the points and then runs the
 * optional completion action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Alvetro.Common.DTM;
using SelroNor;
using Alvetro.Common.Utils;
using Alvetro.DBIO.Filtering;



namespace Alvetro.DBIO
{
    public class DBSurveyImportFileTask
    {
        public ImportOptions _options;
        public List<ScanFilterBase> _filterList;
        private MGeodesy.SimpleGeodesy _geodesy;
        private NaviModelBaseDB _baseDb;
        private int _fileId;

        public DBSurveyImportFileTask(NaviModelBaseDB db, string file, MGeodesy.SimpleGeodesy geo, ImportOptions options, List<ScanFilterBase> filters)
        {
            _baseDb = db;
            _geodesy = geo;
            _filterList = filters;
            // A null options falls back to ImportOptions(false), so AddFile can read
            // _options.needIntensity without a check.
            _options = options ?? new ImportOptions(false);

            var filename = getdbFilename(file);
            // When no name resolves, _fileId stays 0, but AddFile then returns early for the same
            // file.
            if (filename == null)
                return;
            _fileId = _baseDb.getFileID(filename, true);
        }

        public async Task AddFile(Common.DTM.Maps.Helpers.commitMapData commitData, string file, SourceTransform transform, Action<string, bool> logMessageHandler, Common.MGeometry.progressCallback cb) {
            var filename = getdbFilename(file);
            if(filename == null){
                return;
            }
                
            var fileId = _baseDb.getFileID(filename, create: true);
            // getFileID returning -1 is treated as a locked database file.
            if(fileId == -1)
            {
                logMessageHandler("DBSurveyImportFileTask - Database file is locked. Please try again later.", true);
                return;
            }
            // The ID must equal the one from the constructor, so file here has to resolve to the
            // same database entry as the constructor's file.
            if(fileId!= _fileId){
                logMessageHandler("DBSurveyImportFileTask - File ID mismatch.", true);
                return;
            }

            var importer = new fileImporter(_baseDb, file, _fileId, _geodesy, _filterList, _options.needIntensity, transform)
            { onProgress = cb};

            _baseDb.report(file + " Added", null);
            await Task.Factory.StartNew(() =>
            {
                importer.Execute();
                var message = importer.ExecuteMessage;
                if (!string.IsNullOrEmpty(message))
                {
                    logMessageHandler(message, importer.HasErrorMessage);
                }

                // Several AddFile calls may run at once against one commitData, so each merge
                // locks on it.
                lock (commitData)
                {
                    commitData.invalidateMaps(importer.GetCommitMapData());
                }
            });

        }

        /// <summary>
        /// Derives the database name from a source URL. Naviedit URLs use the opened entry's name.
        /// Starfix paths use the second-to-last segment, so starfix:/p/line7/data gives line7. A
        /// .\a\b\name@x path with four backslash parts gives the text before the last @, here name.
        /// Anything else gives the last segment, so C:\data\s.xyz gives s.xyz, or s without the
        /// extension. Any exception, including one from a null url, yields null.
        /// </summary>
        private static string getdbFilename(string url, bool withExtension = true)
        {
            try
            {
                if (url.ToLower().StartsWith("naviedit://"))
                {
                    var ne = (NaviEditEntry)NEDBAccess.openBlock(url, false);
                    return ne?.name;
                }
                string[] ss = url.Split(new[] { '\\', '/' });
                if (ss.Length == 0)
                    return null;

                if (ss[0] == "starfix:")
                {
                    return ss[ss.Length - 2];
                }

                if (url.StartsWith(@".\"))
                {
                    string[] ssx = url.Split(new[] { '\\' });
                    if (ssx.Length == 4)
                    {
                        int xx = ssx[3].LastIndexOf('@');
                        if (xx > 0)
                        {
                            return ssx[3].Substring(0, xx);
                        }
                    }
                }


                string fName = ss[ss.Length - 1];
                if (!withExtension)
                    fName = System.IO.Path.GetFileNameWithoutExtension(fName);

                return fName;
            }
            catch (Exception)
            {
                //ignore
            }
            return null;
        }

        public async Task BuildSurfaces(Common.DTM.Maps.Helpers.commitMapData commitData, Action<string, bool> logMessageHandler, Action impOnImported, Common.MGeometry.progressCallback cb)
        {
            Task task = Task.Factory.StartNew(() =>
            {
                _baseDb.createMapsFromPoints(cb, commitData);

                if(impOnImported != null)
                {
                    impOnImported();
                }

            });
            // Awaiting WhenAll over the single task passes any exception from map creation or
            // impOnImported to the caller.
            await Task.WhenAll(task);
        }
    }
}
