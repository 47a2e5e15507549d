using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading; 
using Alvetro.Utils.AIS;
using CaltaTec;
using Alvetro.Common.MGeometry;

namespace NaviModel.Perio
{
    /// <summary> Manages the AIS reports received from the external source (AISMessageReceiver abstract class). </summary>
    internal class AISManager : IDisposable
    {
        /// <summary>
        /// Dictionary of AIS reports received from external source. 
        /// Key: MMSI as (int) 
        /// Value: AIS report as AISReport
        /// </summary>
        private readonly ConcurrentDictionary<int, AISReport> reports = new ConcurrentDictionary<int, AISReport>();

        /// <summary> Class that manages camera model perio instances. </summary>
        private readonly PerioManager perioManager;

        /// <summary> Class Constructor </summary>
        /// <param name="perioManager">Class that manages camera model perio instances.</param>
        public AISManager(PerioManager perioManager)
        {
            this.perioManager = perioManager;
            StartReportCleanerTask();
        }
        /// <summary> Destructor </summary>
        ~AISManager()
        {
            if (isDisposed)
                return;

            Dispose();
        }

        /// <summary> Starts the task that handles dumping AIS Reports from the dictionary whenever the timeout is reached </summary>
        private void StartReportCleanerTask()
        {
            reportCleanerCancelSource = new CancellationTokenSource();
            reportCleanerTask = Task.Run(CleanReports, reportCleanerCancelSource.Token);
        }

        /// <summary> Handles receiving the incomming AIS Report and dumping it into the internal dictionary. </summary>
        public void ReportReceived(AISReport aisReport)
        {
            // Message 21 is offered to the perio manager first; the report is kept for drawing
            // only when the manager does not take it.
            if (aisReport.MessageID == 21)
            {
                if (!perioManager.BuoyReceived(aisReport))
                    reports[aisReport.MMSI] = aisReport;
            }
            else
            { 
                // The latest report per MMSI replaces the earlier one, which also refreshes the
                // timestamp the cleaner checks.
                reports[aisReport.MMSI] = aisReport;
            }
        }

        /// <summary> Hook for debug logging of received AIS Reports; currently does nothing.</summary>  
        private void LogAISReportReceived_Debug(AISReport aisReport)
        {
        }

        /// <summary> Gets the drawing Alongside position in <see cref="Alvetro.Utils.AIS.AISParameter.Longitude">VesselLongitude</see>,
        ///<see cref="Alvetro.Utils.AIS.AISParameter.Latitude">VesselLatitude</see> given from the provided <paramref name="aisReport"/> </summary>
        /// <param name="aisReport"></param>
        /// <returns></returns>
        private EVector3D GetDrawingPosition(AISReport aisReport)
        {
            double longitude = (double)aisReport.Parameters[AISParameter.Longitude];
            double latitude = (double)aisReport.Parameters[AISParameter.Latitude];

            Alvetro.MGeodesy.SimpleGeodesy GDY = GlobalSingleton.DataModel.GetGeodesy();
            // If this conversion returns null, the older conversion is tried next.
            var en = GDY.WGS84LonLat2EN_m(new EVector3D(longitude, latitude, 0));
            if (en == null)
            {
                en = GDY.WGS84LonLat_deg2EN_mOld(new EVector3D(longitude, latitude, 0));
                if (en == null)
                    return null;    // coordinates have not been properly set, e.g. scan has started with CRS not set etc.
            }
            // Northing goes into the second component; the result is scaled by 100, from metres to
            // the centimetre drawing units used with TargetENZ_cm.
            double z = en.Y;
            return new EVector3D(en.X, z, 0) * 100d;
        }

        /// <summary> Get the name of the corresponding AIS Report. </summary>
        private string GetStringToDraw(AISReport aisReport)
        {
            if (aisReport.Parameters.ContainsKey(AISParameter.VesselName))
                return (string)aisReport.Parameters[AISParameter.VesselName];

            if(aisReport.Parameters.ContainsKey(AISParameter.NameOfAtoN))
                return (string) aisReport.Parameters[AISParameter.NameOfAtoN];


            // Falls back to the MMSI when the report carries no name.
            return aisReport.MMSI.ToString();
        }




        /// <summary> Handles the background task responsible for cleaning up the status dictionary </summary>
        private void CleanReports()
        {
            while (!reportCleanerCancelSource.IsCancellationRequested)
            {
                // ConcurrentDictionary allows removal while it is being enumerated, and reports
                // arriving meanwhile are not lost.
                foreach (var kv in this.reports)
                {
                    int MMSI = kv.Key;
                    AISReport report = kv.Value;
                    
                    // AIS reports that have not been refreshed for a certain time period is removed.
                    if ((DateTime.Now - report.TimeOfReportReceived).TotalSeconds > 1200)
                    {
                        // Reports older than 1200 s (20 min) are dropped. A sweep every 5 min
                        // means a report can linger up to about 25 min.
                        reports.TryRemove(MMSI, out _);
                    }
                }
                // Wait for 5 min.
                cleaningSignal.WaitOne(5 * 60 * 1000);
            }
        }
       
        /// <summary> Draws the AIS Reports received to show all the boats nearby. </summary>
        /// <param name="Glp">OpenGL Context</param>
        public void DrawGL(GLParameters Glp)
        {
            foreach (AISReport report in reports.Values)
            {
                // Reports with no latitude are skipped; GetDrawingPosition indexes the position
                // keys directly.
                if (!report.Parameters.ContainsKey(AISParameter.Latitude))
                    continue;

                EVector3D position = GetDrawingPosition(report);
                if (position == null)
                    continue;

                // Used for OpenGL state and parameter restoration
                eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.TextureBit);

                eGl.glColor(255);

                // Backup of the current OpenGL matrix
                eGl.PushMatrix();

                Glp.DrawSphereManip(position, 1.0d);

                // Translates relative to the camera target, so the label is drawn at the vessel's
                // position.
                eGl.glTranslate(position - Glp.Camera.TargetENZ_cm);
                Glp.DrawStringPost(GetStringToDraw(report));

                // Restore the OpenGL matrix from backup
                eGl.PopMatrix();

                // Restore OpenGL state and parameters
                eGl.PopAttributes();
            }
        }

        /// <summary> <para> Handles logic before disposing the class instance: </para>
        /// <para> - Cleaning up the report cleaner task.</para> </summary>
        public void Dispose()
        {
            try
            {
                // The signal wakes the cleaner out of its 5 minute wait so it can see the
                // cancellation.
                Utility.KillTask(reportCleanerTask, reportCleanerCancelSource, cleaningSignal);
            }
            finally
            {
                // The flag is set even if stopping the task throws, so the finalizer does not try
                // again.
                this.isDisposed = true;
            }
        }

        /// <summary> Task responsible for cleaning the internal dictionary of reports </summary>
        private Task reportCleanerTask;
        /// <summary> Signal Event responsible for cleaning status on AIS Reports </summary>
        private readonly AutoResetEvent cleaningSignal = new AutoResetEvent(false);
        /// <summary> Cancel Token for report cleaner task</summary>
        private CancellationTokenSource reportCleanerCancelSource;
        /// <summary> Flag indicating if <see cref="Dispose()"/> has been called.</summary>
        private bool isDisposed;
    }
}
