/*
 * Imports survey files into the model database as awaitable tasks, with one AddFile call per file,
 * and afterwards builds surfaces through BuildSurfaces using the same commitData. AddFile resolves
 * the database file ID on each call and runs a fileImporter on a started task. It reports the
 * importer's message through the handler and merges its commit map data into the shared commitData
 * under a lock. No file ID is stored, so one instance can import any number of files.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using System;
using Alvetro.Common.DTM;
using SelroNor;
using Alvetro.Common.Utils;
using Alvetro.DBIO.Filtering;



namespace Alvetro.DBIO
{
   public class DBSurveyImporterTask
    {
        public ImportOptions options;
        public List<ScanFilterBase> filters;
        private SimpleGeodesy m_geo;

        private NaviModelBaseDB base_db;

        public DBSurveyImporterTask(NaviModelBaseDB db, SimpleGeodesy geo, ImportOptions options, List<ScanFilterBase> filters)
        {
            base_db = db;
            m_geo = geo;
            this.filters = filters;
            // Null options become ImportOptions(false), so AddFile can read options.needIntensity.
            this.options = options != null ? options : new ImportOptions(false);
        }

        public async Task AddFile(Common.DTM.Maps.Helpers.commitMapData commitData, string file, SourceTransform transform, Action<string, bool> logMessageHandler, progressCallback cb)
        {
            var filename = getdbFilename(file);
            // An unresolvable name ends the call with no log message.
            if(filename == null){
                return;
            }
                
            int fileID = base_db.getFileID(filename, create: true);
            // A -1 is reported as a locked database file, and nothing is imported.
            if(fileID == -1)
            {
                logMessageHandler("Database file is locked. Please try again later.", true);
                return;
            }

            var importer = new fileImporter(base_db, file, fileID, m_geo, filters, options.needIntensity, transform)
            { onProgress = cb};

            base_db.report(file + " Added", null);                          
            // The handler call and the merge below run inside the started task, not in the
            // caller's context.
            await Task.Factory.StartNew(() =>
            {
                importer.Execute();
                var message = importer.ExecuteMessage;
                if (!string.IsNullOrEmpty(message))
                {
                    logMessageHandler(message, importer.HasErrorMessage);
                }
                // Concurrent AddFile calls share commitData, so each merge locks on it.
                lock(commitData)
                {
                    commitData.invalidateMaps(importer.GetCommitMapData());
                }
            });

        }

        /// <summary>
        /// Uses the same naviedit, starfix, .\ and last-segment rules. For example, C:\data\s.xyz
        /// gives s.xyz, or s when withExtension is false. Any exception gives null.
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
                string[] ss = url.Split(new char[] { '\\', '/' });
                if (ss.Length == 0)
                    return null;

                if (ss[0] == "starfix:")
                {
                    return ss[ss.Length - 2];
                }

                if(url.StartsWith(@".\"))
                {
                    string[] ssx = url.Split(new char[] { '\\' });
                    if(ssx.Length == 4)
                    {
                        int xx = ssx[3].LastIndexOf('@');
                        if(xx > 0)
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
            catch(Exception)
            {
                //ignore
            }
            return null;
        }

        public async Task BuildSurfaces(Common.DTM.Maps.Helpers.commitMapData commitData, Action<string, bool> logMessageHandler, Action impOnImported, progressCallback cb)
        {        
                Task task = Task.Factory.StartNew(() =>
                  {
                      // Builds from the commit map data merged by AddFile, so those tasks need to
                      // have finished for their data to be included.
                      base_db.createMapsFromPoints(cb, commitData);

                      if(impOnImported != null)
                      {
                          impOnImported();
                      }

                  });
                await Task.WhenAll(task);                       
        }
    }
}
