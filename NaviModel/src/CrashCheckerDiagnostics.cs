/*
 * Checks whether crash reporting is still running by comparing the write times of files on a
 * network share with the current UTC time. The entry method first checks five image files for a
 * write within the last 30 minutes, logging a message or an error for each one. It then scans the
 * reports folder for any file written within the last 24 hours. Every check uses the same
 * minutes-since-last-write helper. Any exception is logged as one error and skips the checks that
 * would have followed.
 */
using System;
using Alvetro.Utils;
using System.IO;
using System.Runtime.Remoting.Contexts;

namespace NaviModel
{
    class CrashCheckerDiagnostics
    {
        public static void s_onCrashCheckerStatus() {
            try {
                logfor( @"\\crashserver.example\crashreports\html\AssignmentCounts.png" );
                logfor( @"\\crashserver.example\crashreports\html\comparison.png" );
                logfor( @"\\crashserver.example\crashreports\html\InstanceCounts.png" );
                logfor( @"\\crashserver.example\crashreports\html\ReportCountGraph.png" );
                logfor( @"\\crashserver.example\crashreports\html\S-CANScatter.png" );

                if ( anyRecentReports()) { 
                    GlobalSingleton.LogMessage( "Crash reports are coming. There have been crash reports within the last 24 hours");
                } else {
                    GlobalSingleton.LogError( "Crash reports are not coming. There have been no reports within the last 24 hours");
                }
            } catch ( Exception e ) {
                GlobalSingleton.LogError( "E7633 Unexpected exception: " + e.Message );
            }
        }

        static bool anyRecentReports()
        {
            var files = Directory.GetFiles( @"\\crashserver.example\crashreports\reports" );
            foreach ( var f in files ) {
                // The age is in minutes, so 60*24 = 1440 is the 24-hour window. The first match
                // returns, so file order does not matter.
                double h = getFileAge_min(f);
                if ( h < 60*24 ) {
                    return true;
                }
            }
            return false;
        }

        static double getFileAge_min( string fn ) {
            // The result is fractional: a file written 90 seconds ago gives 1.5.
            return (DateTime.UtcNow - File.GetLastWriteTimeUtc(fn)).TotalMinutes; 
        }

        static void logfor( string file ) 
        {
            if ( getFileAge_min( file) < 30) {
                GlobalSingleton.LogMessage( file + " is updated within the last 30 minutes" );
            } else {
                GlobalSingleton.LogError( file + " has not been updated in the last 30 minutes" );
            }
        }
    }
}
