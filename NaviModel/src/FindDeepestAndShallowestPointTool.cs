/*
 * Lets the user draw a polygon, then scans the survey database's points inside it under a progress
 * form, keeping the non-rejected points with the lowest and highest Z, and adds them as waypoints
 * named "Shallowest" and "Deepest" to the current waypoint container. start installs the tool as
 * input listener; execute creates a fresh StatCollector that run fills and done reads.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NaviScanCommunication;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
    class FindDeepestAndShallowestPointTool : AreaTool
    {
        DBSurvey sur;
        StatCollector sc;


        internal static void start( DBSurvey sur )
        {
            FindDeepestAndShallowestPointTool o = new FindDeepestAndShallowestPointTool( sur );
            GlobalSingleton.DataModel.SetInputListener( o, o, "AddFix.cur" );
        }

        public FindDeepestAndShallowestPointTool( DBSurvey sur )
        {
            this.sur = sur;
        }

        protected override void execute( List<EVector3D> area_cm )
        {
            EPolygon2D pp = new EPolygon2D( area_cm );

            // A new collector per polygon keeps the results of earlier runs out of this one.
            sc = new StatCollector();

            // Null-conditional access means a missing survey, tree or database ends the tool
            // without searching.
            NaviModelBaseDB db = sur?.tree?.db;
            if ( db == null )
            {
                return;
            }

            // done is the completion callback, and it reads the collector that run filled through
            // iteratePointsInPolygon.
            ProgressForm.Start( "Find deepest and shallowest point", "Searching area", ti => run( db, pp, ti ), true, done, GlobalSingleton.MF );
        }

        private void run( NaviModelBaseDB db, EPolygon2D pp, ProgressForm.ThreadInfo obj )
        {
            DBSurvey.iteratePointsInPolygon( db, pp, sc, d => obj.onProgress( d ) );
        }

        void done()
        {
            sc.createWaypoints();
        }

        class StatCollector : DBPointHandler
        {
            /// <summary>
            /// Starting at z 1e300 and -1e300 lets the first accepted point replace both; if no
            /// point is accepted, the waypoints land at (0, 0, ±1e300).
            /// </summary>
            EVector3D min = new EVector3D( 0, 0, 1e300 );
            EVector3D max = new EVector3D( 0, 0, -1e300 );

            public Boolean handleRawPoint( DatabaseRecord p )
            {
                if ( p.IsRejected )
                {
                    return true;
                }
                // Strict comparisons keep the first point found when several share the extreme Z.
                if ( p.Z < min.z )
                {
                    set( p, ref min );
                }
                if ( p.Z > max.z )
                {
                    set( p, ref max );
                }
                return true;
            }

            void set( DatabaseRecord p, ref EVector3D k )
            {
                k.x = p.X;
                k.y = p.Y;
                k.z = p.Z;
            }

            internal void createWaypoints()
            {
                Waypoint wpmin = new Waypoint( min );
                // The lowest Z is named "Shallowest" and the highest "Deepest".
                wpmin.EModel.Name = "Shallowest";
                Waypoint wpmax = new Waypoint( max );
                wpmax.EModel.Name = "Deepest";


                WaypointFile wf = GlobalSingleton.DataModel.GetCurrentWaypointContainer( true );
                wf.AddWayPoint( wpmin );
                wf.AddWayPoint( wpmax );


            }
        }
    }
}
