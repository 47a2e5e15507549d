/*
 * Renders the profile into any GraphicsWrapper, so the screen, PDF and DXF share one path.
 * drawProfileWindow chooses colors, derives the view mapping from the output size, lets each
 * selectable draw its solid parts, draws the grid, lets the selectables draw again on top, and
 * finishes with queued elements, legend and overlays. getTerrainZ is a separate helper that takes
 * a robust DTM height around a point.
 */
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using static Alvetro.Utils.GraphicsWrapper;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;

namespace NaviModel
{
    partial class EProfile
    {
        private class wDrawProfileData
        {
            public GraphicsWrapper gw;
            public List<ENMSelectable> selectables;
        }

        private void saveAsPdf()
        {
            // Requires the PDF export feature. An IOException while opening the file offers Retry,
            // which loops back to open it again, or Cancel; a null stream ends silently.
            // Color.Empty makes the page use the screen skin colors.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportPdfProfiles))
                return;

            string saveTo = EFile.saveFileDialog( "PDF File (*.pdf)|*.pdf" );

            if( saveTo == null)
                return;

            PdfFile p;
            while( true )
            {
                try
                {
                    var ss = EFile.writeFileStream( saveTo );
                    if( ss == null )
                        return;
                    p = new PdfFile( ss );
                }
                catch( IOException e )
                {
                    int re = EMessageBox.Show( e.Message, "Woops" , "Retry|Cancel", MessageIcon.Exclamation );
                    if( re == 0 )
                        continue;
                    return;
                }
                break;
            }
            var page = p.addPage( PdfFile.pageSize.A4Landscale );
            p.title = "NaviModel "+EModel.Name;
            p.author = "NaviModel";                    
            var pragma = new wDrawProfileData();
            pragma.selectables = GetDataModel().getSelectables<ENMSelectable>( true );                   
            pragma.gw = new PdfGraphicsWrapper( page, p );
            drawProfileWindow( pragma.gw, Color.Empty, pragma.selectables );
            p.Close();
            EUtil.showFileReadyMessage( saveTo, "Save as pdf" );
        }

      
        private Point p( EVector2D v )
        {
            return new Point( (int)v.x, (int)v.y );
        }

        protected bool cleanModeAccept = false;

        protected static bool getTerrainZ( double x, double y, out double z, double radius_cm = 400 )        
        {
            // Samples 30 points on a circle of radius_cm around (x, y), 12 degrees apart, ignores
            // samples equal to int.MinValue and returns the median, the upper middle for even
            // counts, so 30 valid samples use sorted index 15. No survey or no valid sample
            // returns false with z at int.MinValue.
            z = int.MinValue;
            BaseSurvey bs = GlobalSingleton.DataModel.GetSurvey();
            if( null == bs )
            {                
                return false;
            }
            
            List<double> vals = new List<double>();
            
            int n = 30;
            for( int i = 0 ; i < n ; i++ )
            {
                var p = new EVector2D(radius_cm, 0);
                p.rotateDEG(360 * i / n);
                double tmpz = bs.GetFastZInterpolated( x + p.x, y + p.y );
                if( tmpz != int.MinValue )
                    vals.Add( tmpz );
            }
            if( vals.Count == 0 ) return false;
            vals.Sort();
            z = vals[vals.Count / 2];
            return true;
        }

        private List<ENMSelectable> getSelectablesHiddenInProfile(List<ENMSelectable> selectables)
        {
            // Collects the digLine of each EDigitizedLineProfile so drawProfileWindow can take
            // those lines out of the list it draws.
            List<ENMSelectable> tbr = new List<ENMSelectable>();
            foreach(var s in selectables)
            {
                var p = s as EDigitizedLineProfile;
                if (p != null)
                    tbr.Add(p.digLine);
            }
            return tbr;
        }

        public void drawProfileWindow(GraphicsWrapper g, Color bgColor, List<ENMSelectable> selectables)
        {
            // The removal changes the caller's list itself, not a copy.
            foreach(var s in getSelectablesHiddenInProfile(selectables))
            {
                selectables.Remove(s);
            }

            Color gridColor = Color.FromArgb(120, 120, 120);
            Color textColor = Color.FromArgb(120, 120, 120);
            // Color.Empty means screen output: skin colors, with user background and grid colors
            // overriding; m_GridColor goes into textColor, which drawGrid receives first. An
            // explicit black or white background, as DXF uses, gets fixed contrasting grays for
            // grid and text.
            if (bgColor == Color.Empty)
            {
                SkinPalette sp = GlobalSingleton.getSkinColors(-1);
                bgColor = sp.c2;
                textColor = sp.c3;
                gridColor = sp.c5;
                if (m_BackGroundColor != Color.Empty)
                    bgColor = m_BackGroundColor;
                if (m_GridColor != Color.Empty)
                    textColor = m_GridColor;
            }
            else
            {
                if (bgColor == Color.Black)
                {
                    gridColor = Color.FromArgb(200, 200, 200);
                    textColor = Color.FromArgb(80, 80, 80);
                }
                if (bgColor == Color.White)
                {
                    gridColor = Color.FromArgb(50, 50, 50);
                    textColor = Color.FromArgb(180, 180, 180);
                }
            }
            g.Clear(bgColor);
            if (profile == null || profile.segments == null || profile.segments.Count == 0)
            {
                double xx = g.Width * 0.5;
                double yy = g.Height * 0.5;
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                var font = g.CreateFont("Ariel", 20);
                g.DrawString("No profile path", font, g.CreateBrush(Color.White), xx, yy, sf);
                return;
            }

            // Visible height = H × path length / (W × viewScale), giving equal cm per pixel both
            // ways at scale 1. Example: 800×400 px and 1000 cm give 500 cm and 1.25 cm per pixel
            // each way; viewScale 2 gives 250 cm and 0.625 cm per vertical pixel.
            profile.updateLocal(g.Width);
            profile.z_center_cm = profile.pointsCenterz_cm + m_panz_cm;
            profile.z_height_cm = g.Height * profile.profileWidth_cm / (g.Width * viewScale);
            profile.z_cm_pr_pixel = profile.z_height_cm / g.Height;
            profile.x_cm_pr_pixel = profile.profileWidth_cm / g.Width;
            profile.h_px = g.Height;

            // A negative factor flips the vertical axis so higher z draws nearer the top of the
            // view.
            if (GlobalSingleton.getPositiveUp(false))
                profile.z_cm_pr_pixel *= -1;

            // Other views are refreshed only when centre, height or output size changed since the
            // last render, so an unchanged render does not request another update.
            var dirty = DirtyCheck.begin(this, "update3d");
            dirty.add(profile.z_center_cm); 
            dirty.add(profile.z_height_cm);
            dirty.add(g.Width);
            dirty.add(g.Height);
            if(dirty.isDirty())
                GlobalSingleton.updateAllViews();

            double xmin = profile.smin;
            double xmax = profile.smax;
            double ymin = profile.z_center_cm - profile.z_cm_pr_pixel * g.Height / 2;
            double ymax = profile.z_center_cm + profile.z_cm_pr_pixel * g.Height / 2;

            // Element and legend lists start empty on each render; the selectables fill them
            // during the draw calls below.
            profile.m_ElementCollection = new List<ElementInfo>();
            profile.m_LegendCollection = new List<legendInfo>();

            // Trailing zeros and separators are trimmed: 2.0 shows as "SCALE 1:2", while 1.5 stays
            // "SCALE 1:1.5".
            string scaleString = "SCALE 1:" + viewScale.ToString("F1");
            scaleString = scaleString.TrimEnd(new char[] { '0' });
            scaleString = scaleString.Trim(new char[] { ',', '.' });
            profile.addLegend(Color.Empty, scaleString, profileDefinition.PointSymbol.None);
            foreach (var s in selectables)
            {
                s.drawSolidProfile(g, profile);
            }

            drawGrid(g, textColor, gridColor, xmin, xmax, ymin, ymax);

            profile.addLegend(Color.Empty, legendTitle, profileDefinition.PointSymbol.None);

            for (int i = 0; i < selectables.Count; i++)
            {
                selectables[i].drawProfile(g, profile);
            }

            drawProfileElements(g, profile.m_ElementCollection);
            drawLegend(g, bgColor);
            drawCursorLine(g);
            drawCleaningPolygonPoints(g);
            drawClickToMovePipeOverlay(g);
            drawTarget(g);
        }
    }
}
