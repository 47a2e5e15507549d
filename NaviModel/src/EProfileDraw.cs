/*
 * Holds the data model and drawing helpers behind a profile view. profileDefinition keeps the path
 * as profileSegments with global end points and a local pixel span set by updateLocal, plus the
 * vertical mapping (z_center_cm, z_cm_pr_pixel, h_px) that drawProfileWindow fills before each
 * render. Selectables then call drawPoint and drawPolyline, which project world positions into
 * pixels, draw directly or queue ElementInfo records in m_ElementCollection for later drawing and
 * hit-testing, and add legendInfo entries. legendInfo pairs a name and color with a small symbol
 * for the legend.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static Alvetro.Utils.GraphicsWrapper;

namespace NaviModel
{
    public partial class EProfile
    {
        /// <summary>
        /// Sorting puts entries without a symbol first, then the rest alphabetically, with null
        /// names before named ones.
        /// </summary>
        public class legendInfo : IComparable<legendInfo>
        {
            public Color c;
            public string name;
            private Symbol symbol;

            /// <summary>
            /// Circle and CircleCenteredAtTop share the Circle symbol; None or any unlisted value
            /// gets EmptySymbol, so symbol is never null after construction.
            /// </summary>
            public legendInfo(Color col, string name, profileDefinition.PointSymbol sym )
            {
                c = col;
                this.name = name;
                if( sym == profileDefinition.PointSymbol.Circle )
                    symbol = new Circle();
                if( sym == profileDefinition.PointSymbol.CircleCenteredAtTop)
                    symbol = new Circle();
                if( sym == profileDefinition.PointSymbol.Cross )
                    symbol = new Cross();
                if( sym == profileDefinition.PointSymbol.Point)
                    symbol = new Point();
                if( sym == profileDefinition.PointSymbol.Line)
                    symbol = new Line();
                if( sym == profileDefinition.PointSymbol.Flag)
                    symbol = new Flag();
                if( sym == profileDefinition.PointSymbol.Triangle)
                    symbol = new Triangle();
                if( sym == profileDefinition.PointSymbol.None)
                    symbol = new EmptySymbol();
                if( symbol == null )
                    symbol = new EmptySymbol();
            }

            /// <summary>
            /// Two symbol-less entries compare equal whatever their names, so their relative order
            /// is left to the sort.
            /// </summary>
            public int CompareTo( legendInfo other )
            {
                if( other == null )
                    return 1;
                if( symbol is EmptySymbol && other.symbol is EmptySymbol )
                    return 0;
                if( symbol is EmptySymbol )
                    return -1;
                if( other.symbol is EmptySymbol )
                    return 1;
                if( name == null )
                    return -1;
                if( other.name == null )
                    return 1;
                return name.CompareTo( other.name );
            }

            /// <summary>
            /// Width is the text width plus the symbol slot (10 px, or 0 without a symbol); height
            /// is the text height.
            /// </summary>
            internal EVector2D getSize_px( GraphicsWrapper g, GraphicsFont font )
            {
                EVector2D size = g.MeasureString( name, font );
                size.x = size.x + symbol.getw();
                return size;
            }

            /// <summary>
            /// x is the right edge: the text is right-aligned to end at x - w and the symbol is
            /// centred in the w-wide slot after it, at half the text height. Symbol-less entries
            /// use the inverse of the background color for contrast, the others gray. Returns the
            /// text height so callers can stack entries.
            /// </summary>
            internal double draw( GraphicsWrapper g, GraphicsFont font, double x, double y, Color backgroundColor )
            {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Far;
                double w = symbol.getw();
                Color textColor = symbol is EmptySymbol ? Alvetro.Utils.Extensions.Inverse( backgroundColor ) : Color.Gray;
                g.DrawString( name, font, g.CreateBrush( textColor ), x - w, y, sf );
                EVector2D size = g.MeasureString( name, font );
                symbol.draw( g, c, x - w * 0.5, y + size.y * 0.5 );
                return size.y;
            }

            /// <summary>
            /// getw is the slot width in pixels reserved to the right of the text; the base draws
            /// nothing and reserves nothing.
            /// </summary>
            private class Symbol
            {
                public virtual int getw()
                {
                    return 0;
                }

                public virtual void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                }
            }
            private class EmptySymbol : Symbol
            {

            }
            private class Circle : Symbol
            {
                public override int getw()
                {
                    return 10;
                }
                public override void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                    GraphicsPen pen = g.CreatePen( c );
                    pen.Width = 2;
                    g.DrawEllipse( pen, centerx - 4, centery - 4, 8, 8 );
                }
            }
            private class Cross : Symbol
            {
                public override int getw()
                {
                    return 10;
                }
                public override void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                    GraphicsPen pen = g.CreatePen( c );
                    pen.Width = 2;
                    g.DrawLine( pen, centerx - 4, centery - 4, centerx + 4, centery + 4 );
                    g.DrawLine( pen, centerx - 4, centery + 4, centerx + 4, centery - 4 );
                }
            }
            private class Point : Symbol
            {
                public override int getw()
                {
                    return 10;
                }
                public override void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                    GraphicsPen pen = g.CreatePen( c );
                    pen.Width = 4;
                    g.DrawLine( pen, centerx - 2, centery, centerx + 2, centery );
                }
            }
            private class Line : Symbol
            {
                public override int getw()
                {
                    return 10;
                }
                public override void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                    GraphicsPen pen = g.CreatePen( c );
                    pen.Width = 3;
                    g.DrawLine( pen, centerx - 4, centery, centerx + 4, centery );
                }
            }
            /// <summary>
            /// An X shifted 3 px down with a vertical stem from 6 px above the centre to 3 px below
            /// it, echoing the flag shape drawPoint draws.
            /// </summary>
            private class Flag : Symbol
            {
                public override int getw()
                {
                    return 10;
                }
                public override void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                    GraphicsPen pen = g.CreatePen( c );
                    pen.Width = 2;
                    double dl = 3.0;
                    double d2 = 3;
                    g.DrawLine( pen, centerx - dl, centery - dl + d2, centerx + dl, centery + dl + d2 );
                    g.DrawLine( pen, centerx - dl, centery + dl + d2, centerx + dl, centery - dl + d2 );
                    g.DrawLine( pen, centerx, centery - dl - d2, centerx, centery + dl );
                }
            }

            /// <summary>
            /// Apex 5 px above the centre and base 5 px below, drawn as three separate lines.
            /// </summary>
            private class Triangle : Symbol
            {
                public override int getw()
                {
                    return 10;
                }
                public override void draw( GraphicsWrapper g, Color c, double centerx, double centery )
                {
                    GraphicsPen pen = g.CreatePen( c );
                    pen.Width = 2;
                    double size = 5;
                    g.DrawLine( pen, centerx, centery - size, centerx + size, centery + size );
                    g.DrawLine( pen, centerx - size, centery + size, centerx + size, centery + size );
                    g.DrawLine( pen, centerx - size, centery + size, centerx, centery - size );
                }
            }
        }

        /// <summary>
        /// One drawn, hit-testable item: owner, pixel centre, pen, and an ellipse size that
        /// OnMouseClick also uses as a hit box; index is the point index within the owner's line.
        /// drawProfileWindow replaces the whole list on each render.
        /// </summary>
        public class ElementInfo
        {
            public ENMSelectable sel;
            public double x_px;
            public double y_px;
            public GraphicsPen pen;
            public double ellipsew_px;
            public double ellipseh_px;
            public int index;
            public bool blackoutline;
            public profileDefinition.PointSymbol symbol;
        }

        /// <summary>
        /// State shared between EProfile and the selectables that draw into it: path data from
        /// createSegments, the per-render view mapping from drawProfileWindow, and per-render
        /// element and legend lists.
        /// </summary>
        public class profileDefinition
        {
            public profileDefinition( EProfile p )
            {
                parent = p;
            }
            public EProfile parent;

            public List<EVector3D> points;
            public double smin;
            public double smax;
            public List<double> vdal_cm;
            /// <summary>
            /// Path length in cm taken from the last cumulative distance; fewer than two entries
            /// means no usable path and gives 0.
            /// </summary>
            public double profileWidth_cm {
                get {
                    if( vdal_cm == null || vdal_cm.Count < 2 )
                    {
                        return 0;
                    }
                    return vdal_cm[vdal_cm.Count-1];
                }
            }
            
            public List<profileSegment> segments = new List<profileSegment>();

            public List<legendInfo> m_LegendCollection = new List<legendInfo>();

            public ExportPDFOptions ProfileOptions = new ExportPDFOptions();

            /// <summary>
            /// Sets the profile options.
            /// </summary>
            /// <param name="options">The options.</param>
            public void SetProfileOptions( ExportPDFOptions options )
            {
                ProfileOptions = options;
            }
            
            public List<ElementInfo> m_ElementCollection = new List<ElementInfo>();

            /// <summary>
            /// One DTMZCache per client object, kept for the life of this definition.
            /// </summary>
            Dictionary<object, DTMZCache> objectCache = new Dictionary<object, DTMZCache>();

            public double pointsCenterz_cm;
            public double z_center_cm;
            public double z_height_cm;
            /// <summary>
            /// cm per vertical pixel; drawProfileWindow makes it negative when positive-up is on,
            /// which flips globalZtoLocalY so higher z lands on a smaller pixel row.
            /// </summary>
            public double z_cm_pr_pixel;
            public double x_cm_pr_pixel;

            public bool allowDiskAccess;

            public bool cleanAllAfterUse;

            /// <summary>
            /// returns DTM cache for client object. 
            /// </summary>
            /// <param name="clientObject"></param>
            /// <returns></returns>
            public DTMZCache getCacheObject( object clientObject )
            {
                // Creates the cache on the first request for a client object and returns that same
                // instance afterwards; keys use the object's own equality.
                DTMZCache cache = null;
                if( objectCache.TryGetValue( clientObject, out cache ) )
                {
                    return cache;
                }
                cache = new DTMZCache();
                objectCache.Add( clientObject, cache );
                return cache;
            }

            public double h_px;

            

            public bool isOfType( System.Type t )
            {
                // Exact type match only; a parent whose type derives from t gives false.
                return (parent).GetType() == t;
            }
            public void addLegend( legendInfo inf )
            {
                m_LegendCollection.Add( inf );
            }
            public void addLegend( Color col, string text, PointSymbol symbol )
            {
                // Null or empty text adds nothing, so an unset legendTitle produces no legend
                // line.
                if( string.IsNullOrEmpty( text ) )
                    return;
                addLegend( new legendInfo( col, text, symbol ) );
            }

            internal ERect getGlobalCoords( profileSegment segment )
            {
                // Rectangle centred at the segment midpoint, as long as the segment, as wide as
                // the corridor (m_thickness converted from meters to cm) and rotated to the
                // segment's heading.
                EVector2D dir = segment.globalEnd - segment.globalBegin;
                ERect rect = new ERect( segment.globalBegin + dir * 0.5, dir.Length, parent.m_thickness*100, dir.anglexDEG() );
                return rect;
            }

            /// <summary>
            /// Projects global coordinates to local profile coordinates
            /// </summary>
            /// <param name="E"></param>
            /// <param name="N"></param>
            /// <param name="Z"></param>
            /// <param name="segment"></param>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public bool globalToLocalCoordinate( double E, double N, double Z, profileSegment segment, out double x, out double y )
            {
                // Projects (E, N) onto the segment direction to get a fraction along it and
                // interpolates the local pixel x; y is Z's offset from the bottom of the visible
                // band in pixels. Positions past the segment ends extrapolate, and the method
                // always returns true.
                var v = new EVector2D( E, N );
                var dist = segment.dir.dot( v - segment.globalBegin ) / segment.length;
                x = dist * (segment.localXend - segment.localXbegin) + segment.localXbegin;
                y = (Z - z_center_cm + z_height_cm * 0.5)/ z_cm_pr_pixel;
                return true;
            }

            /// <summary>
            /// Draws a point in the profile.
            /// </summary>
            public EVector2D drawPoint( GraphicsWrapper g, EVector3D pos_m, string label, PointSymbol symbol, int symbolSize_px, Color drawColor, bool drawOutline = true , ENMSelectable pointowner = null)
            {
                // Returns null and draws nothing when the position is not within the corridor of
                // any segment. Crosses are not drawn here but queued as ElementInfo for
                // drawProfileElements, which also makes them clickable; circles get an optional 5
                // px black outline under a 3 px colored ring, points a filled square 2·d wide,
                // flags an X with a 40 px stem upward. A label is centred above the point, 1.5
                // text heights up.
                double x_px = double.MaxValue;
                double y_px = double.MaxValue;
                if( !getPixelPosition( pos_m, ref x_px, ref y_px ) )
                    return null;
                GraphicsPen pen = g.CreatePen( Color.Black );
                pen.Width = 5.0;
                GraphicsPen pen2 = g.CreatePen( drawColor );
                pen2.Width = 3.0;
                int d = symbolSize_px;
                if( symbol == PointSymbol.Cross )
                {
                    var ei = new ElementInfo();
                    ei.sel = pointowner;
                    ei.x_px = x_px;
                    ei.y_px = y_px;
                    ei.pen = pen2;
                    ei.ellipsew_px = symbolSize_px;
                    ei.ellipseh_px = symbolSize_px;
                    ei.index = 0;
                    ei.symbol = PointSymbol.Cross;
                    ei.blackoutline = drawOutline;

                    m_ElementCollection.Add( ei );
                }
                else if( symbol == PointSymbol.Circle )
                {
                    if( drawOutline )
                        g.DrawEllipse( pen, x_px - d*0.5, y_px - d*0.5, d, d );
                    g.DrawEllipse( pen2, x_px - d*0.5, y_px - d*0.5 , d, d );
                }
                else if (symbol == PointSymbol.Point)
                {
                    var brush = g.CreateBrush(drawColor);
                    g.FillRectangle(brush, x_px - d, y_px - d, d * 2, d * 2);
                }
                else if( symbol == PointSymbol.Flag )
                {
                    double dx = 8;
                    double dy = 8;
                    g.DrawLine( pen2, x_px - dx, y_px - dy, x_px + dx, y_px + dy );
                    g.DrawLine( pen2, x_px - dx, y_px + dy, x_px + dx, y_px - dy );
                    g.DrawLine( pen2, x_px, y_px, x_px, y_px - 40 );
                }
                //draw label
                if (!string.IsNullOrEmpty(label))
                {
                    var font = g.CreateFont("Helvetica", 10);
                    var b = g.CreateBrush(pen2.Color);
                    EVector2D s = g.MeasureString(label, font);
                    g.DrawString(label, font, b, x_px - s.x * 0.5, y_px - s.y * 1.5);
                }
                return new EVector2D( x_px, y_px );
            }

            /// <summary>
            /// Draw a polyline in the display.
            /// </summary>
            public void drawPolyline(ENMSelectable owner, GraphicsWrapper g, EPolyline3D line, string name, PointSymbol symbol, bool paintprojected = false)
            {
                // Any exception while drawing is swallowed so one failing line does not stop the
                // render; paintprojected additionally draws the line's pieces that run inside the
                // corridor.
                try
                {
                    drawPolyline_2(owner, g, line, name, symbol);
                    if (paintprojected)
                        draw3(g, line);
                }
                catch (Exception e)
                { }
            }

            private void draw3( GraphicsWrapper g, EPolyline3D line )
            {
                // Draws polyline pieces lying inside the corridor as lines along each segment;
                // point coordinates are scaled by d before being compared with segment
                // coordinates. e and f are the perpendicular offsets of a piece's ends from the
                // segment line, and both must be under half the corridor thickness. t0 and t1 are
                // positions along the segment as fractions; pieces entirely before 0 or beyond 1
                // are skipped, the rest are clipped to [0, 1].
                double d = 100.0 * line.m_dPointsResolution_m;
                GraphicsPen pen = g.CreatePen( Color.Red );
                pen.Width = 2;
                EVector2D e3 = new EVector2D();
                EVector2D e4 = new EVector2D();
                double profileHalfThickness = 100.0 * parent.m_thickness * 0.5;

                for( int j = 0; j < segments.Count; j++ )
                {
                    var segment = segments[j];
                    var p = new EVector2D( segment.globalBegin );
                    EVector2D dir = segment.globalEnd - segment.globalBegin;
                    double l = dir.Length;
                    dir.scale( 1 / l );
                    EVector2D e15 = dir.hat();

                    for( int k = 1; k < line.m_vPoints.Count; k++ )
                    {
                        EVector3D pi = line.m_vPoints[k - 1];
                        EVector3D piplus = line.m_vPoints[k];

                        e4.x = pi.x * d;
                        e4.y = pi.y * d;
                        e3.x = piplus.x * d;
                        e3.y = piplus.y * d;

                        double e = e15.dot( e4 - p );
                        double f = e15.dot( e3 - p );
                        bool c1 = System.Math.Abs( e ) < profileHalfThickness;
                        bool c2 = System.Math.Abs( f ) < profileHalfThickness;
                        if( c1 && c2 )
                        {
                            double t0 = dir.dot( e4 - p ) / l;
                            double t1 = dir.dot( e3 - p ) / l;
                            bool e11 = t0 > 1;
                            bool e12 = t1 > 1;
                            bool e9 = t0 < 0;
                            bool e10 = t1 < 0;

                            if( !( (e9 && e10) || (e11 && e12) ) )
                            {
                                // e13_big and fa start as the piece fractions where t reaches 0
                                // and 1; after clipping they hold the piece fractions at the drawn
                                // start and end, used to interpolate z. Example: t0 = -0.5 and t1
                                // = 0.5 give a start fraction 0.5 (t0 clipped to 0) and an end
                                // fraction 1.
                                double e13_big = (0-t0) / (t1 - t0); // t0+e13*(t1-t0) = 0
                                double fa = (1-t0)/ (t1 - t0);   // t0+fa_big*(t1-t0) = 1                  
                                double s0 = e13_big;
                                if( e9 )
                                {
                                    t0 = 0;
                                }
                                else if( e11 )
                                {
                                    t0 = 1;
                                    e13_big = fa;
                                }
                                else
                                    e13_big = 0;
                                if( e12 )
                                {
                                    t1 = 1;
                                }
                                else if( e10 )
                                {
                                    t1 = 0;
                                    fa = s0;
                                }
                                else
                                    fa = 1;
                                double fc = (segment.localXend - segment.localXbegin) * t0 + segment.localXbegin;
                                double ff = (segment.localXend - segment.localXbegin) * t1 + segment.localXbegin;
                                double j1 = globalZtoLocalY( ((piplus.z - pi.z) * e13_big + pi.z)*d);
                                double j2 = globalZtoLocalY( ((piplus.z - pi.z) * fa + pi.z) * d);
                                Color lineColor = Color.FromArgb( line.getColorAtIndex( k ) );
                                pen.Color = lineColor;
                                g.DrawLine( pen, fc, j1, ff, j2 );
                            }
                        }
                    }
                }
            }

            private void drawPolyline_2( ENMSelectable owner, GraphicsWrapper g, EPolyline3D line, string name, PointSymbol symbol )
            {
                // Finds where the polyline crosses each segment's vertical plane and queues an
                // element at every crossing. Null lines, lines without a draw tree or sphere
                // centre, lines with fewer than two points, and names that ProfileOptions skips
                // draw nothing.
                if( line == null ) return;

                var pcdRoot = line.m_DrawRoot;

                List<EVector3D> pts = line.m_vPoints;

                bool drewpoints = false;
                Color drawColor = Color.Black;

                if( pcdRoot == null || pcdRoot.m_Spherecenter_cm == null || pts.Count < 2 )
                    return;

                if( pts == null ) return;

                if( ProfileOptions.SkipLineBasedOnName( name ) )
                    return;

                // d scales the stored point coordinates before they are compared with segment
                // coordinates.
                double d = 100.0 * line.m_dPointsResolution_m;
                GraphicsPen pen = g.CreatePen( Color.White );
                pen.Width = 2;

                EVector2D e1 = new EVector2D();
                EVector2D e2 = new EVector2D();
                foreach( var segment in segments )
                {
                    EVector2D p = new EVector2D( segment.globalBegin );
                    EVector2D dir = segment.globalEnd - segment.globalBegin;
                    EVector3D pc = new EVector3D(p);
                    pc.z = z_center_cm;
                    pc.x += dir.x / 2;
                    pc.y += dir.y / 2;
                    // The search sphere sits at the segment midpoint at z_center_cm, with radius
                    // half the diagonal of the segment's visible window: a 600 cm segment in an
                    // 800 cm high view gives sqrt(300² + 400²) = 500 cm.
                    var r0 = dir.len() * 0.5;
                    var r1 = z_height_cm * 0.5;
                    var rIntersectionWindow = Math.Sqrt(r0 * r0 + r1 * r1);
                    var candidateList = new List<int>();
                    // The draw tree supplies candidate point indices for that sphere; each index k
                    // stands for the piece from k to k + 1, so an index at the last point is
                    // ignored.
                    pcdRoot.CollectCandidates( candidateList, pc, rIntersectionWindow );
                    for( int l = 0; l < candidateList.Count; l++ )
                    {
                        var k = candidateList[l];
                        if( k + 1 < pts.Count )
                        {
                            e1.x = pts[k].x;
                            e1.y = pts[k].y;
                            e2.x = pts[k + 1].x - pts[k].x;
                            e2.y = pts[k + 1].y - pts[k].y;

                            e1.scale( d );
                            e2.scale( d );
                            // a is the cosine of the angle between piece and segment; pieces
                            // within about 10 degrees of the segment's direction are not
                            // intersected.
                            double a = e2.dot( dir ) / (e2.Length * dir.Length);
                            if( a > 0.985 )
                            {

                            }
                            else
                            {
                                // As its use below shows, e7.x is the fraction along the piece and
                                // e7.y the fraction along the segment; both must lie in [0, 1] for
                                // a real crossing.
                                EVector2D e7 = EVector2D.intersect( e1, e2, p, dir );
                                if( e7 == null )
                                    continue;
                                double edx = e7.x;
                                double edy = e7.y;
                                if( k == pts.Count - 2 && Math.Round( edx, 10 ) == 1 ) // Make sure that the end point is always inside, even if within numerical tolerance.
                                {
                                    k = (int)pts.Count - 2;
                                    edx = 1;
                                }
                                if( edx <= 1 && edx >= 0 && edy <= 1 && edy >= 0 )
                                {
                                    double fa = (segment.localXend - segment.localXbegin) * edy + segment.localXbegin;
                                    // a becomes the sine of the crossing angle, which widens the
                                    // ellipse for shallow crossings; a 30 degree crossing gives
                                    // 0.5 and doubles the width.
                                    a = Math.Sin( Math.Acos( a ) );
                                    // ic is whichever end of the piece lies nearer the crossing;
                                    // it selects the color, diameter and symbol.
                                    int ic = k;
                                    if( edx >= 0.5 )
                                        ic++;

                                    int index = line.getColorAtIndex( ic );
                                    double diameter_cm = line.getDiameterAt_cm( ic ) * 0.5;
                                    // The color is stored packed as 0xRRGGBB; a name-based color
                                    // from ProfileOptions overrides it.
                                    drawColor = Color.FromArgb( (index >> 16) & 255, (index >> 8) & 255, index & 255 );

                                    Color? specialColor = ProfileOptions.GetColorFromName( name );
                                    if( specialColor != null )
                                         drawColor = specialColor.Value;

                                    pen.Color = drawColor;
                                    double y_cm = d * (pts[k].z + edx * (pts[k + 1].z - pts[k].z));
                                    y_cm = globalZtoLocalY( y_cm );
                                    // Crossings above or below the view are skipped and produce no
                                    // element.
                                    if( y_cm < 0 || y_cm > g.Height )
                                        continue;


                                    if( (line.getSymbolAtIndexFunc?.Invoke( ic ) ?? EPolyline3D.symbol.none) != EPolyline3D.symbol.none )
                                    {
                                        double numPixelwidth = 0;
                                        double numPixelheigth = 0;
                                        // Height in pixels is half the diameter divided by cm per
                                        // vertical pixel; width is further divided by the crossing
                                        // sine and converted to horizontal pixels. Example:
                                        // diameter 100 cm, 1 cm per pixel both ways, sine 0.5 give
                                        // 50 px and 100 px, doubled for the ellipse.
                                        if( diameter_cm > 0 )
                                        {
                                            numPixelheigth = diameter_cm / z_cm_pr_pixel;
                                            numPixelwidth = numPixelheigth / a * z_cm_pr_pixel / x_cm_pr_pixel;
                                        }
                                        ElementInfo ei = new ElementInfo();
                                        ei.sel = owner;
                                        ei.x_px = fa;
                                        ei.y_px = y_cm;
                                        ei.pen =pen;
                                        ei.ellipsew_px = numPixelwidth * 2;
                                        ei.ellipseh_px = numPixelheigth*2;
                                        ei.index = ic;
                                        ei.symbol = symbol;
                                        m_ElementCollection.Add( ei );
                                    }
                                    drewpoints = true;
                                }
                            }
                        }
                    }
                }

                // One legend entry per line that crossed the profile, in the color of the last
                // crossing found.
                if( drewpoints )
                {
                    m_LegendCollection.Add( new legendInfo( drawColor, name, symbol ) );
                }
            }

            public bool drawDTM()
            {
                return (parent).profile.ProfileOptions.m_Draw_01_DTM;
            }
            public bool drawRawPoints()
            {
                return (parent).profile.ProfileOptions.m_Draw_02_Points;
            }

            public bool drawDeleted()
            {
                return (parent).m_drawDeleted;
            }

            /// <summary>
            /// Maps a height in cm to a pixel row with z_center_cm at mid-height: centre 1000, 2 cm
            /// per pixel and 400 px height put z 1100 at row 250, or at row 150 when the factor is
            /// negative for positive-up. LocalYtoGlobalZ is its exact inverse.
            /// </summary>
            public double globalZtoLocalY( double z_cm )
            {
                return (z_cm - z_center_cm) / z_cm_pr_pixel + h_px * 0.5;
            }
            public double LocalYtoGlobalZ( double y_px )
            {
                return (y_px - h_px * 0.5)*z_cm_pr_pixel + z_center_cm;
            }

            public double GetDistanceToProfile_m( EVector3D pos_m )
            {
                // Distance in meters from a position given in meters to the vertical plane through
                // each segment's line; the plane runs beyond the segment ends and z plays no part.
                // Magnitudes pick the closest, but the value is returned as DistanceToPoint gave
                // it. Missing segments or an exception give double.MaxValue.
                try
                {
                    if( segments == null) return double.MaxValue;

                    double px = pos_m.x;
                    double py = pos_m.y;
                    double pz = pos_m.z;
                    var calcPoint = new EVector3D( new EVector2D( px * 100.0, py * 100.0 ), pz );
                    double mindist = double.MaxValue;
                    foreach (var seg in segments.Where(x => x != null && x.globalBegin != null && x.globalEnd != null))
                    {
                        var pos1 = new EVector3D( seg.globalBegin.x, seg.globalBegin.y, z_center_cm );
                        EVector2D dif = seg.globalEnd - seg.globalBegin;
                        var zdir = new EVector3D( dif.hat(), 0 );
                        EPlane plane = new EPlane( pos1, zdir );
                        double dist_m = plane.DistanceToPoint( calcPoint ) * 0.01;
                        if( Math.Abs( dist_m ) < Math.Abs( mindist ) )
                            mindist = dist_m;
                    }
                    return mindist;
                }
                catch (Exception e)
                { }
                return double.MaxValue;
            }

            internal void updateLocal( double viewWidth_px )
            {
                // Spreads the view width over the path in proportion to cumulative distance;
                // segment i spans vdal_cm[i] to vdal_cm[i + 1], so vdal_cm needs one entry more
                // than there are segments. Example: 800 px with distances 0, 300, 1000 gives spans
                // 0–240 and 240–800.
                if( segments == null )
                    return;
                if( vdal_cm == null )
                    return;
                double localwidth_px = viewWidth_px / vdal_cm[vdal_cm.Count - 1];
                for( int i = 0 ; i < segments.Count ; i++ )
                {
                    segments[i].localXbegin = localwidth_px * vdal_cm[i];
                    segments[i].localXend = localwidth_px * vdal_cm[i + 1];
                }
            }




            public void GetPixelPositionInProfiler( EVector3D pos_m, out double x_px, out double y_px, profileSegment segment, double maxDist_cm = 10.0 )
            {
                // Single-segment form of getPixelPosition_risky: on success x_px and y_px are set,
                // otherwise both stay -1. The point must be within maxDist_cm of the segment's
                // plane, and its projection must fall within the segment's length.
                x_px = -1.0;
                y_px = -1.0;
                double distToClosestSegment = double.MaxValue;
                double px = pos_m.x;
                double py = pos_m.y;
                double pz = pos_m.z;
                EVector2D cpos = new EVector2D( px * 100.0, py * 100.0 );
                EVector3D calcPoint = new EVector3D( cpos, pz );
                EVector3D p1 = new EVector3D( segment.globalBegin.x, segment.globalBegin.y, z_center_cm );
                EVector2D dif = segment.globalEnd - segment.globalBegin;
                double distToPlane = Math.Abs( new EPlane( p1, new EVector3D( dif.hat(), 0 ) ).DistanceToPoint( calcPoint ) );
                if( distToPlane > Math.Abs( distToClosestSegment ) )
                    return;
                if( distToPlane > maxDist_cm )
                {
                    return;
                }
                double lenAlongPlane_cm = new EPlane( p1, new EVector3D( dif, 0 ) ).DistanceToPoint( calcPoint );
                if( lenAlongPlane_cm < 0 )
                {
                    return;
                }
                double seglen = segment.len();
                if( lenAlongPlane_cm > seglen )
                {
                    return;
                }
                double percentAlongPlane = lenAlongPlane_cm / seglen;
                distToClosestSegment = distToPlane;
                x_px = percentAlongPlane * (segment.localXend - segment.localXbegin) + segment.localXbegin;
                y_px = globalZtoLocalY( pz * 100 );
                
                if(  distToClosestSegment == double.MaxValue )
                {
                    var dist = segment.globalEnd.Distance(cpos);
                    if (dist < maxDist_cm && dist < distToClosestSegment)
                    {
                        distToClosestSegment = dist;
                        x_px = segment.localXend;
                        y_px = globalZtoLocalY(pz * 100);
                    }
                    
                }
                return;
            }

            public bool getPixelPosition( EVector3D pos_m, ref double x_px, ref double y_px )
            {
                // Null positions and any exception count as not found.
                try
                {
                    if( pos_m == null )
                        return false;
                    return getPixelPosition_risky( pos_m, ref x_px, ref y_px );
                }
                catch( Exception e ) { }
                return false;
            }
            
            private bool getPixelPosition_risky( EVector3D pos_m, ref double x_px, ref double y_px )
            {
                // Tests every segment: the point must lie within the corridor of its plane
                // (m_thickness in cm, or 500 cm without a parent) and project within its length,
                // and the closest such plane wins, so qualifying distances of 4 cm and 2 cm pick
                // the second. If none qualifies, a segment end point within that distance is used,
                // placing the point at that segment's local end. Returns whether any position was
                // found.
                double maxDist_cm = parent == null ? 500 : parent.m_thickness * 100.0;
                double distToClosestSegment = double.MaxValue;
                double px = pos_m.x;
                double py = pos_m.y;
                double pz = pos_m.z;
                EVector2D cpos = new EVector2D( px * 100.0, py * 100.0 );
                EVector3D calcPoint = new EVector3D( cpos, pz );
                foreach (var seg in segments)
                {
                    EVector3D p1 = new EVector3D(seg.globalBegin.x, seg.globalBegin.y, z_center_cm);
                    EVector2D dif = seg.globalEnd - seg.globalBegin;
                    double distToPlane = Math.Abs(new EPlane(p1, new EVector3D(dif.hat(), 0)).DistanceToPoint(calcPoint));
                    if (distToPlane > Math.Abs(distToClosestSegment))
                        continue;
                    if (distToPlane > maxDist_cm)
                    {
                        continue;
                    }
                    double lenAlongPlane_cm = new EPlane(p1, new EVector3D(dif, 0)).DistanceToPoint(calcPoint);
                    if (lenAlongPlane_cm < 0 )
                    {
                        continue;
                    }
                    double seglen = seg.len();
                    if (lenAlongPlane_cm > seglen)
                    {                        
                        continue;
                    }
                    double percentAlongPlane = lenAlongPlane_cm / seglen;
                    distToClosestSegment = distToPlane;
                    x_px = percentAlongPlane * (seg.localXend - seg.localXbegin) + seg.localXbegin;
                    y_px = globalZtoLocalY( pz * 100 );
                }

                if (distToClosestSegment == double.MaxValue)
                {
                    foreach (var seg in segments)
                    {
                        var dist = seg.globalEnd.Distance(cpos);
                        if (dist < maxDist_cm && dist < distToClosestSegment)
                        {
                            distToClosestSegment = dist;
                            x_px = seg.localXend;
                            y_px = globalZtoLocalY(pz * 100);
                        }
                    }
                }

                return( distToClosestSegment != double.MaxValue);
            }

            public enum PointSymbol
            {
                None, Cross, Circle, Flag, Line, Point, Triangle,
                CircleCenteredAtTop
            }

            
        }

        /// <summary>
        /// A path piece in global horizontal coordinates with its local pixel span; dir (unit
        /// direction) and length are fixed at construction, while localXbegin and localXend change
        /// with each updateLocal.
        /// </summary>
        public class profileSegment
        {
            public EVector2D globalBegin;
            public EVector2D globalEnd;
            public double localXbegin;
            public double localXend;
            public EVector2D dir;
            public double length;

            public profileSegment( EVector3D globalBegin, EVector3D globalEnd )
            {
                this.globalBegin = new EVector2D( globalBegin );
                this.globalEnd = new EVector2D( globalEnd );

                dir = this.globalEnd - this.globalBegin;
                length = dir.len();
                dir = dir.normalize();
            }
            public EVector2D getGlobalPos( double localx )
            {
                // Inverse of the local mapping: a pixel x interpolates linearly between the global
                // ends, and values outside the span extrapolate. Example: span 240–800 with x 520
                // gives the segment midpoint.
                double dx = (localx - localXbegin) / (localXend-localXbegin);
                var p = (globalEnd - globalBegin) * dx + globalBegin;
                return p;
            }

            public double globalZtoLocalY( double z )
            {
                // Identity; the real vertical mapping lives in profileDefinition.globalZtoLocalY.
                return z;
            }

            internal double len()
            {
                return length;
            }
        }
    }
}
