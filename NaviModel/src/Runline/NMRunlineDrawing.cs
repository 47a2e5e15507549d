/*
 * Gives a runline its property grid, keyboard and menu actions, derived-line creation, diagnostics
 * graphs and export points, and rebuilds the polylines that the drawing code uses. onPointsChanged
 * turns the partition points in _poiList into m_Polyline3D, with KP as each point's attribute. It
 * also builds a PartiallySurveyedPolyline resampled at 1 m, whose colours come from
 * _surveyedOverlay; that step needs _rln to be set first, because the resampled KPs come from
 * projection. Editing runs through _editLine: onEditRunline creates it, and onFinishEditRunline
 * either replaces this line's geometry through UpdateRunline or discards it. Parallel sets pass
 * through createLines, then createTurns, then addToParent, and both parallel and cross creation
 * add offset flags to the source line's type.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviSuiteCommunication;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Alvetro.GeneralObject.GRunline;

namespace NaviModel.Runline
{
    public partial class NMRunline
    {
        #region misc
        ///<summary> Override a bunch of stuff that was default before </summary>
        public override void GetDynamicGrid( dynamicGridContent dgc )
        {
            base.GetDynamicGrid( dgc );
            dgc.addCategory( "General" );
            // Rows are bound by member name through nameof, so private fields such as IsCompleted
            // are edited directly, and renaming a member keeps the binding in step.
            dgc.addBool( "Completed", nameof( IsCompleted ), "" );

            dgc.addBool( "Visible", nameof( m_bVisible ), "Toggle shown/hidden state of this object. Objects below this node will be affected by this setting. You can also right click and toggle visibility on/off in the context menu." );
            // Renaming is only for sessions with master capabilities, and only when the line can
            // be deleted.
            dgc.addString( "Name", nameof( Name ), "Name this object" ).setReadOnly( !SyncRoot.HasMasterCapabilities() || !canBeDeleted() );

            dgc.addCategory( "Runline" );
            dgc.addColor( "Color", nameof( color ), "Color of this line." );
            dgc.addDouble( "Weight", nameof( weight ), "pixels", 1, "Weight, or width, of this line in pixels." );
            dgc.addDoubleWithXYUnit( "Point Size", nameof( pointSize_m ), 1, "Size of points along the line." );
            dgc.addCategory( "Run In/Out" );
            dgc.addDoubleWithXYUnit( "Run in", nameof( Runin_m ), 1, "" );
            dgc.addDoubleWithXYUnit( "Run out", nameof( Runout_m ), 1, "" );
            // The chosen style is stored through DisplayLineStyle, whose setter turns each dash
            // into a 1 bit; for example "--------        " becomes 0xFF00.
            dgc.addList( "Run in/out Style", nameof( DisplayLineStyle ), GetTrackStyles(), "Style to draw the Run in/out with" );
            dgc.addInt( "Run in/out Width", nameof( m_DisplayLineWidth ), string.Empty, 1, "Width of Run in/out line" );
            dgc.addCategory( "Runline Draw Options" );
            dgc.addBool( "Draw Runline Name", nameof( drawName ), "Draw Name on the runline." );
            dgc.addBool( "Show Segment IDs", nameof( drawSegmentIDs ), "Show segment ID's on Runline" );
            dgc.addBool( "Draw direction indicators", nameof( drawAttributeDirection ), "Draw runline direction indicators" );
            dgc.addBool( "Draw " + GlobalUnitScheme.GetKPUnitShortName() + " at points", nameof( drawAttributeWhenClose ),
                "Draw " + GlobalUnitScheme.GetKPUnitShortName() + " on source points of the runline, when getting close to the line." );
            dgc.addBool( "Show Projected Point", nameof( _showProjectionPoint ), "Show " + GlobalUnitScheme.GetKPUnitShortName() + ", DAL and DOL information about projected mouse cursor point" );
            dgc.addBool( "Show " + GlobalUnitScheme.GetKPUnitShortName() + " at waypoints", nameof( showKPAtWaypoints ), "Draw " + GlobalUnitScheme.GetKPUnitShortName() + " on source points of the runline, when getting close to the line, for all lines in the container." );
            dgc.addBool( "Show Corridor", nameof( drawCorridor ), "draw corridor" );
            // Only corridorOffset_m decides whether DrawCorridor draws anything; the Show Corridor
            // flag here only reveals the offset row.
            if (drawCorridor)
                dgc.addDoubleWithXYUnit( "Corridor Offset", nameof( corridorOffset_m ), 1, "" );
            dgc.addBool( "Show " + GlobalUnitScheme.GetKPUnitShortName(), nameof( showKPValuesForAllLines ),
                "Draw " + GlobalUnitScheme.GetKPUnitShortName() + " on source points of the runline, when getting close to the line, for all lines in the container." );
            dgc.addCategory( "Info" );
            // Start KP is shown through a lambda and can be edited with its button, while End KP
            // is formatted once, when the grid is built.
            dgc.addTextButton( "Start " + GlobalUnitScheme.GetKPUnitShortName(), () => formatAttribute( StartKP, 6 ), OnClickEditStartKP, "" );
            dgc.addStringReadOnly( "End " + GlobalUnitScheme.GetKPUnitShortName(), formatAttribute( EndKP, 6 ) );

            // Coordinates, length, type and offsets need the geometry object, so these rows are
            // left out while no GRunline is attached.
            if (_rln != null)
            {
                dgc.addStringReadOnly( "Start Easting", formatAttribute( _rln.Start.Easting, 2 ) );
                dgc.addStringReadOnly( "Start Northing", formatAttribute( _rln.Start.Northing, 2 ) );
                dgc.addStringReadOnly( "End Easting", formatAttribute( _rln.End.Easting, 2 ) );
                dgc.addStringReadOnly( "End Northing", formatAttribute( _rln.End.Northing, 2 ) );
                dgc.addStringReadOnly( GlobalUnitScheme.GetKPUnitShortName() + " direction", DescendingKP ? "Descending" : "Ascending" );
                dgc.add( "ID", ID.ToString() ).setReadOnly( true ).setDescription( "Consecutive runline ID" );
                dgc.add( "Length", EUtil.FormatWithXYUnit( _rln.Length, true ) ).setReadOnly( true ).setDescription( "Total length of runline" );
                dgc.add( "Type", _rln.Type.ToString() ).setReadOnly( true );
                dgc.add( "No. of Segments", GetSegments().Count.ToString() ).setReadOnly( true );
                dgc.add( "Parallel Offset", GetRunlineParallelOffset().ToString() ).setReadOnly( true );
                dgc.add( "Angle Offset", GetRunlineAngleOffset().ToString() ).setReadOnly( true );
                dgc.add( "Crossline " + GlobalUnitScheme.GetKPUnitShortName() + " Offset", GetRunlineCrosslineKPOffset().ToString() ).setReadOnly( true );
            }
            // The overlay supplies its own rows through its GetDynamicGrid: the surveyed range,
            // Epsilon, and the Clear and Mark Surveyed buttons.
            dgc.addClass( _surveyedOverlay );
        }

        private void OnClickEditStartKP()
        {
            // Returns null when the dialog is cancelled, which leaves the start KP untouched.
            var v = AutoForm.GetDoublesFromUser( "Edit " + GlobalUnitScheme.GetKPUnitShortName() + " Start", GlobalUnitScheme.GetKPUnitShortName() + " Start", GlobalUnitScheme.GetKPUnitShortName() + "{KP;}", true );
            if (v == null)
                return;
            // Changing the start ScalePoint and finalising shifts every KP; the view is rebuilt
            // and listeners are told of the new KP provider.
            _rln.Start.ScalePoint = v[0];
            _rln.Finalise( false );
            // A fresh view is built from the same, refinalised GRunline only to repartition it;
            // UpdateRunline then copies its points, polylines and bounding box into this instance.
            NMRunline newRln = new NMRunline( _rln, GlobalSingleton.NaviModelOptions.GetRunlineSettings() );
            UpdateRunline( newRln );
            GlobalSingleton.DataModel.Notify_invoke( NotificationType.OnNewKpProvider, this );
        }


        #endregion


        ///<summary> Checks if the runline container has any active runlines. </summary>
        private bool myContainerHasActiveRunline()
        {


            // Sibling objects in the parent container; without a parent there is nothing to search
            // and the answer is false.
            var containerCollection = m_Parent?.m_Children;
            if (containerCollection == null)
                return false;
            var rln = GetDataModel()?.GetKpProvider();
            if (rln == null)
                return false;
            // True only when the active KP provider is one of those siblings, which includes this
            // line itself.
            return containerCollection.Contains( rln );
        }



        

        #region trackStyles

        ///<summary> All supported track/runline styles . </summary>
        public static IEnumerable<string> GetTrackStyles()
        {
            // Each entry is 16 characters, one per bit of the 16-bit stipple pattern; for example
            // "----    ----    " maps to 0xF0F0 through the DisplayLineStyle setter.
            return new List<string>
            {
                "----------------",
                "--------        ",
                "----    ----    ",
                "--  --  --  --  ",
                "- - - - - - - - ",
                "---     ---     ",
                "------  ------  "
            };
        }




        #endregion




        #region mouse events
        public override bool OnKeyDown( KeyEventArgs e )
        {
            // The base handler gets the key first; a true result means it consumed the key, and
            // nothing below runs.
            if (base.OnKeyDown( e ))
                return true;
            // Escape acts only while an edit is in progress, and finishing can still open the KP
            // question in onFinishEditRunline.
            if (e.KeyData == Keys.Escape && _editLine != null)
            {
                this.onFinishEditRunline();
                return true;
            }
            // Y toggles editing and is consumed even when nothing is being edited.
            if (e.KeyCode == Keys.Y)
            {
                this.onEdit();
                return true;
            }
            return false;
        }

        #endregion

        #region actions

        ///<summary> Create two parallel runlines on both the left and right side. </summary>
        public void onCreateParallelRunlines()
        {
            // Returns null when the user cancels, in which case no lines are created.
            PolylineCollectionParameters.ParallelLinesSettings pls = AutoForm.getFromUser<PolylineCollectionParameters.ParallelLinesSettings>( "Create parallel runlines" );
            if (pls == null)
                return;
            // The flag is set on the settings before they reach createLines and createTurns.
            pls.HostIsRunline = true;
            this.CreateParallelRunlines( pls );
        }

        ///<summary> Create cross lines for runline </summary>
        public void onCreateCrossRunlines( string header = null )
        {
            // Width and spacing come back in display XY units, with defaults of 20 and 100, and
            // are converted to metres just below.
            List<double> values = AutoForm.GetDoublesFromUser( null, header ?? "Create Cross Lines", "Width of cross lines{XY;20}|Distance between cross lines{XY;100}", true );
            if (values == null)
                return;
            NMRunlineContainer groups = getParent<NMRunlineContainer>();
            // Perpendicular lines are laid along the partition points; how many come back depends
            // on the spacing and the line length.
            List<List<EVector3D>> crosslines = Geometry.CreatePerpendicularLines( this.getPoints().Select( o => (EVector3D)o ).ToList(),
                    GlobalUnitScheme.GetXYValueInMeter( values[0] ), GlobalUnitScheme.GetXYValueInMeter( values[1] ) );

            for (int i = 0; i < crosslines.Count; i++)
            {
                if (groups != null)
                {
                    groups.m_Children.IndexOf( this );
                    // Metres to centimetres, because calculateDal works on these centimetre points
                    // here; ndal.Last() is then the crossline length in centimetres.
                    List<EVector3D> np = crosslines[i].Select( x => x * 100.0 ).ToList();
                    List<double> ndal = Geometry.calculateDal( np );
                    // Only the first and last points are kept, so each crossline is a single
                    // straight from one end to the other.
                    var points = np.Take( 1 ).ToList();
                    points.Add( np.Last() );
                    // Here the XY value is taken as metres and multiplied by 0.001, giving KM; for
                    // example, the second line at 100 m spacing gets 0.2.
                    double crosslineDistance_m = ( i + 1 ) * GlobalUnitScheme.GetXYValueInMeter( values[1] ) * 0.001;
                    // End KP is the length in cm times 0.01 times 0.001, so a 20 m wide crossline
                    // (2000 cm) runs from KP 0 to 0.02; the name shows the offset, such as
                    // CrossLine +0.100 for the first line at 100 m spacing.
                    groups.AddNewRunlineFromPoints( points, 0, ndal.Last() * 0.01 * 0.001, GRunline.RunlineTypes.CROSS | GRunline.RunlineTypes.STRAIGHT, crosslineDistance_m,
                            String.Format( "CrossLine +{0:0.000}", crosslineDistance_m ), true );
                    // The source line becomes a reference by gaining HAS_OFFSETS on every
                    // crossline created.
                    SetRunlineType( GetRunlineType() | GRunline.RunlineTypes.HAS_OFFSETS );
                }

            }
        }

        ///<summary> Create parallel lines to the runline. Asking user if offset to the left of right is wanted </summary>
        public NMRunline CreateParallelLine( double offset_m = 10, bool askLeftOrRight = false )
        {
            // The form shows only the magnitude in display units; the side is chosen separately.
            SingleParallelLineSettings form = new SingleParallelLineSettings()
            {
                LineDistance_m = Math.Abs( GlobalUnitScheme.GetXYValue( offset_m ) ),
                AskLeftOrRight = askLeftOrRight
            };
            // A positive offset preselects Right; the sign is then rebuilt from the choice, since
            // the form shows only the magnitude.
            if (offset_m > 0)
            {
                form.LeftOrRightChoice = 1;
            }
            AutoForm parallelLineForm = new AutoForm(form, "Parallel runline from " + GetLabel(), result_width: 600);
            if (!parallelLineForm.ShowDialog( EMessageBox.MF as Form ))
                return null;

            // Left maps to a negative offset and Right to a positive one; for example, 10 m with
            // Right gives +10 m and with Left gives -10 m.
            int mod = form.LeftOrRightChoice == 0 ? -1 : 1;
            double offsetM = GlobalUnitScheme.GetXYValueInMeter( form.LineDistance_m ) * mod;
            return onCreateParallelLine( offsetM );
        }

        public NMRunline onCreateParallelLine( double distanceFromRef )
        {
            // Only reference lines and crosslines can produce a parallel; other lines return null.
            if (!TypeIsReferenceLine() && !TypeIsCrossLine())
                return null;

            NMRunlineContainer groups = getParent<NMRunlineContainer>();

            var d = distanceFromRef;
            try
            {
                // createParallel can throw, for example when an arc cannot be offset; that lands
                // in the catch below, which returns null.
                GRunline newRln = _rln.createParallel( d ) as GRunline;
                // The default name is the offset formatted in XY units; crosslines replace it
                // below with their KP offset.
                var name = EUtil.FormatWithXYUnit( d, true );
                if (TypeIsCrossLine() && newRln != null)
                {
                    // Crossline copies carry their distance in the crossline KP offset instead of
                    // a parallel offset; for example, a source offset of 0.100 with d = 50 m
                    // becomes 0.150, and the name becomes CrossLine +0.150.
                    newRln._parallelOffset = 0;
                    var ckpOffset = _rln._crosslineKpOffset;
                    // Offset in metres times 0.001 gives km, rounded to 5 decimals so repeated
                    // offsets do not drift.
                    ckpOffset += d * 0.001;
                    ckpOffset = Math.Round( ckpOffset, 5 );
                    newRln._crosslineKpOffset = ckpOffset;
                    var p = ckpOffset > 0 ? "+" : "";
                    name = String.Format( "CrossLine {0}{1:0.000}", p, ckpOffset );
                    // XOR clears the parallel flag that createParallel set, then the crossline
                    // flag is added in its place.
                    newRln.Type ^= GRunline.RunlineTypes.PARALLEL;
                    newRln.Type |= GRunline.RunlineTypes.CROSS;

                }
                // Building the view partitions the new geometry; the display settings below are
                // then copied from this line's polyline so both lines look alike.
                NMRunline parallelLine = new NMRunline( newRln, GlobalSingleton.NaviModelOptions.GetRunlineSettings() );
                parallelLine.EModel.Name = name;
                // Makes the derived view carry CROSS or PARALLEL to match the kind of source, on
                // top of whatever createParallel set.
                parallelLine._rln.Type |= TypeIsCrossLine() ? GRunline.RunlineTypes.CROSS : GRunline.RunlineTypes.PARALLEL;
                parallelLine.color = this.color;
                parallelLine.m_Polyline3D.m_dPointSize_m = m_Polyline3D.m_dPointSize_m;
                parallelLine.m_Polyline3D.m_bDrawAttributeWhenClose = m_Polyline3D.m_bDrawAttributeWhenClose;
                parallelLine.m_Polyline3D.m_bDrawAttributeDirection = m_Polyline3D.m_bDrawAttributeDirection;
                parallelLine.m_Polyline3D.m_bDrawSegmentsIDs = m_Polyline3D.m_bDrawSegmentsIDs;
                parallelLine.m_Polyline3D.m_bDrawAttributes = m_Polyline3D.m_bDrawAttributes;
                // Without a parent container, the line is still built and returned but is not
                // added anywhere.
                groups?.AddRunline( parallelLine );
                // Only a non-crossline source is marked with HAS_OFFSETS and PARALLEL here;
                // crossline sources keep their type.
                if (!TypeIsCrossLine())
                    _rln.Type |= ( GRunline.RunlineTypes.HAS_OFFSETS | GRunline.RunlineTypes.PARALLEL );
                groups?.Refresh();

                return parallelLine;
            }
            catch (Exception e)
            {
                // The user sees the arc message whatever the exception was; only the exception's
                // message text goes to the crash log.
                EMessageBox.ShowErrorOnce( "Parallel Line Creation Failed", "Arc not possible", "ParallelLinesFailed" );
                ECrashLog.writeLogLine( e.Message );
            }

            return null;
        }

        ///<summary> Won't create new runline if no points used. </summary>
        public void CreateParallelRunlines( PolylineCollectionParameters.ParallelLinesSettings pls )
        {
            // Offset lines, including this one, are built first, then optional connections between
            // neighbours, then everything is placed in the container.
            NMRunlineContainer groups = getParent<NMRunlineContainer>();
            List<NMRunline> parallelLines = createLines( pls );
            // Null when connections are turned off, which addToParent accepts.
            List<NMRunline> turns = createTurns( pls, parallelLines );
            addToParent( groups, parallelLines, turns );
        }

        private void addToParent( NMRunlineContainer container, List<NMRunline> parallelLines, List<NMRunline> turns )
        {
            // The original is removed and then added back at its position in the list, since
            // createLines puts this line at index 0.
            container?.RemoveChild( this );
            // Connection i joins line i to line i+1 and is added right after line i, so the
            // container alternates line, connection, line.
            for (int i = 0; i < parallelLines.Count; i++)
            {
                // Called without a null check, unlike the calls before and after it.
                container.AddChild( parallelLines[i] );
                if (turns != null && i < turns.Count)
                    container.AddChild( turns[i] );
            }
            // The shared geometry gains HAS_OFFSETS and PARALLEL on every call, even when no
            // parallel line could be built.
            _rln.Type |= GRunline.RunlineTypes.HAS_OFFSETS | GRunline.RunlineTypes.PARALLEL; // no longer original
            container?.Refresh();
        }

        private static List<NMRunline> createTurns( PolylineCollectionParameters.ParallelLinesSettings pls, List<NMRunline> parallelLines )
        {
            if (!pls.useConnections)
            {
                return null;
            }
            List<NMRunline> advSurveys = new List<NMRunline>();
            // One connection per neighbouring pair, so n lines give at most n-1 connections; pairs
            // where either line has fewer than two points are skipped.
            for (int i = 1; i < parallelLines.Count; i++)
            {
                NMRunline r1 = parallelLines[i - 1];
                NMRunline r2 = parallelLines[i];
                if (r1 != null && r2 != null)
                {
                    List<ParamPoint3D> points1 = r1.getPoints();
                    List<ParamPoint3D> points2 = r2.getPoints();
                    if (points1.Count >= 2 && points2.Count >= 2)
                    {
                        // The last two points of the first line give its outgoing direction and
                        // the first two points of the next line give its incoming one, so the turn
                        // of radius pls.radius joins end to start.
                        ParamPoint3D r1p1 = points1[points1.Count - 2];
                        ParamPoint3D r1p2 = points1[points1.Count - 1];
                        ParamPoint3D r2p1 = points2[0];
                        ParamPoint3D r2p2 = points2[1];
                        var res = PolylineCollectionParameters.getShortestPathToBeginningFromEnd( r1p1, r1p2, pls.radius, r2p1, r2p2 );
                        // Turn points are scaled by 100 to centimetres for the builder, and 1E300
                        // is passed for both KP arguments; the turn is built in a new
                        // RunlineContainer, not this line's container.
                        NMRunline turnLine = NMRunlineContainer.CreateNewRunlineFromPoints( new RunlineContainer(), Geometry.scale( res.ToList(), 100 ), 1E300, 1E300, r1.Name + " Connection", GlobalSingleton.NaviModelOptions.GetRunlineSettings() );
                        advSurveys.Add( turnLine );
                    }
                }
            }
            return advSurveys;
        }

        private List<NMRunline> createLines( PolylineCollectionParameters.ParallelLinesSettings pls )
        {
            var res = new List<NMRunline>();
            // IDs count down from ID plus the line count, so new lines take consecutive numbers
            // above the reference.
            int counter = ID + pls.linesLeft + pls.linesRight;
            // Runs from the leftmost offset to the rightmost, with i = 0 standing for this line;
            // for example, linesLeft 2, linesRight 1 and ID 5 give a counter of 8, so i = -2 gets
            // 8, -1 gets 7, 0 stays 5 and 1 gets 6.
            for (int i = -pls.linesLeft; i <= pls.linesRight; i++)
            {
                NMRunline newL = null;
                if (i == 0)
                {
                    newL = this;
                }
                else
                {
                    // A negative i gives a negative offset, on the side opposite to positive i;
                    // for example, an offset of 25 with i = -2 gives -50 m.
                    double d_m = pls.offset * i;
                    try
                    {
                        NMRunline pl = createParallelRunline( d_m, pls.Min, pls.Max );
                        // The counter is decremented only after createParallelRunline has
                        // returned, so a line that fails to build takes no ID.
                        pl.ID = counter--;
                        pl.EModel.Name = getName( pls, i, d_m );
                        // In C#, -1 % 2 is -1, so the odd test catches odd offsets on both sides:
                        // i = -1 and i = 1 are inverted, while i = -2 and i = 2 are not.
                        if (pls.invertEveryOtherLine || pls.useConnections)
                        { //Runlines will form a continous line with an odd number of parallell runlines
                            // Odd offsets are inverted so neighbouring lines alternate direction
                            // and can form one continuous line.
                            if (i % 2 != 0) pl.PhysicallyInvertRunline();
                        }
                        newL = pl;
                    }
                    catch (Exception)
                    {
                        // A parallel that cannot be built, for example an arc that would collapse,
                        // is left out without notice.
                        continue;
                    }
                }
                // This line itself is added at its i = 0 position, between the left and right
                // lines.
                res.Add( newL );
            }
            return res;
        }

        private static string getName( PolylineCollectionParameters.ParallelLinesSettings pls, int i, double d_m )
        {
            // Port lines replace the minus sign of the formatted offset with pls.customStringPort;
            // starboard lines get pls.customStringStarboard in front of the unsigned text.
            string name = EUtil.FormatWithXYUnit( d_m, true );
            if (i < 0)
            {
                name = name.Replace( "-", pls.customStringPort );
            }
            else
            {
                name = pls.customStringStarboard + name;
            }
            return name;
        }

        private NMRunline createParallelRunline( double d_m, double kpbeg, double kpend )
        {
            // kpbeg and kpend limit the KP range that is offset; the new view partitions the
            // result in its constructor.
            NMRunline line = new NMRunline( _rln.createParallel( d_m, kpbeg, kpend ) as GRunline, GlobalSingleton.NaviModelOptions.GetRunlineSettings() );
            line._rln.Type |= GRunline.RunlineTypes.PARALLEL;
            // Display settings are copied from this line so that the derived line looks the same.
            line.color = color;
            line.m_Polyline3D.m_dPointSize_m = m_Polyline3D.m_dPointSize_m;
            line.m_Polyline3D.m_bDrawAttributeWhenClose = m_Polyline3D.m_bDrawAttributeWhenClose;
            line.m_Polyline3D.m_bDrawAttributeDirection = m_Polyline3D.m_bDrawAttributeDirection;
            line.m_Polyline3D.m_bDrawSegmentsIDs = m_Polyline3D.m_bDrawSegmentsIDs;
            line.m_Polyline3D.m_bDrawAttributes = m_Polyline3D.m_bDrawAttributes;
            return line;


        }

        private class SingleParallelLineSettings : AutoForm.Host
        {
            public bool AskLeftOrRight = false;
            public double LineDistance_m = 10;
            private List<string> _leftOrRight = new List<string> { "Left", "Right" };
            public int LeftOrRightChoice = 0;

            public void ExposeGui( AutoControl.Handler v )
            {
                var xyUnit = GlobalUnitScheme.GetXYUnitShortName();
                v.DoubleWithXYUnit( String.Format( "Line Spacing [{0}]", GlobalUnitScheme.GetXYUnit() ), ref LineDistance_m,
                    error: LineDistance_m > 0 ? null : "Value must positive" );
                if (AskLeftOrRight)
                    v.Radio( "Position", ref LeftOrRightChoice, _leftOrRight );
            }
        }

        /// <summary>
        /// With askAboutKP false, both dialogs are skipped: a valid edit is applied with
        /// keeporiginalKP as passed, and an invalid one is reverted.
        /// </summary>
        public void onFinishEditRunline( bool askAboutKP = true, bool keeporiginalKP = true )
        {

            if (_editLine == null)
                return;
            DigitizedRunline cEdit = _editLine;
            if (cEdit.IsValid())
            {
                if (askAboutKP)
                {
                    // Buttons are numbered in order: 0 is Calculate new, 1 is Keep original and 2
                    // is Revert changes.
                    int v = EMessageBox.Show( "Calculate new " + GlobalUnitScheme.GetKPUnitShortName() + " values, or keep original " + GlobalUnitScheme.GetKPUnitShortName() + " values?", GlobalUnitScheme.GetKPUnitShortName() + " Values", "Calculate new|Keep original|Revert changes" );
                    // Choice 1 keeps the original KPs, choice 2 discards the edit, anything else
                    // recalculates.
                    keeporiginalKP = ( v == 1 );
                    if (v == 2)
                    {
                        _editLine?.Kill();
                        _editLine = null;
                        OnChangedWhileNavigating();
                        return;
                    }
                }
                // The edit line builds the replacement view; a null result leaves this line's
                // geometry as it was but still ends the edit.
                NMRunline newRln = cEdit.GetRunline( keeporiginalKP );
                if (newRln != null)
                    UpdateRunline( newRln );

                _editLine?.Kill();
                _editLine = null;
                // Supervisor sessions forward the change to the master while a vessel runs this
                // line.
                OnChangedWhileNavigating();
                // Route listeners are told only when a valid edit has been finished, not when it
                // is reverted.
                OnRouteChanged?.Invoke( this, this );
            }
            else
            {
                // Without asking, Yes is assumed, so an invalid edit is thrown away.
                DialogResult dr = DialogResult.Yes;
                if (askAboutKP)
                {
                    dr = EMessageBox.Show( "Error: Invalid Runline, Revert to original line?",
                    "Invalid Runline", MessageBoxButtons.YesNo, MessageBoxIcon.Question );

                }
                if (dr == DialogResult.Yes)
                {
                    _editLine?.Kill();
                    _editLine = null;
                }
                else
                {
                    // Declining the revert keeps the current edit open so editing can continue.
                    GlobalSingleton.DataModel.SetSelectedItem( _editLine );
                }
            }
            // Views are redrawn on every path that reaches this point; the revert choice above
            // returns before it.
            GlobalSingleton.updateAllViews();
        }

        private void OnChangedWhileNavigating()
        {
            // Only supervisor sessions forward edits; other roles do nothing here.
            if (SyncRoot.IsSupervisor())
            {
                List<Vessel> v = VesselsNavigatingMe();
                // Null stands for no vessels on this line, so nothing is sent.
                if (v == null)
                    return;
                if (v.Any())
                    SendToMaster();
            }
        }

        public List<Vessel> VesselsNavigatingMe()
        {
            List<Vessel> list = GlobalSingleton.DataModel.getSelectables<Vessel>();
            // Returns null rather than an empty list when there are no vessels or none on this
            // line; callers must check for null.
            if (!list.Any())
                return null;
            var v = list?.Where( x => x != null && x.Runline == this && ( x.CurrentSurveyingState == SurveyingState.Surveying || x.CurrentSurveyingState == SurveyingState.Navigating ) ).ToList();


            if (!v.Any())
                return null;
            return v;
        }

        public override bool canBeDeleted()
        {
            ENMSelectable iambeingNavigated;
            // Deleting is refused while any vessel is surveying or navigating on this line;
            // otherwise IamLocal decides, both with and without vessels present.
            List<Vessel> v = GlobalSingleton.DataModel.getSelectables<Vessel>();
            if (v.Any())
            {
                if (v.Where( x => x?.Runline == this && ( x?.CurrentSurveyingState == SurveyingState.Surveying || x?.CurrentSurveyingState == SurveyingState.Navigating ) ).Any())
                    return false;
                else if (IamLocal( out iambeingNavigated ))
                    return true;
            }
            else if (IamLocal( out iambeingNavigated ))
                return true;

            return false;
        }

        public void onUndoEditing()
        {
            // There is no null check here; the context menu offers Undo only while _editLine is
            // set.
            _editLine.Kill();
            _editLine = null;
        }

        public void onEditRunline( bool ChangeKPProvidor = true )
        {
            // Editing is refused only while a vessel is surveying; navigating vessels do not block
            // it.
            if (GlobalSingleton.DataModel.getSelectables<Vessel>().Where( x => x.Runline == this && x.CurrentSurveyingState == SurveyingState.Surveying ).Any())
            {
                EMessageBox.ShowError( "Not possible to edit runline, while any vessels attached to this runline is surveying", "Not possible to edit during Surveying" );
                return;
            }
            // By default, the edited line also becomes the active KP provider.
            if (ChangeKPProvidor)
                GlobalSingleton.DataModel.SetKpProvider( this );
            // Without geometry no edit line is opened, but the KP provider change above has
            // already taken effect.
            if (_rln != null)
            {
                // While _editLine is set, DrawGL and GetMouseTouchPoint delegate to it, and the
                // context menu shows Finish Editing and Undo Editing.
                _editLine = new DigitizedRunline( this, _rln );
                GlobalSingleton.DataModel.SetSelectedItem( _editLine );
            }
        }

        #endregion

        #region graphDiagram

        private void onSegmentLengthVsKP()
        {
            List<EVector2D> points = new List<EVector2D>();
            // One value per gap between neighbouring partition points, placed at the gap's start
            // KP, so n points give n-1 values; with the 0.0011 partition, most gaps are near 1.1
            // m.
            for (int i = 0; i < this._poiList.Count - 1; i++)
            {
                // KP is converted with getKpValueAsUserWantsToSeeIt, which changes it only for US
                // survey feet.
                double kp = getKpValueAsUserWantsToSeeIt( this._poiList[i].KP );
                double d = ( this._poiList[i] ).horizontalDistance( this._poiList[i + 1] );

                points.Add( new EVector2D( kp, d ) );
            }
            var gl = new GraphPainter.GraphLine( points );
            gl.drawType = GraphPainter.GraphLine.DrawType.Both;
            gl.Name = "Segment Length";
            EGraphForm gw = new EGraphForm(GetLabel() + " Segment Length vs " + GlobalUnitScheme.GetKPUnitShortName(), GlobalUnitScheme.GetKPUnitShortName() ?? "", "Segment Length (" + GlobalUnitScheme.GetXYUnitShortName() + ")" );
            gw.setDoubleClickMethod( onGraphDoubleClick );
            gw.painter.addLine( gl );
            gw.painter.xNumberFormat = new GraphPainter.defaultNumberFormatter();
            gw.Show( GlobalSingleton.MF );
        }

        private void onAngleVsKP()
        {
            List<EVector2D> points = new List<EVector2D>();
            for (int i = 0; i < this._poiList.Count; i++)
            {
                EVector2D p0 = null;
                EVector2D p = new EVector2D( this._poiList[i] );
                EVector2D p1 = null;
                double angle = 0;
                // The two end points have no neighbour on one side and are plotted with an angle
                // of 0.
                if (0 < i && i < this._poiList.Count - 1)
                {
                    p0 = new EVector2D( this._poiList[i - 1] );
                    p1 = new EVector2D( this._poiList[i + 1] );
                    // Signed turn from the incoming to the outgoing direction, so left and right
                    // bends plot on opposite sides of zero.
                    angle = ( p - p0 ).angleSigned( p1 - p );
                }
                double thekp = getKpValueAsUserWantsToSeeIt( this._poiList[i].KP );
                double anglevalue = angle;
                points.Add( new EVector2D( thekp, anglevalue ) );
            }
            var gl = new GraphPainter.GraphLine( points );
            gl.drawType = GraphPainter.GraphLine.DrawType.Both;
            EGraphForm ag = new EGraphForm( GetLabel() + " Angle vs " + GlobalUnitScheme.GetKPUnitShortName(), GlobalUnitScheme.GetKPUnitShortName() ?? "", "Angle (deg)" );
            ag.setDoubleClickMethod( onGraphDoubleClick );
            ag.painter.addLine( gl );
            ag.painter.xNumberFormat = new GraphPainter.defaultNumberFormatter();
            ag.Show( GlobalSingleton.MF );
        }

        ///<summary> distance along line vs kp </summary>
        private void onDalVsKP()
        {
            List<EVector2D> points = new List<EVector2D>();
            // Running distance along the line over the partition points, summed horizontally in
            // metres and converted to display units at each point.
            double dal = 0;
            var pois = this._poiList;
            if (pois != null)
                for (int i = 0; i < pois.Count; i++)
                {
                    if (i > 0)
                        dal += ( pois[i - 1] ).horizontalDistance( pois[i] );
                    double kp = getKpValueAsUserWantsToSeeIt( pois[i].KP );
                    double t = GlobalUnitScheme.GetXYValue( dal );
                    points.Add( new EVector2D( kp, t ) );
                }
            var gl = new GraphPainter.GraphLine( points );
            gl.drawType = GraphPainter.GraphLine.DrawType.Both;
            gl.Name = "DAL";
            // The DAL curve uses the line's own colour.
            gl.color = this.color;
            //draw 1 of 1000 line
            double kp1;
            double ypoint11;
            // Only returns when the list is empty; the second test can never be true.
            if (points.Count - 1 < 0 || points.Count - 1 >= points.Count)
                return;
            kp1 = points[points.Count - 1].x;
            // The guide line runs from the first point up to 1000 times this value at the last KP.
            ypoint11 = points[0].y + ( points[points.Count - 1].x - points[0].x );

            GraphPainter.GraphLine one2Tousand = new GraphPainter.GraphLine( new List<EVector2D> { points[0], new EVector2D( kp1, 1000.0 * ypoint11 ) } );
            one2Tousand.drawType = GraphPainter.GraphLine.DrawType.Line;
            one2Tousand.Name = "1:1000";

            string unitShortName = GlobalUnitScheme.GetXYUnitShortName();
            EGraphForm dg = new EGraphForm( GetLabel() + " DAL vs " + GlobalUnitScheme.GetKPUnitShortName(), GlobalUnitScheme.GetKPUnitShortName() ?? "", "DAL (" + unitShortName + ")" );
            dg.setDoubleClickMethod( onGraphDoubleClick );
            dg.painter.addLine( gl );
            dg.painter.addLine( one2Tousand );
            dg.painter.xNumberFormat = new GraphPainter.defaultNumberFormatter();
            dg.Show( GlobalSingleton.MF );
        }

        private void onGraphDoubleClick( EVector2D p )
        {
            // Double-clicking a graph moves the view to the clicked x value, taken as a KP.
            GetDataModel().OnGoToKp( p.x );
        }

        #endregion

        #region polylinecollectionparameters

        ///<summary> The polylinecollectionparmeter: the interface for Font(for using runline as a font) and export(for exporting the runline),
        ///and importing(as well as updating) the runline from the Dxf import </summary>
        public override bool getPolylineCollection( PolylineCollectionParameters pcp )
        {
            // Capabilities: the runline offers itself as one open line, not a boundary.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isBoundary = false;
                pcp.isSingleLine = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {

                // One line per runline, with one point per partition point and that point's KP, in
                // display units, as an attribute.
                PolylineCollectionParameters.PCLine line = pcp?.addLine( this, this.GetLabel() );
                PolylineCollectionParameters.PCAttrib_Double kpatt = line.addAttributeDouble(
                        GlobalUnitScheme.GetKPUnitShortName() ?? "" );
                // A null _poiList gives a count of zero through GetValueOrDefault, so an empty
                // line is added.
                for (int i = 0; i < ( _poiList?.Count ).GetValueOrDefault(); i++)
                {
                    line.addPoint( this._poiList[i] );
                    kpatt.add( getKpValueAsUserWantsToSeeIt( this._poiList[i].KP ) );
                }
                return true;

            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                List<EVector3D> polyLine3DPoints = pcp.getLine().getPoints();
                // Only Z values are taken back, and only when the point count is unchanged.
                if (polyLine3DPoints.Count == ( _poiList?.Count ).GetValueOrDefault())
                {
                    for (int i = 0; i < polyLine3DPoints.Count; i++)
                    {
                        this._poiList[i].z = polyLine3DPoints[i].z;
                    }
                }
                // Polylines are rebuilt even when the point count did not match and nothing was
                // copied.
                onPointsChanged();
                return true;
            }
            return false;
        }

        #endregion

        ///<summary> A callback to be used whenever points are changed. Should be called if you manually change or set
        ///the _poiList. Rebuilds the drawn polylines and the bounding box. </summary>
        public void onPointsChanged()
        {
            if (_poiList != null)
            {
                // Partition points are copied into plain vectors, and valArray keeps each point's
                // KP at the same index as its point.
                List<EVector3D> points = new List<EVector3D>( _poiList.Count );
                double[] valArray = new double[_poiList.Count];
                foreach (var orth in _poiList)
                {
                    double ttt = orth.KP;
                    // The check is always true here, since points and valArray have the same
                    // length.
                    if (points.Count >= 0 && valArray.Length > points.Count)
                        valArray[points.Count] = ttt;
                    points.Add( new EVector3D( orth ) );
                }

                // Old polylines are replaced, not updated, so a reference taken earlier keeps
                // showing the previous geometry.
                m_Polyline3D = new EPolyline3D();
                m_Polyline3D.SetPoints( points, valArray, 1 /*point's inteval Attribute*/);
                // KP ticks and labels use formatAttribute for their text and findAttributeStep_kp
                // for their spacing.
                m_Polyline3D.attributeFormater = formatAttribute;
                m_Polyline3D.findAttributeStep = findAttributeStep_kp;

                // completion representation
     
                PartiallySurveyedPolyline = new EPolyline3D();
                PartiallySurveyedPolyline = new EPolyline3D();
                // Same 1 m resampling with kept end points as in UpdateRunline; PositionToKp
                // projects onto _rln, so _rln must be set before this runs, and a point that does
                // not project gets 1E300.
                List<EVector3D> interpolatedPoints = Geometry.interpolatePolyline( points, 1, true, false );
                List<double> values = new List<double>();
                foreach (var pIp in interpolatedPoints)
                {
                    double kp = PositionToKp( pIp );
                    values.Add( kp );
                }
                PartiallySurveyedPolyline.SetPoints( interpolatedPoints, values.ToArray(), 1 /*point's inteval Attribute*/);
                PartiallySurveyedPolyline.attributeFormater = formatAttribute;
                PartiallySurveyedPolyline.findAttributeStep = findAttributeStep_kp;
                // The overlay's colour function is installed on every rebuild;
                // SurveyedOverlay.SetPoints clears it when the line counts as complete.
                PartiallySurveyedPolyline.getColorAtIndexFunc = _surveyedOverlay.getColorAtIndex;
                // bounding box
                _boundingBox = new EBoundingBox();
                // The box is filled in metres and then scaled by 100, to match the centimetre
                // scene.
                _boundingBox.Add( points );
            }
            // This runs even when _poiList is null, and then _boundingBox can still be null.
            _boundingBox.Scale( 100 );
        }

        /// <summary>
        /// Find best step size for kp ticks
        /// </summary>
        /// <param name="optimal_step_kp">Prefered step size between ticks</param>
        /// <param name="numberOfDecimals">Required number of decimals for the step</param>
        /// <returns></returns>
        private double findAttributeStep_kp( double optimal_step_kp, out int numberOfDecimals )
        {
            // The preferred step is converted to display units first so that ticks fall on round
            // display values; numberOfDecimals is then taken from that display step.
            double step = Geometry.FindNiceStep( GlobalUnitScheme.GetKPValue( optimal_step_kp ), 1 );
            numberOfDecimals = Geometry.calcNumDecimals( step );
            // A nice step is found in display units and converted back to internal KP.
            return GlobalUnitScheme.GetKPValueInKP( step );
        }

        /// <summary>
        /// Segment shapes are cached by instance; a later call for the same segment returns the
        /// stored polyline without rebuilding it.
        /// </summary>
        public EPolyline3D GetDrawingSegment( GRunline.Segment segment )
        {
            if (_drawSegmentCache.ContainsKey( segment ))
            {
                return _drawSegmentCache[segment];
            }

            EPolyline3D res = null;

            if (segment is GRunline.Straight)
            {
                GRunline.Straight straight = (GRunline.Straight)segment;
                // A straight is drawn as its two end points.
                res = new EPolyline3D( new List<EVector3D> { straight.Start.Coordinate3D, straight.End.Coordinate3D }, 0.01 );
            }

            if (segment is GRunline.Arc)
            {
                GRunline.Arc arc = (GRunline.Arc)segment;

                List<ParamPoint3D> allpoints = new List<ParamPoint3D>();
                // An arc is partitioned at the same 0.0011 KP spacing as the whole runline, so its
                // shape matches the drawn line.
                arc.Partition( allpoints, 0.0011 );
                res = new EPolyline3D( allpoints.Select( x => (EVector3D)x ).ToList(), 0.01 );
            }
            // A segment that is neither a straight nor an arc is cached as null.
            _drawSegmentCache.Add( segment, res );
            return res;
        }
        private double getKpValueAsUserWantsToSeeIt( double kpFromReader )
        {
            // For US survey feet, KP times 1000 gives metres, the XY scale converts metres into
            // the display unit, and dividing by 100 gives hundreds of that unit; for example, KP 1
            // gives 10 times the scale. All other units return the KP unchanged.
            if (GlobalUnitScheme.GetXYUnit() == UnitScheme.LengthUnits.USSurveyFeet)
                return kpFromReader * 1000 * GlobalUnitScheme.GetXYUnitScale() / 100;
            return kpFromReader;
        }

        private string formatAttribute( double tick, int numDecimals )
        {
            return EUtil.FormatWithKPUnit( tick, numDecimals, includePreFixAnnotation: false );
        }

        ///<summary> The runline exports the "positions" of the runline(i.e. you can export either as EN, KP-DCC,
        ///or in GPS mod) </summary>
        public override UnitScheme.LengthUnits? GetExportPointUnit( out string specialName )
        {
            specialName = null;
            // When the KP unit is STA, points are exported in the XY unit; otherwise they are
            // exported in the KP unit.
            if (GlobalUnitScheme.GetKPUnitShortName() == UnitScheme.LengthUnits.STA.ToString())
                return GlobalUnitScheme.GetXYUnit();
            return GlobalUnitScheme.GetKPUnit();
        }

        public override List<EVector3D> GetExportPointList( out string sName, out bool bInterpolate, double step )
        {
            List<EVector3D> l = new List<EVector3D>();


            sName = "Line";
            bInterpolate = false;

            // Fewer than two partition points give an empty list in either mode.
            if (_poiList.Count < 2)
                return l;

            // A step of 0 exports the partition points themselves, scaled to centimetres.
            if (step == 0)
            {
                List<EVector3D> l2 = new List<EVector3D>();
                foreach (ParamPoint3D po in _poiList)
                {
                    l2.Add( new EVector3D( po.x, po.Y, po.Z ) * 100 );
                }
                return l2;
            }
            double kpStart = _poiList.First().KP;
            double kpEnd = _poiList.Last().KP;
            // Scaling KP to a long integer avoids floating point drift when stepping; step is
            // given in these scaled units.
            double kpScale = 100000;                    // as many decimals as possible from long
            // KP is held as an integer count of 1e-5; for example, a step of 100 advances 0.001
            // KP, so KP 0 to 0.002 gives three positions.
            long kpStartI = (long)Math.Round( kpStart * kpScale );
            long kpEndI = (long)Math.Round( kpEnd * kpScale );
            long stepSizeI = (long)Math.Round( step );
            while (kpStartI <= kpEndI)
            {
                double kp = kpStartI / kpScale;
                EVector3D n;
                // Each position comes from projecting the KP onto the geometry and is scaled to
                // centimetres below.
                EVector3D pos = kpToPosition( kp, out n );
                try
                {
                    l.Add( pos * 100 );
                }
                catch (OutOfMemoryException e)
                { // if the profiler creates way to many points ( which it has been known to do ) crashes the program( i.e. Out of memory exception
                    // and NOT out of memory exception )
                    ECrashLog.writeLogLine( e.ToString() );
                    // An out-of-memory failure while adding returns the points collected so far.
                    return l;
                }

                kpStartI += stepSizeI;
            }
            return l;
        }

        private void onActivate()
        {
            // Makes this line the active KP provider, which also makes IsBold true for it.
            GetDataModel().SetKpProvider( this );
        }

        ///<summary> A little test, which doesn't really test anything...Was used at a time to measure the runline </summary>
        private void testDOL()
        {
            // min and max start at the opposite extremes so that the first DOL sets both.
            double min = 1E300;
            double max = -1E300;

            // Sweeps 10000 positions over a half circle of radius 100 around a fixed point and
            // plots each DOL in millimetres against the sweep angle.
            int steps = 10000;
            List<EVector2D> vl = new List<EVector2D>();
            for (int i = 0; i < steps; i++)
            {
                double angleDEG = 180.0 * i / ( steps - 1 );
                EVector2D v = new EVector2D(100, 0);
                v.rotateDEG( angleDEG );
                EVector2D pos = new EVector2D(500100, 6000000);
                v.y *= -1; // gettin from "down to up" to "up to down"
                EVector2D p2 = pos + v;

                OrthogonalProjection op = _rln.PositionToKp( p2 );
                if (op != null)
                {
                    double dL = op.DOL;
                    if (dL < -1)
                    {
                        // Negative DOL retries the same index; if every point at some index has
                        // DOL below -1, the loop never ends.
                        i--;
                        continue;
                    }
                    if (dL > max)
                        max = dL;
                    if (dL < min)
                        min = dL;
                    // DOL is stored times 1000, metres to millimetres, to match the Y axis label.
                    vl.Add( new EVector2D( angleDEG, dL * 1000 ) );
                }
            }

            min *= 1000;
            max *= 1000;

            GraphPainter.GraphLine gl = new GraphPainter.GraphLine( vl );
            gl.drawType = GraphPainter.GraphLine.DrawType.Line;

            NMGraphWindow gw = new NMGraphWindow( this, "DOL Check" );
            gw.painter.addLine( gl );
            gw.painter.YLabel = "DOL [mm]";
            gw.painter.XLabel = "Angle along arc [deg]";
            gw.painter.xNumberFormat = new GraphPainter.defaultNumberFormatter();
            gw.Show( GlobalSingleton.MF );
        }

        ///<summary> File used by kp2position test </summary>
        private void onMakePosition2KpTestFile()
        {
            var Extension = ".kptest.txt";
            // The output path is the container's file path with .kptest.txt appended.
            string fileName = getParent<NMRunlineContainer>().selFileInfo.filepath + Extension;
            StreamWriter sw = EFile.writeFile( fileName );
            Random r = new Random();
            var sb = new System.Text.StringBuilder( 500 );
            double startKP = StartKP;
            double endKP = EndKP;
            List<double> values = Alvetro.Utils.EUtil.GetUserDoubles( "Define the cloud", "Position2KP test", "Corridor Width|Number of Points", "position2kptest" );
            if (values == null)
                return;
            // Corridor width in metres and the point count both come from the prompt.
            double cWidth = values[0]; //m
            int n = (int)values[1]; //howmnay points

            sw.WriteLine( "East, North, KP, DOL" );
            for (int i = 0; i < n; i++)
            {
                // n must be at least 2 or this divides by zero.
                double kp = startKP + i * ( endKP - startKP ) / ( n - 1 );
                // Sample KPs run evenly from StartKP to EndKP inclusive; for example, n = 3 gives
                // the start, the middle and the end.
                EVector3D l = _rln.KpToPosition( kp, new EVector2D( 0.0, 0.0 ) ).ProjectedPoint;
                // Each axis gets an offset in [-0.5, 0.5) times the width, so with a width of 20 m
                // a point lands up to 10 m from the line point in both E and N.
                double dir1 = r.NextDouble() - 0.5;
                double dir2 = r.NextDouble() - 0.5;
                double xxx = l.x + cWidth * dir1;
                double yyy = l.y + cWidth * dir2;
                xxx = Math.Round( xxx, 3 );
                yyy = Math.Round( yyy, 3 );
                // The rounded point is projected back, and its KP and DOL are written with the
                // point as one CSV row.
                var orth = _rln.PositionToKp( new EVector2D( xxx, yyy ) );
                sb.Append( xxx.ToString( "F3", System.Globalization.CultureInfo.InvariantCulture ) );
                sb.Append( ", " );
                sb.Append( yyy.ToString( "F3", System.Globalization.CultureInfo.InvariantCulture ) );
                sb.Append( ", " );
                sb.Append( orth.KP.ToString( "F5", System.Globalization.CultureInfo.InvariantCulture ) );
                sb.Append( ", " );
                sb.Append( orth.DOL.ToString( "F3", System.Globalization.CultureInfo.InvariantCulture ) );
                sw.WriteLine( sb.ToString() );
                sb.Clear();
            }

            sw.Close();

            EUtil.showFileReadyMessage( fileName );
        }

        private void fixKpDiscontinuities()
        {
            List<EVector3D> poi = new List<EVector3D>();
            List<ParamPoint3D> pois = this._poiList.ToList();

            for (int i = 0; i < pois.Count; i++)
            {
                poi.Add( new EVector3D( pois[i] ) );
            }
        }

        ///<summary>
        /// Calculates a cross volume followed by adding it to the project
        ///</summary>
        private void wCreateCrossVolume( object obj, progressCallback cb )
        {
            XPVolumeWindow xVW = (XPVolumeWindow)obj;
            // The volume is computed in this command, with progress reported to cb; only adding it
            // to the project goes through MF_Invoke.
            CalculateXPVolume cc = new CalculateXPVolume( xVW.selectedSurveys, xVW.m_dStartKP, xVW.m_dEndKP, xVW.m_dDeltaKP, xVW.m_dWidth, xVW.m_dTolerance, this, cb );
            GlobalSingleton.MF_Invoke( () => { cc.addToProject(); } );
        }

        ///<summary>
        /// Calculates a cross volume from a db survey
        ///</summary>
        public void onCalculateCrossProfileVolume()
        {
            // Stops here when the volume calculation feature is not available.
            if (!DataModel.CheckProgramFeature( true, DataModel.programFeatures.VolumeCalculation ))
                return;
            // At least one DB survey is required, although the window is then given every
            // BaseSurvey.
            if (GetDataModel().getSelectables<DBSurvey>().Count == 0)
            {
                EMessageBox.Show( "NaviModel need a DB Survey to calculate the Cross profile volume", "Need a DB Survey" );
                return;
            }
            XPVolumeWindow cc = new XPVolumeWindow( GetDataModel().getSelectables<BaseSurvey>(), this );
            // The calculation is queued as a named command with the window as its argument, which
            // wCreateCrossVolume casts back.
            if (cc.ShowDialog() == DialogResult.OK)
                GlobalSingleton.CmdManager.Add( "CalculateCrossProfile", wCreateCrossVolume, cc );
        }


    }
}
