/*
 * Lets the user start a DTM rock search and turns what it finds into events. onFindRocks settles
 * on a survey and opens a RocksTool for it. SettingsUI holds the survey, boundary, event type,
 * slope method, slope value and size filters that its GUI rows edit, and getSettings packs them
 * into a FindRocks.Settings. FindRocksCommand runs FindRocks with such settings while reporting
 * progress, then builds one polygon event per rock on the main form thread and adds them all to
 * the chosen or default event type in a single AddEvents call.
 */
using Alvetro.Common;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Event;
using NaviModel.FindRocksNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public class FindRocksUI
    {
        /// <summary>
        /// Passes no boundary and no survey, so the survey always comes from the data model lookup.
        /// </summary>
        public static void s_onRocks()
        {
            onFindRocks( null, null );
        }

        /// <summary>
        /// The same text is the key for the survey lookup and the name every FindRocksCommand hands
        /// to its Command base.
        /// </summary>
        internal static readonly String task = "Identify DTM rock events";

        public static void onFindRocks( ENMSelectable boundary, DBSurvey sur )
        {
            // A survey passed by the caller wins; otherwise the data model is asked for one under
            // the task name.
            sur = getSelectedSurvey( sur );

            // If neither the caller nor the data model gives a survey, no tool is shown and
            // nothing else happens.
            if ( sur == null )
            {
                return;
            }

            // The object initializer assigns the survey to the tool's existing settings object
            // rather than creating a new one.
            RocksTool rocksTool = new RocksTool() { settings = { sur = sur } };
            rocksTool.Show( "Rocks" );
        }


        /// <summary>
        /// Returns the given survey unchanged when it is set; otherwise it returns getDbSurvey's
        /// result for the task name, which may be null.
        /// </summary>
        private static DBSurvey getSelectedSurvey( DBSurvey sur )
        {
            if ( sur != null )
            {
                return sur;
            }
            sur = GlobalSingleton.DataModel.getDbSurvey( task );
            if ( sur != null )
            {
                return sur;
            }
            return null;
        }


        public class SettingsUI:AutoForm.Host
        {
            public DBSurvey sur;
            public ENMSelectable boundary;
            public Event.EventType eventType;

            /// <summary>
            /// The default minimum slope; + and - change it by a factor of 1.1, rounded to one
            /// decimal, so 12 becomes 13.2 and then 14.5.
            /// </summary>
            private double slope = 12;
            private int slopeMethodIndex;
            /// <summary>
            /// Height, diameter and volume filters start disabled, and their min and max fields in
            /// the GUI are editable only while the matching toggle is on.
            /// </summary>
            FindRocks.SizeFilter H = new FindRocks.SizeFilter( false, min: 0.2, max: 2 );
            FindRocks.SizeFilter D = new FindRocks.SizeFilter( false, min: 0.5, max: 2.0 );
            FindRocks.SizeFilter V = new FindRocks.SizeFilter( false, min: 0.2, max: 5 );
            /// <summary>
            /// The index follows slopeMethods order, which must stay the same as the
            /// FindRocks.SlopeMethod values.
            /// </summary>
            public FindRocks.SlopeMethod Method => (FindRocks.SlopeMethod)slopeMethodIndex; 

            /// <summary>
            /// slopeDescription is parallel to slopeMethods, so entry i describes method i.
            /// </summary>
            List<String> slopeMethods = new List<string>() { "Plane", "Slope", "Relative slope" };
            List<String> slopeDescription = new List<string>() {   "For each cell a plane is generated based on the neighbor cells. The angle of the plane is used as Slope",
                                                                    "Uses the Slope Colormode, make sure the colormode settings is set as wanted. Min Slope value should be found by checking the DTM in Slope Colormode",
                                                                    "Uses the RelativeSlope Colormode, make sure the colormode settings is set as wanted. Min Slope value should be found by checking the DTM in relativeSlope Colormode"
                                                                 };


            public void ExposeGui( AutoControl.Handler v )
            {
                // Each read-only row takes a label getter and a click handler, then a pair of
                // callbacks that turn the selection into a key string and set it back from one;
                // the survey row passes null for that pair.
                v.StringButtonsReadOnly( "Survey", new[] { "..." }, getSurveyLabel, onSurveyClick, null, null, getDbError );
                v.StringButtonsReadOnly( "Event Type", new[] { "..." }, () => ObjectSelector.getLabel( eventType ), i => ObjectSelector.select( ref eventType ), () => ObjectSelector.getSaveKey( eventType ), s => ObjectSelector.set( s, ref eventType ) );
                v.StringButtonsReadOnly( "Boundary", new[] { "..." }, () => ObjectSelector.getLabel( boundary ), i => ObjectSelector.selectBoundary( ref boundary ), () => ObjectSelector.getSaveKey( boundary ), s => ObjectSelector.set( s, ref boundary ) );
                v.Separator( "AA" );

                v.JekRow( "Method" ).combo( ref slopeMethodIndex, slopeMethods.ToArray() ).button( "<", onPrevMethod, null, 0 ).button( ">", onNextMethod, null, 0 );
                v.Double( "Slope", ref slope, "", 1, null, true, -1, null, true ).button( "-", onminus, null, 0 ).button( "+", onplus, null, 0 );
                v.Separator( "BB" );
                // The filter fields are bound by ref, so edits go straight into H, D and V, which
                // getSettings then hands on.
                v.JekRow( "Height" ).toggle( ref H.enabled ).DoubleXY( ref H.min, H.enabled ).DoubleXY( ref H.max, H.enabled );
                v.JekRow( "Diameter" ).toggle( ref D.enabled ).DoubleXY( ref D.min, D.enabled ).DoubleXY( ref D.max, D.enabled );
                v.JekRow( "Volume" ).toggle( ref V.enabled ).DoubleVolume( ref V.min, V.enabled ).DoubleVolume( ref V.max, V.enabled );

                // A survey from a data model that is no longer current is dropped, so getDbError
                // asks for a new selection.
                if ( sur != null && sur.getParent<DataModel>() != GlobalSingleton.DataModel )
                {
                    sur = null;
                }

            }

            string getDbError()
            {
                if ( sur == null )
                {
                    return "Please select a DTM";
                }
                return null;
            }

            /// <summary>
            /// Divides by 1.1 and rounds to one decimal, so 12 becomes 10.9 (12 / 1.1 = 10.909) and
            /// then 9.9.
            /// </summary>
            private void onminus( String obj )
            {
                double devide = 1.1;
                slope = Math.Round( slope / devide, 1 );
            }

            private void onplus( String obj )
            {
                double devide = 1.1;
                slope = Math.Round( slope * devide, 1 );
            }

            private void onPrevMethod( String obj )
            {
                // Wraps around through the three methods.
                slopeMethodIndex -= 1;
                if ( slopeMethodIndex < 0 )
                {
                    slopeMethodIndex = 2;
                }
            }

            /// <summary>
            /// The upper bound 2 is the last index of slopeMethods; adding a method means changing
            /// this bound and the one in onPrevMethod.
            /// </summary>
            private void onNextMethod( String obj )
            {
                slopeMethodIndex += 1;
                if ( slopeMethodIndex > 2 )
                {
                    slopeMethodIndex = 0;
                }
            }

            String getSurveyLabel()
            {
                if ( sur == null )
                {
                    return "<Select Survey>";
                }
                return sur.GetLabel();
            }

            /// <summary>
            /// The local sur shadows the field; if the user cancels and gets null, the earlier
            /// survey stays selected.
            /// </summary>
            void onSurveyClick( int index )
            {
                DBSurvey sur = GlobalSingleton.DataModel.getSelectableFromUser<DBSurvey>( "Select Survey", GlobalSingleton.MF );
                if ( sur == null )
                {
                    return;
                }
                this.sur = sur;
            }


            /// <summary>
            /// A missing survey or boundary gives a null db or boundary in the settings instead of
            /// an exception, because of the ?. operators.
            /// </summary>
            public FindRocks.Settings getSettings()
            {
                return new FindRocks.Settings()
                {
                    db = sur?.tree?.db,
                    boundary = boundary?.getPolylineCollectionBoundary(0.01),
                    Method = Method,
                    slope = slope,
                    H = H,
                    D = D,
                    V = V
                };
            }
        }
    }

    public class FindRocksCommand:Alvetro.Utils.Command
    {
        FindRocks f;
        EventType eventType;
        /// <summary>
        /// The finder is built once from the settings at construction; the Command base gets the
        /// task name.
        /// </summary>
        public FindRocksCommand( FindRocks.Settings settings, EventType eventType ) : base( FindRocksUI.task )
        {
            f = new FindRocks( settings );
            this.eventType = eventType;
        }

        override public void Execute()
        {
            // Runs off the UI thread; the events are created on the main form thread through
            // MF_Invoke.
            var rocks = f.Execute( ( t, s ) => OnProgressChanged( t, s ) );
            // done is queued only after f.Execute has returned the full list, so no events are
            // created while the search is still running.
            GlobalSingleton.MF_Invoke( () => done( rocks ) );
        }

        void done( List<FindRocks.Rock>rocks )
        {
            EventMaker em = new EventMaker( "DTM Rocks" );
            // Uses the selected event type, or a "DTM Rocks" type when none is set.
            var eventType = em.getEventType( this.eventType, "DTM Rocks", "Rock" );
            List<Event.Event> events = new List<Event.Event>();
            // Events keep the finder's rock order; an empty result still reaches AddEvents, with
            // an empty list.
            for ( int i = 0; i < rocks.Count; i++ )
            {
                var r = rocks[i];
                var e = CreateRockEvent( eventType, r );
                events.Add( e );
            }

            eventType.AddEvents( events );
        }

        private PolygonEvent CreateRockEvent( EventType et, FindRocks.Rock r )
        {
            // Edge points are made relative to the top point, in centimetres, while the event's
            // position is the top point in metres.
            var poly = r.rockEdge_cm.Select( x => ( x - r.top_point_cm ) ).ToList();
            // The event label is the event type's label, and the size, heading, volume and area
            // values are copied from the rock unchanged.
            var e = new Event.PolygonEvent( et.GetLabel(),
                 r.top_point_cm * 0.01, poly )
            {
                Width = r.width_m,
                Length = r.length_m,
                Rotation = r.heading_deg,
                Height = r.height_m,
                Volume = r.volume_m3,
                Area = r.area_m2
            };

            // Tags each event as coming from the rocks finder.
            e.AddStaticValue( EventLibraryInfomation.StaticPropertySourceName, SourceLibrary.SourcePropertyRocksName );

            return e;
        }



    }
}
