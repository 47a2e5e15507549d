/*
 * Scans a directory for files with the ".db" extension and queues each one that opens for reading
 * to be loaded on the main thread through GlobalSingleton.MF_BeginInvoke. The queued LoadDTM reads
 * the survey manager and survey list from static fields when it runs, so a later synchronization
 * call can replace them before earlier callbacks execute. The lock is held during the trailing
 * one-second sleep, so overlapping calls run one after another.
 */
using Alvetro.Common.Model;
using NaviModel.ProjectTree;
using System.Collections.Generic;
using System.IO;

namespace NaviModel.Tools
{
    public static class DBSynchronizer
    {
        private static string extension = ".db";         
        public static string GetExtension { get => extension; }
        private static List<DBSurvey> dbListInstance;
        private static SurveysManager surveyListInstance;
        private static readonly object _lock = new object();

        public static void SynhronizeDBFiles(SurveysManager surveyList, List<DBSurvey> dbList, string directory)
        {
            lock (_lock)
            {
                surveyListInstance = surveyList;
                dbListInstance = dbList;

                var files = Directory.GetFiles(directory);
                foreach (var file in files)
                {
                    if (Path.GetExtension(file) != extension)
                        continue;

                    try
                    {
                        // Opening and closing the file at once tests whether it can be read; an
                        // IOException, such as a file locked by another process, skips it without
                        // queuing a load.
                        using (File.OpenRead(file)) { }

                        GlobalSingleton.MF_BeginInvoke(() => { LoadDTM(file); });
                    }
                    catch (IOException) { }
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        private static void LoadDTM(string file)
        {
            // A file whose name without extension matches an existing survey model name is
            // skipped, so rescanning does not add duplicates.
            if (dbListInstance.Exists(x => x.EModel.Name == Path.GetFileNameWithoutExtension(file)))
                return;

            var dbSurvey = DBSurvey.InitExisting(file);
            if (dbSurvey == null)
                return;

            surveyListInstance.AddChild(dbSurvey);
            surveyListInstance.Refresh();
        }
    }
}
