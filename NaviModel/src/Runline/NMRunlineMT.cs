/*
 * Draws the runline in OpenGL: the line itself, a run-in/out leg at each end in the transparent
 * pass, the name, waypoint KP labels, the corridor, and the mouse-projected and calculator points
 * with their KP, DOL and DAL text. Geometry is kept in metres and drawn in centimetres relative to
 * the camera target. SetStartRange and SetEndRange map picked positions to KPs for the surveyed
 * overlay.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviModel.NaviPacStaticObjects;


namespace NaviModel.Runline
{
    public partial class NMRunline : INavigatableStaticObject {
        #region drawing

        ///<summary> Draws the runline, or the edit line while editing, together with its labels, projected point and corridor </summary>
        public override void DrawGL( GLParameters glp )
        {
            base.DrawGL( glp );

            // While editing, only the edit line is drawn.
            if( _editLine != null ) {
                _editLine.DrawGL( glp );
                return;
            }
            if( m_Polyline3D == null )
                return;

            NMRunline kpProvider = GetDataModel().GetKpProvider();

            // Both early returns happen before this push, so each push is matched by the
            // PopAttributes at the end.
            eGl.PushAttributes( eGl.AttributeMask.PolygonBit, eGl.AttributeMask.LineBit );
            eGl.LineWidth( getActualLineWidth() );
            // Waypoint labels are used only when attributes are on and the KP provider asks for
            // them; DrawRunline then turns off the labels along the polyline so the two do not
            // overlap.
            bool drawAttributes = DrawAttributes();
            bool drawAttributesAtWaypoints = false;
            if (drawAttributes && kpProvider != null) {
                drawAttributesAtWaypoints = kpProvider.showKPAtWaypoints;
            }
            var colr = getActualLineColor();

            // The local vessel running this line, if any, decides whether the polyline is drawn
            // inverted.
            var vesselI_am = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>()
               .FirstOrDefault(o => o.Runline == this);
            var surveyedOverlay = _surveyedOverlay;
            // The full polyline gets the current line colour. The partial polyline keeps its
            // per-point colour callback from SurveyedOverlay.SetPoints.
            if (IsCompleted || surveyedOverlay == null || ( surveyedOverlay.StartKPRange - surveyedOverlay.EndKPRange ) == 0)
            {
                m_Polyline3D.SetColor(colr);
                DrawRunline(glp, m_Polyline3D, drawAttributes, drawAttributesAtWaypoints,vesselI_am);
            }
            else
            {
                DrawRunline(glp, PartiallySurveyedPolyline, drawAttributes, drawAttributesAtWaypoints, vesselI_am);
            }
            
            // final drawings
            if (glp.StaticPar.DrawLegend && this == kpProvider)
                glp.AddMessage(GetLabel() + " [%LINE " + (color.ToArgb() & 0xFFFFFF).ToString() + "%]");

            drawProjectedPoint( glp );
            drawCalculatedPoint(glp);
            if (drawAttributes && drawAttributesAtWaypoints)
            {
                drawAttributeLabelsAtWaypoints( glp);
            }
            onDrawName( glp );
            DrawCorridor( glp );

            eGl.PopAttributes();
        }

        void DrawRunline( GLParameters glp, EPolyline3D pp, bool drawAttributes, bool drawAttributesAtWaypoints,Vessel vehicle)
        {
            pp.m_dPointSize_m = pointSize_m;
            pp.m_bDrawAttributeWhenClose = drawAttributeWhenClose;
            pp.m_bDrawAttributeDirection = drawAttributeDirection;
            pp.m_bDrawSegmentsIDs = drawSegmentIDs;
            pp.m_bDrawAttributes = drawAttributes && !drawAttributesAtWaypoints;
            pp.inverted = vehicle!=null && vehicle.InverseRunline;
            pp.DrawGL(glp);
        }

        ///<summary> for transparent elements like our runinout </summary>
        public override void DrawTransparentGL( GLParameters glp )
        {

            base.DrawTransparentGL(glp);

            // The vessel is looked up before the geometry check and is only passed along.
            var v = GlobalSingleton.DataModel?.MyNaviSuitConnectionNode?.getSelectables< Vessel >().FirstOrDefault( o => o.Runline == this );
            if (_rln == null)
                return;

            drawRunInOut( glp, _rln.Start.Coordinate3D, this.RunIn, v );
            drawRunInOut( glp, _rln.End.Coordinate3D, this.RunOut, v );
        }

        ///<summary> Draws a run in/out leg from the runline end to its run in/out point (both in metres) in the line's
        /// colour, with the run in/out style and width. Nothing is drawn while the point is unset (the origin before the
        /// first tick) or equal to the end (no run in/out). The vessel running this line, if any, is drawn along the same
        /// legs, so it changes nothing here. </summary>
        private void drawRunInOut( GLParameters glp, EVector3D end_m, EVector3D runInOut_m, Vessel vehicle )
        {
            if ((object)end_m == null || (object)runInOut_m == null || runInOut_m.Equals( end_m ) || runInOut_m.Equals( new EVector3D() ))
                return;
            eGl.PushAttributes( eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit );
            // EnableBit is pushed so the stipple state is undone on pop; factor 4 stretches each
            // pattern bit over four pixels.
            OpenTK.Graphics.OpenGL.GL.Enable( OpenTK.Graphics.OpenGL.EnableCap.LineStipple );
            OpenTK.Graphics.OpenGL.GL.LineStipple( 4, (ushort)m_DisplayLineStyle );
            glp.DrawLine( end_m * 100, runInOut_m * 100, getActualLineColor(), m_DisplayLineWidth );
            eGl.PopAttributes();
        }

        /// <summary>
        /// pos_cm is converted to metres before projecting. OnTimer notices the new range end and
        /// recolours the line.
        /// </summary>
        public void SetStartRange( EVector3D pos_cm )
        {
            double kp = PositionToKp(pos_cm*0.01);
            _surveyedOverlay.SetStartKP( kp );
        }

        public void SetEndRange( EVector3D pos_cm )
        {
            double kp = PositionToKp( pos_cm * 0.01 );
            _surveyedOverlay.SetEndKP( kp );
        }

        /// <summary>
        /// Draws two offset lines, at −corridorOffset_m and +corridorOffset_m, from the partition
        /// points in centimetres. Each vertex comes from a point and its two neighbours, so the
        /// first and last points get no vertex, and fewer than three points produce empty strips.
        /// </summary>
        private void DrawCorridor( GLParameters glp )
        {
            if (corridorOffset_m <= 0)
                return;
            EVector3D t = glp.Camera.TargetENZ_cm;
            List< EVector2D > points = getPoints().Select( o => {
                return new EVector2D( o ) * 100;
            } ).ToList();

            eGl.BeginLineStrip();
            for (int i = 1; i <= points.Count - 2; i++)
            {
                EVector2D p0 = new EVector2D( points[i - 1] );
                EVector2D p1 = new EVector2D( points[i] );
                EVector2D p2 = new EVector2D( points[i + 1] );
                eGl.glVertex( new EVector3D( Geometry.getParallel( p0, p1, p2, -corridorOffset_m * 100 ) ) - t );
            }
            eGl.End();
            eGl.BeginLineStrip();
            for (int i = 1; i <= points.Count - 2; i++)
            {
                EVector2D p0 = new EVector2D( points[i - 1] );
                EVector2D p1 = new EVector2D( points[i] );
                EVector2D p2 = new EVector2D( points[i + 1] );
                eGl.glVertex( new EVector3D( Geometry.getParallel( p0, p1, p2, +corridorOffset_m * 100 ) ) - t );
            }
            eGl.End();
        }

        /// <summary>
        /// Draws the calculator's position with the KP, DOL and DAL of its projection onto the
        /// runline.
        /// </summary>
        private void drawCalculatedPoint( GLParameters glp )
        {
            if (calc == null || !calc.showCalculatorViewPoint)
                return;
            var targetENZ_cm = glp.Camera.TargetENZ_cm;
            var position_m = calc.position_m;
            var kp = _rln.PositionToKp( new EVector2D( position_m ) );
            DrawProjectedPoint( glp, position_m * 100, targetENZ_cm, kp );
        }

        /// <summary>
        /// Draws a short vertical stick at the first polyline point, sized by the camera, and
        /// writes the name at its top.
        /// </summary>
        private void onDrawName( GLParameters glp )
        {
            if (drawName)
            {
                EVector3D t = glp.Camera.TargetENZ_cm;
                if (!m_Polyline3D.m_vPoints.Any())
                    return;
                EVector3D pt = m_Polyline3D.m_vPoints[0] * 100;
                eGl.PushMatrix();
                eGl.glTranslate( pt.x - t.x, pt.y - t.y, pt.z - t.z );
                double logicalSize = glp.Camera.LogicSize_cm( 20, pt );
                eGl.glColor( (byte)255, (byte)255, (byte)255, (byte)100 ); // white
                double h = logicalSize * glp.Camera.GetUpDirection();
                eGl.BeginLines();
                eGl.glVertex( 0.0f, 0f, 0.0f );
                eGl.glVertex( 0.0, 0, h );
                eGl.End();
                eGl.glTranslate( 0, 0, h );
                eGl.glColor( (byte)255, (byte)255, (byte)255, (byte)255 ); // white

                glp.DrawString( Name, 1, 4 );
                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// Labels are drawn only when the polyline's attribute values are reported sorted. While a
        /// pixel getter is set, the temporary DrawAttributes flag must also be on. Each waypoint is
        /// scaled by 100 times the point resolution, and its label shows its StartKP. The previous
        /// line width is restored afterwards.
        /// </summary>
        private void drawAttributeLabelsAtWaypoints( GLParameters glp )
        {
            List<GRunline.Waypoint> waypoints = GetWaypoints();
            if (waypoints == null)
                return;
            if (waypoints.Count == 0)
                return;
            if (m_Polyline3D.pixelGetter != null && !Temp.getBool("DrawAttributes", false))
                return;
            EVector3D t = glp.Camera.TargetENZ_cm;
            float oldLineWdith = eGl.getLineWidth();
            eGl.LineWidth( 1 );
            double one_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
            if (Geometry.IsSorted( m_Polyline3D.m_aAttributeArray, true ))
            {
                foreach (GRunline.Waypoint point in waypoints)
                {
                    EVector3D pt = point.Coordinate3D;
                    pt.Scale( one_cm );
                    eGl.PushMatrix();
                    eGl.glTranslate( pt.x - t.x, pt.y - t.y, pt.z - t.z );
                    double logicalSize = glp.Camera.LogicSize_cm( 20, pt );
                    eGl.glColor( (byte)255, (byte)255, (byte)255, (byte)100 ); // white
                    double h = logicalSize * glp.Camera.GetUpDirection();
                    eGl.BeginLines();
                    eGl.glVertex( 0.0f, 0f, 0.0f );
                    eGl.glVertex( 0.0, 0, h );
                    eGl.End();
                    eGl.glTranslate( 0, 0, h );
                    eGl.glColor( (byte)255, (byte)255, (byte)255, (byte)255 ); // white
                    string sss = formatAttribute( point.StartKP, 3 );
                    glp.DrawString( sss, 1, 2 );
                    eGl.PopMatrix();
                }
            }
            eGl.LineWidth( oldLineWdith );
        }

        /// <summary>
        /// The KP provider's flag turns labels on for every runline under the same parent;
        /// otherwise this line's own flag decides.
        /// </summary>
        private bool DrawAttributes()
        {
            if (m_Parent.getSelectables<NMRunline>().Contains( GetDataModel().GetKpProvider() ) && GetDataModel().GetKpProvider().showKPValuesForAllLines)
                return true;
            return showKPValuesForAllLines;
        }

        /// <summary>
        /// Draws a segment from the runline position at the camera target's KP along the normal
        /// scaled by 1000.
        /// </summary>
        private void drawNormal( GLParameters glp )
        {
            EVector3D t = glp.Camera.TargetENZ_cm;
            EVector3D normal = null;
            double kp = GetDataModel().GetKpAndNormal( t * 0.01, ref normal );
            EVector3D n;
            EVector3D pos = kpToPosition( kp, out n );
            pos.Scale( 100 );
            eGl.BeginLines();
            eGl.glVertex( pos - t );
            eGl.glVertex( pos + normal * 1000 - t );
            eGl.End();
        }

        /// <summary>
        /// Boost goes up by one when selected and by one when under the mouse, so it ranges from 0
        /// to 2; a completed line uses CompletionColor as its base colour.
        /// </summary>
        private Color getActualLineColor()
        {
            int boost = 0;
            if (IsSelected( this ))
                boost++;
            if (MouseTouchInfo.isMouseTouched( this ))
                boost++;
            Color c = color;
            if (IsCompleted)
                c = CompletionColor;
            c = EUtil.boostColor( c, boost );
            return c;
        }

        /// <summary>
        /// The weight is clamped to 1–10 and selection adds 1, so widths run from 1 to 11.
        /// </summary>
        private float getActualLineWidth()
        {
            float width = (float)weight;
            if (width < 1)
                width = 1;
            if (width > 10)
                width = 10;
            if (IsSelected( this ))
                width++;
            return width;
        }

        /// <summary>
        /// Projects the mouse ray, converted to metres, onto the runline. A terrain hit replaces it
        /// with a vertical ray through that point. The survey's z replaces the projected height
        /// unless it returns int.MinValue.
        /// </summary>
        private void drawProjectedPoint( GLParameters glp )
        {
            if (!_showProjectionPoint)
                return;
            EVector3D t = glp.Camera.TargetENZ_cm;
            EVector3D raySource = glp.Camera.MouseRaySource * 0.01;
            EVector3D rayDirection = glp.Camera.MouseRayDirection;
            if (glp.m_TerrainIntersectionPoint != null)
            {
                raySource = glp.m_TerrainIntersectionPoint * 0.01;
                rayDirection = new EVector3D( 0, 0, 1 );
            }
            OrthogonalProjection op = _rln.LineToKp( raySource, rayDirection );
            if (op != null)
            {
                EVector3D projected_cm = op.ProjectedPoint * 100;
                BaseSurvey survey = GetDataModel().GetSurvey();
                if (survey != null)
                {
                    double z = survey.GetFastZ( projected_cm.x, projected_cm.y );
                    if (z != int.MinValue)
                        projected_cm.z = z;
                }
                DrawProjectedPoint( glp, projected_cm, t, op );
            }
        }

        /// <summary>
        /// The label lists DOL, DAL, KP, northing and easting, with positions converted back to
        /// metres for the unit formatter.
        /// </summary>
        private static void DrawProjectedPoint( GLParameters glp, EVector3D pp_cm, EVector3D c, OrthogonalProjection op )
        {
            eGl.PushMatrix();
            eGl.glTranslate( pp_cm.x - c.x, pp_cm.y - c.y, pp_cm.z - c.z );
            glp.CameraLightBeg();
            glp.DrawSphere( glp.Camera.LogicSize_cm( 6, pp_cm ) );
            glp.CameraLightEnd();
            string text = "";
            text = text + "DOL " + op.DOL.ToString( "N2" ) + "\n";
            text = text + "DAL " + op.DAL.ToString( "N2" ) + "\n";
            text = text + GlobalUnitScheme.GetKPUnitShortName() + " " + op.KP.ToString( "N3" ) + "\n";
            text = text + "N " + EUtil.FormatWithXYUnit( pp_cm.y * 0.01, true ) + "\n";
            text = text + "E " + EUtil.FormatWithXYUnit( pp_cm.x * 0.01, true );
            glp.DrawStringPost( text, -1, -1, false, false, null, null );
            eGl.PopMatrix();
        }

        public override bool OnMouseMove( GLParameters glp, MouseEventArgs e )
        {
            if (_showProjectionPoint)
                return true;
            return false;
        }

		#endregion

    }

    

}
