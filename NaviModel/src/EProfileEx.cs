/*
 * Draws the profile window's layers and the profile's 3D parts, all working from the shared
 * profile definition. DrawGL rebuilds the segments only when the path, zoom, centre or station
 * range changes, draws the cut line and asks the window to repaint. The 2D helpers read state
 * filled in earlier: segment pixel spans, the element and legend lists queued by drawPoint and
 * drawPolyline, the click list m_CleanPoints, the cursor position and the current mouse mode.
 * Queued elements appear only once drawProfileElements runs over their list.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using static Alvetro.Utils.Extensions;
using static Alvetro.Utils.GlobalUnitScheme;
using static Alvetro.Utils.GraphicsWrapper;

namespace NaviModel
{
    partial class EProfile
    {
        /// <summary>
        /// Draws each segment's pixel edges in yellow, with its index.
        /// </summary>
        private void drawSegmentSides( GraphicsWrapper g, profileDefinition profile )
        {
            var pen = g.CreatePen( Color.Yellow );
            var font = g.CreateFont( "Roboto", 12 );
            var brush = g.CreateBrush( Color.Yellow );
            // The loop reads segments.Count directly, so this needs a non-null segment list.
            for( int i = 0 ; i < profile.segments.Count ; i++ )
            {
                var seg = profile.segments[i];
                g.DrawLine( pen, seg.localXbegin, 0, seg.localXbegin, g.Height );
                g.DrawLine( pen, seg.localXend - 1, 0, seg.localXend - 1, g.Height );
                g.DrawString( i.ToString(), font, brush, seg.localXbegin, 0 );
            }
        }

        private void drawTarget( GraphicsWrapper g )
        {
            // The context menu's "Target" entry toggles this flag through cm_ItemClicked.
            if( false == profile.ProfileOptions.m_bDrawTarget )
                return;
            var pc = GlobalSingleton.getTargetENZ_m();
            // drawPoint only queues a Cross, so the target appears when drawProfileElements runs;
            // if the target is farther from every segment than the thickness, getPixelPosition
            // fails and nothing is queued.
            profile.drawPoint( g, pc, null, profileDefinition.PointSymbol.Cross, 4, GlobalSingleton.getTargetCursorColor(), true );
        }

        /// <summary>
        /// Shows a ghost of the pipe ellipse at the cursor. Its top edge sits on the cursor, not
        /// its centre.
        /// </summary>
        private void drawClickToMovePipeOverlay( GraphicsWrapper g )
        {
            // Only the pipe-only mode shows the ghost; the combined pipe-and-flags mode does not.
            if( currentMouseMode == MouseMode.ClickToMovePipe )
            {
                ElementInfo pipeElement = null;
                // The first pipe element found sets the ghost size, using the box from the last
                // drawing pass.
                foreach( var a in profile.m_ElementCollection )
                {
                    if( a.sel is EPipeLine )
                    {
                        pipeElement = a;
                        break;
                    }
                }
                if( pipeElement != null )
                {
                    if( m_CurrentMousePos != null )
                    {
                        double w = pipeElement.ellipsew_px;
                        double h = pipeElement.ellipseh_px;
                        double x = m_CurrentMousePos.x - w * 0.5;
                        // With y at the cursor, the ghost hangs below it, as CircleCenteredAtTop
                        // symbols do in drawSymbol.
                        double y = m_CurrentMousePos.y;
                        g.DrawEllipse( g.CreatePen( Color.FromArgb( 200, 200, 200 ) ), x, y, w, h );
                    }
                }
            }
        }

        private void drawGrid( GraphicsWrapper g, Color lineColor, Color textColor, double smin, double smax, double ytop, double ybot )
        {
            // The General Settings "Grid" item sets this flag.
            if( !m_bDrawGrid ) return;
            // Grid lines and labels go to the "GRID" layer; the empty setLayer call afterwards
            // leaves it, so later drawing is not put on that layer.
            g.setLayer( "GRID" );

            double xmin = smin;
            double xmax = smax;
            // The top and bottom y values are converted from cm to metres before conversion.
            double ymin = GetZValue( ytop * 0.01 );
            double ymax = GetZValue( ybot * 0.01 );

            // The overload takes the vertical values before the horizontal ones, the reverse of
            // this method's own parameter order.
            drawGrid( g, ymin, ymax, xmin, xmax, lineColor, textColor );
            g.setLayer();
        }

        /// <summary>
        /// Draws queued symbols after the profile contents, so they stay on top.
        /// </summary>
        private void drawProfileElements( GraphicsWrapper g, List<ElementInfo> elementInfoList )
        {
            // Elements draw in list order, so later ones cover earlier ones.
            foreach( var ei in elementInfoList )
            {
                double cx = ei.x_px;
                double cy = ei.y_px;
                // numPixelheigth is diameter_cm / z_cm_pr_pixel, which is negative when
                // z_cm_pr_pixel is negative, so the absolute value keeps the radii positive.
                double rx = Math.Abs( ei.ellipsew_px * 0.5 );
                double ry = Math.Abs( ei.ellipseh_px * 0.5 );

                // Point symbols are drawn at a fixed 4 px size. Their stored box is shrunk to
                // match, which also shrinks their click area.
                if( ei.symbol == profileDefinition.PointSymbol.Point )
                {
                    rx = 2;
                    ry = 2;
                    ei.ellipsew_px = 2.0 * rx;
                    ei.ellipseh_px = 2.0 * ry;
                }

                // drawPoint sets blackoutline from its drawOutline argument; elements from
                // drawPolyline_2 leave it false. The black pen is 2 px wider, so the coloured pass
                // on top leaves a dark rim.
                if( ei.blackoutline )
                {
                    var blackpen = g.CreatePen( Color.Black );
                    blackpen.Width = ei.pen.Width + 2;
                    // rx and ry are passed by ref, so a default that replaces a zero size in this
                    // pass is reused by the coloured pass.
                    drawSymbol( g, ei.symbol, cx, cy, ref rx, ref ry, blackpen );
                }

                // A fresh pen copies the stored pen's colour and width as they are at draw time.
                var pen = g.CreatePen( ei.pen.Color );
                pen.Width = ei.pen.Width;
                drawSymbol( g, ei.symbol, cx, cy, ref rx, ref ry, pen );
            }
        }

        /// <summary>
        /// A zero size falls back to a default size for each symbol; the ref arguments pass that
        /// size back.
        /// </summary>
        private static void drawSymbol( GraphicsWrapper g, profileDefinition.PointSymbol symbol, double cx, double cy, ref double rx, ref double ry, GraphicsWrapper.GraphicsPen pen )
        {
            // The default applies only when both radii are zero; a single zero radius draws a flat
            // ellipse.
            if( symbol == profileDefinition.PointSymbol.Circle )
            {
                if( rx == 0 && ry == 0 )
                {
                    rx = 4;
                    ry = 4;
                }
                g.DrawEllipse( pen, cx - rx, cy - ry, 2.0 * rx, 2.0 * ry );
            }
            else if( symbol == profileDefinition.PointSymbol.CircleCenteredAtTop )
            {
                // With a given size, the ellipse box starts at cy, so its top touches the point:
                // rx = ry = 5 at (100, 50) gives a box from x 95 to 105 and y 50 to 60. The
                // default-size case is centred instead.
                if( rx == 0 && ry == 0 )
                {
                    rx = 4;
                    ry = 4;
                    g.DrawEllipse( pen, cx - rx, cy - ry, 2.0 * rx, 2.0 * ry );
                }
                else
                    g.DrawEllipse( pen, cx - rx, cy , 2.0 * rx, 2.0 * ry );
            }
            else if( symbol == profileDefinition.PointSymbol.Cross )
            {
                if( rx == 0 && ry == 0 )
                {
                    rx = 4;
                    ry = 4;
                }
                g.DrawLine( pen, cx - rx, cy - ry, cx + rx, cy + ry );
                g.DrawLine( pen, cx - rx, cy + ry, cx + rx, cy - ry );
            }
            else if( symbol == profileDefinition.PointSymbol.Flag )
            {
                if( rx == 0 && ry == 0 )
                {
                    rx = 8;
                    ry = 8;
                }
                g.DrawLine( pen, cx - rx, cy - ry, cx + rx, cy + ry );
                g.DrawLine( pen, cx - rx, cy + ry, cx + rx, cy - ry );
                // The staff is a fixed 40 px toward smaller y, whatever the radius.
                g.DrawLine( pen, cx, cy, cx, cy - 40 );
            }
            else if( symbol == profileDefinition.PointSymbol.Triangle )
            {
                if( rx == 0 && ry == 0 )
                {
                    rx = 4;
                    ry = 4;
                }
                // Apex at cy - ry, base along cy + ry.
                g.DrawLine( pen, cx, cy - ry, cx + rx, cy + ry );
                g.DrawLine( pen, cx - rx, cy + ry, cx + rx, cy + ry );
                g.DrawLine( pen, cx - rx, cy + ry, cx, cy - ry );
            }
            else if( symbol == profileDefinition.PointSymbol.Point )
            {
                // The ellipse starts at cy, so it hangs below the centre.
                g.DrawEllipse( pen, cx - rx, cy, 2.0 * rx, 2.0 * ry );
            }
        }

        private void drawLegend( GraphicsWrapper g, Color backgroundColor )
        {
            // The General Settings "Legend" item sets this flag.
            if( !m_bDrawLegend )
                return;
            // Legend rows go to the "LEGEND" layer until setLayer() at the end.
            g.setLayer( "LEGEND" );

            // if the graphics wrapper has a windows graphics object wrapped in it
            // then set high smothnes
            FormGraphicsWrapper fgw = g as FormGraphicsWrapper;

            if( fgw != null)
            {
                fgw.g.InterpolationMode = InterpolationMode.High;
                fgw.g.SmoothingMode = SmoothingMode.HighQuality;
            }
            var font = g.CreateFont( "Arial", 10 );
            // The sort puts the title rows without a symbol first, followed by named entries.
            profile.m_LegendCollection.Sort( ( legendInfo x, legendInfo y ) => { return x.CompareTo( y ); } );

            var legendList = new List<legendInfo>();
            // The sort above reorders profile.m_LegendCollection in place; this copy is what the
            // rows are drawn from.
            legendList.AddRange( profile.m_LegendCollection); 

            // Drawing text reversed (from right edge and back)
            double maxLegendEntryWidth_px = 0;
            double height_all = 0;
            foreach( var legend in legendList )
            {
                // A row's width is its text width plus its symbol column: 10 px, or 0 for rows
                // without a symbol.
                EVector2D legendsize_px = legend.getSize_px( g, font );
                if( legendsize_px.x > maxLegendEntryWidth_px )
                    maxLegendEntryWidth_px = legendsize_px.x;
                height_all += legendsize_px.y;
            }

            // Rows are right-aligned 11 px in from the top-right corner: an 8 px margin plus 3 px
            // padding.
            EVector2D rightUp_px = new EVector2D( g.Width, 0 );
            rightUp_px.x -= 8;
            rightUp_px.y += 8;
            double padding_px = 3;
            rightUp_px.x -= padding_px;
            rightUp_px.y += padding_px;
            // Rows stack downward, each moving down by the text height that legend.draw returns.
            // On a 400 px wide view the text's right edge is x = 389 less the symbol width, so a
            // symbol row ends its text at 379 and centres the symbol at 384.
            double currenty = rightUp_px.y;
            foreach( var legend in legendList )
            {
                currenty += legend.draw( g, font, rightUp_px.x, currenty, backgroundColor );
            }
            g.setLayer();
        }


        /// <summary>
        /// Measure draws a right triangle: the click segment, a horizontal leg and a vertical leg.
        /// Leg lengths are scaled by the pixel sizes to cm, then shown in metres.
        /// </summary>
        private void drawCleaningPolygonPoints( GraphicsWrapper g )
        {
            if( m_CleanPoints.Count == 0 )
                return;
            // Measure uses this colour too, and starting Measure does not change cleanModeAccept,
            // so it keeps the last accept or reject choice.
            Color color = cleanModeAccept ? Color.FromArgb( 0, 255, 0 ) : Color.FromArgb( 255, 0, 0 );
            GraphicsPen pen = g.CreatePen( color );
           
            if (currentMouseMode == MouseMode.Measure)
            {
                // These convert pixel lengths to cm; a negative z scale does not affect the
                // results, because only distances are taken.
                double x2cm = profile.x_cm_pr_pixel;
                double z2cm = profile.z_cm_pr_pixel;

                foreach (var p in m_CleanPoints)
                {
                    // A 3 px cross marks each clicked point.
                    var size = 3;
                    g.DrawLine(pen, p.x - size, p.y - size, p.x + size, p.y + size);
                    g.DrawLine(pen, p.x - size, p.y + size, p.x + size, p.y - size);
                }
                for (int i = 1; i < m_CleanPoints.Count; i++)
                {
                    g.DrawLine(pen, p(m_CleanPoints[i - 1]), p(m_CleanPoints[i]));
                }
                EVector2D p1 = null;
                EVector2D p2 = null;
                // With one point, the far end follows the cursor; with two, the triangle stays
                // fixed until the next click, which clears the list in OnMouseClick.
                if (m_CleanPoints.Count == 1 && m_CurrentMousePos != null)
                {
                    g.DrawLine(pen, p(m_CleanPoints[0]), p(m_CurrentMousePos));
                    p1 = m_CleanPoints[0];
                    p2 = m_CurrentMousePos;
                }
                if (m_CleanPoints.Count == 2)
                {
                    p1 = m_CleanPoints[0];
                    p2 = m_CleanPoints[1];
                }

                if (p1 != null && p2 != null)
                {
                    // The corner point is at the upper of the two points' height and at the lower
                    // one's x.
                    double i0x = p1.y > p2.y ? p1.x : p2.x;
                    double i1x = p1.y > p2.y ? p2.x : p1.x;
                    double i2x = i0x;

                    double i0y = Math.Min(p1.y, p2.y);
                    double i1y = Math.Min(p1.y, p2.y);
                    double i2y = Math.Max(p1.y, p2.y);

                    double zi0x = i0x * x2cm;
                    double zi1x = i1x * x2cm;
                    double zi2x = i2x * x2cm;

                    double zi0y = i0y * z2cm;
                    double zi1y = i1y * z2cm;
                    double zi2y = i2y * z2cm;

                    // i1 is the upper point and i2 the lower one, so these two lines are the
                    // horizontal and vertical legs. For p1 = (100, 50) and p2 = (160, 90), the
                    // corner is (160, 50), the horizontal leg is 60 px and the vertical leg is 40
                    // px.
                    g.DrawLine(pen, i0x, i0y, i1x, i1y);
                    g.DrawLine(pen, i0x, i0y, i2x, i2y);

                    StringFormat formatAB = new StringFormat();
                    StringFormat formatBC = new StringFormat();
                    StringFormat formatCA = new StringFormat();
                    // The alignments depend on which side of the upper point the corner lies, so
                    // the hypotenuse and vertical-leg labels fall on opposite sides; the
                    // horizontal-leg label is centred and sits above its midpoint.
                    formatBC.Alignment = i0x < i1x ? StringAlignment.Near : StringAlignment.Far;
                    formatCA.Alignment = i0x < i1x ? StringAlignment.Far : StringAlignment.Near;
                    formatAB.LineAlignment = StringAlignment.Far;
                    formatAB.Alignment = StringAlignment.Center;
                    formatCA.LineAlignment = StringAlignment.Center;
                    EVector2D p1b1 = new EVector2D(zi0x, zi0y);
                    EVector2D p3b3 = new EVector2D(zi1x, zi1y);
                    EVector2D p2b2 = new EVector2D(zi2x, zi2y);
                    EVector2D p123 = new EVector2D(i0x, i0y);
                    EVector2D p333 = new EVector2D(i1x, i1y);
                    EVector2D p233 = new EVector2D(i2x, i2y);
                    EVector2D middleOfLinePx = (p123 + p333) * 0.5;
                    EVector2D middleOfLinePy = (p333 + p233) * 0.5;
                    EVector2D middleOfLinePz = (p233 + p123) * 0.5;

                    // AB is the horizontal leg, BC the hypotenuse and CA the vertical leg.
                    // Continuing the example at 2 cm per px in x and 1 cm per px in z: AB is 1.2
                    // m, CA is 0.4 m and BC is about 1.265 m, and the angle at 2365 is about
                    // 18.4°.
                    double AB_Dist_m = p1b1.Distance(p3b3) / 100;
                    double BC_Dist_m = p3b3.Distance(p2b2) / 100;
                    double CA_Dist_m = p2b2.Distance(p1b1) / 100;
                    string AB_Text = EUtil.FormatWithXYUnit(AB_Dist_m, true);
                    string BC_Text = EUtil.FormatWithXYUnit(BC_Dist_m, true);
                    string CA_Text = EUtil.FormatWithXYUnit(CA_Dist_m, true);
                    // The angle of the slope from the horizontal leg length and the vertical leg
                    // length.
                    BC_Text = BC_Text + "\n" + new EVector2D(AB_Dist_m,CA_Dist_m).anglexDEG().ToString("F1") + "°";

                    var font = g.CreateFont( "Tahoma", 11 );
                    var brush = g.CreateBrush( m_MeasureToolTextColor );

                    g.DrawString(AB_Text, font, brush, middleOfLinePx.x, middleOfLinePx.y, formatAB);
                    g.DrawString(BC_Text, font, brush, middleOfLinePy.x, middleOfLinePy.y, formatBC);
                    g.DrawString(CA_Text, font, brush, middleOfLinePz.x, middleOfLinePz.y, formatCA);
                }
            }
            // The early return above ensures m_CleanPoints has at least one point, so the closing
            // lines can read entry 0.
            if (currentMouseMode == MouseMode.ModePointCleaning)
            {
                foreach (var p in m_CleanPoints)
                {
                    var size = 3;
                    g.DrawLine(pen, p.x - size, p.y - size, p.x + size, p.y + size);
                    g.DrawLine(pen, p.x - size, p.y + size, p.x + size, p.y - size);
                }
                for (int i = 1; i < m_CleanPoints.Count; i++)
                {
                    g.DrawLine(pen, p(m_CleanPoints[i - 1]), p(m_CleanPoints[i]));
                }

                if (m_CurrentMousePos != null)
                {
                    // Closes the open polygon through the cursor, to preview the area to be
                    // cleaned.
                    g.DrawLine(pen, p(m_CleanPoints[0]), p(m_CurrentMousePos));
                    g.DrawLine(pen, p(m_CleanPoints[m_CleanPoints.Count - 1]), p(m_CurrentMousePos));
                }
            }
        }

        private void drawCursorLine( GraphicsWrapper g )
        {
            if( !m_bDrawCursorLine )
                return;

            if( m_CurrentMousePos == null ) return;

            var pen = g.CreatePen( GlobalSingleton.getMouseCursorColor() );
            pen.Width = 2;
            // The vertical line spans the full graphics height at the cursor's x.
            g.DrawLine( pen, m_CurrentMousePos.x, 0, m_CurrentMousePos.x, g.Height );
            var pos3d = getLogicCursorPos(m_bDrapeArrowToTerrain);
            // Without a position under the cursor, only the vertical line is drawn.
            if (pos3d == null)
                return;
            // The same mapping as globalZtoLocalY, using the graphics height.
            double cz = (pos3d.z - profile.z_center_cm) / profile.z_cm_pr_pixel + g.Height * 0.5;

            // The 8 px square marks the returned position's height, which can differ from the
            // mouse y.
            double rc = 8;
            g.DrawRectangle(pen, m_CurrentMousePos.x-rc*0.5, cz - rc * 0.5, rc, rc);
            var font = g.CreateFont( "Helvetica", 10 );
            var brushText = g.CreateBrush( Color.White );
            var brushBg = g.CreateBrush( Color.FromArgb( 100, 0, 0 ) );
            var penBox = g.CreatePen( Color.Red );
            // The height is stored in cm and converted to metres for display.
            string s = (pos3d.z * 0.01).FormatWithZUnit();
            EVector2D size = g.MeasureString( s, font );
            // The label box sits 4 px right of the cursor and 28 px above the marker; it is filled
            // first, then the text and a red outline are drawn on top.
            EVector2D posText = new EVector2D( m_CurrentMousePos.x + 4, cz - 28 );

            g.FillRectangle( brushBg, posText.x, posText.y, size.x, size.y );
            g.DrawString( s, font, brushText, posText.x, posText.y );
            g.DrawRectangle( penBox, posText.x, posText.y, size.x, size.y );
        }

        /// <summary>
        /// The sign tells the side of the segment's vertical plane the camera is on. The 2D view
        /// always counts as in front.
        /// </summary>
        protected bool cameraInfront( profileSegment seg, GLParameters glp )
        {
            if( profile == null )
                return true;
            if( glp.Camera.Display2D )
                return true;
            // Three corners of the segment's vertical window define its plane; the sign of the
            // result depends on the order of these points, so swapping p2 and p3 would swap front
            // and back.
            EVector3D p1 = new EVector3D( seg.globalBegin.x, seg.globalBegin.y, profile.z_center_cm - profile.z_height_cm * 0.5 );
            EVector3D p2 = new EVector3D( seg.globalEnd.x, seg.globalEnd.y, profile.z_center_cm - profile.z_height_cm * 0.5 );
            EVector3D p3 = new EVector3D( seg.globalBegin.x, seg.globalBegin.y, profile.z_center_cm + profile.z_height_cm * 0.5 );
            EPlane plane = new EPlane( p1, p2, p3 );
            double distance = plane.DistanceToPoint( glp.Camera.PositionENZ_cm );
            return distance < 0;
        }
        /// <summary>
        /// Only calls glColor when the facing side changes, tracked through lastFront across
        /// segments.
        /// </summary>
        private void setColor( GLParameters glp, ref int lastFront, profileSegment seg )
        {
            // The front side is translucent black, or translucent white on a black background; the
            // back side is translucent red. A starting lastFront other than 0 or 1 makes the first
            // segment set its colour.
            if( cameraInfront( seg, glp ) )
            {
                if( lastFront != 1 )
                {
                    lastFront = 1;

                    byte r3 = 0;
                    byte g3 = 0;
                    byte b3 = 0;
                    byte a3 = 80;
                    if( isBlackBackground( glp) )
                    {
                        r3 = 255;
                        b3 = 255;
                        g3 = 255;
                        a3 = 80;                        
                    }

                    eGl.glColor( r3, g3, b3, a3 );
                }
            }
            else
            {
                if( lastFront != 0 )
                {
                    lastFront = 0;
                    eGl.glColor( (byte)255, (byte)0, (byte)0, (byte)80 );
                }
            }
        }
        /// <summary>
        /// Orders segments by their centre's distance from the camera.
        /// </summary>
        private List<profileSegment> getSortedSegments( GLParameters glp )
        {
            var list = new List<profileSegment>( profile.segments.Count );
            var dist = new List<double>( profile.segments.Count );

            for( int i = 0 ; i < profile.segments.Count ; i++ )
            {
                var s = profile.segments[i];
                // Each segment is measured at its plan centre and the view's vertical centre, by
                // squared distance, which keeps the same order as true distance.
                var center = new EVector3D( (s.globalBegin + s.globalEnd) * 0.5, profile.z_center_cm );
                dist.Add( glp.Camera.PositionENZ_cm.SquaredDistance( center ) );
                list.Add( s );
            }

            // As in findNearestElement, the sort leaves the nearest segment first.
            Alvetro.Common.MGeometry.Geometry.Sort( list, dist );
            return list;
        }

        bool isBlackBackground( GLParameters glp )
        {
            return glp.StaticPar.isBlackBackground();
        }
        
        /// <summary>
        /// Rebuilds the segments only when the path, zoom, centre or station range has changed
        /// since the last frame.
        /// </summary>
        public override void DrawGL( GLParameters glp )
        {
            // The path getter replaces these sentinels only when it knows a station range;
            // otherwise createSegments uses 0 to the length.
            double min = double.MinValue;
            double max = double.MinValue;
            var pathPoints = getProfilePath(ref min, ref max);
            // Each frame adds the same five values in the same order; isDirty compares them with
            // the previous frame's values.
            profilePathDirty.begin();
            profilePathDirty.add(pathPoints);
            profilePathDirty.add(m_profileWidth_pct);
            profilePathDirty.add(m_centerpos_pct);
            profilePathDirty.add(min);
            profilePathDirty.add(max);
            if(profilePathDirty.isDirty())
                createSegments(pathPoints, min, max);

            // The cut line is drawn and the 2D window invalidated every frame, even when the
            // segments were not rebuilt.
            drawCutLineOnTerrain( glp );
            frm.Invalidate();
            IsValid = true;
        }

        public override void DrawTransparentGL( GLParameters glp )
        {
            drawArrowAtMousePosition( glp );
            draw3DProfile( glp );
        }

        /// <summary>
        /// The base has no path and returns null, which leaves the profile empty.
        /// </summary>
        public virtual List<EVector3D> getProfilePath( ref double xmin, ref double xmax )
        {
            // Overrides return the path and may set xmin and xmax; any left at double.MinValue
            // make createSegments use 0 to the path length.
            return null;
        }

        /// <summary>
        /// Draw arrow in 3D when cursor is within the profile.
        /// </summary>
        /// <param name="glp"></param>
        private void drawArrowAtMousePosition( GLParameters glp )
        {
            // The same Cursor Line flag as the 2D window, so one menu item controls both.
            if( !m_bDrawCursorLine )
                return;

            var pos = getLogicCursorPos(m_bDrapeArrowToTerrain);
            if (pos == null)
                return;
            var target = glp.Camera.TargetENZ_cm;
            // The camera computes the arrow size for the cursor position.
            double size = glp.Camera.LogicSize_cm(100, pos);
            
            // The matrix and attribute pushes are undone at the end, so the 3 px line width and
            // translation do not reach later drawing.
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit);
            eGl.glColor(GlobalSingleton.getMouseCursorColor());
            eGl.LineWidth(3);
            // Positions are drawn relative to the camera target, so the arrow is moved by its
            // offset from the target.
            eGl.glTranslate(pos.x - target.x, pos.y - target.y, pos.z - target.z);
            glp.DrawArrow(size);
            // The label goes one arrow length below the arrow.
            eGl.glTranslate(0, 0, -size);
            glp.DrawStringPost((pos.z * 0.01).FormatWithZUnit(), 1, 2, false);
            eGl.PopAttributes();
            eGl.PopMatrix();

        }

        public override void Serialize( ESerializer ser )
        {
            base.Serialize( ser );
            // Thickness is stored in metres with a default of 0.1; getPixelPosition_risky uses it
            // as a 10 cm limit and getGlobalCoords as the rectangle width.
            ser.SerializeDouble( ref m_thickness, "Thickness", 0.1 );
        }
        
        /// <summary>
        /// draws the grid in the window
        /// </summary>
        /// <param name="g">The g.</param>
        protected void drawGrid( GraphicsWrapper g, double ytop, double ybot, double xmin, double xmax, Color lineColor, Color textColor )
        {
            var settings = new EUtil.GridSettings();
            settings.lineColor = lineColor;
            settings.textColor = textColor;

            // EUtil.drawGrid takes its arguments in x, y order, which is why they are rearranged
            // here.
            EUtil.drawGrid( g, xmin, ytop, xmax, ybot, settings );
        }

        public void AddCleanPoint( EVector2D point )
        {
            // The point is added whatever the mode; a double click in cleaning mode uses it, and
            // Measure draws it.
            m_CleanPoints.Add( point );
        }
    }
}
