/*
 * Exposes the profile's view settings in the property grid and runs the zoom toolbar. Width, Z
 * Scale and Thickness are bound through member names given as strings, www converts a width in
 * path units into the width fraction, and OnTimer builds the top menu once and routes its button
 * indices to onTopMenuClick.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Windows.Forms;
using static Alvetro.Utils.GlobalUnitScheme;

namespace NaviModel
{
    partial class EProfile
    {
        public override void GetDynamicGrid( dynamicGridContent dgc )
        {
            base.GetDynamicGrid( dgc );
            dgc.addDoubleWithXYUnit( "Width", "www", 1, "Total logic width of the profile. Note that the Zoom All command will fit to the exact width of the profile, plus 5% to provide a convenient margin." );
            dgc.addDouble( "Z Scale", "viewScale", "", 1, "Scale of the profile view. A scale of 2 provides a vertical exaggeration of 2." );
            if( m_bShowThicknessProperty )
                dgc.addDoubleWithXYUnit( "Thickness", "m_thickness", 1, "Thickness of profile in meters. Raw points are collected in a corridor of this width along the profile." );

            dgc.addCategory("Map View");
            dgc.addBool("Plane", "m_bDrawProfilePlane", "Draw a transparent plane in the 3D view where the profile is taken out of the terrain.");
            dgc.addBool("Cut Line", "m_bDrawCutLine", "Draw a line on the terrain in the 3D view");
            dgc.addBool("Label", "m_bDrawProfileNameOn3DProfile", "Draw profile name on the profile shown in the 3D scene. The lable is placed at the first segment (Default=false).");
        }

        double www
        {
            get
            {
                // The getter is smax - smin as set by createSegments; the setter divides the
                // requested width by the span getProfilePath reports, so span 10 and value 21 give
                // a fraction of 2.1.
                if( profile == null ) return 0;
                return profile.smax - profile.smin;
            }
            set
            {
                if( profile == null ) return;
                double xmin = double.MinValue;
                double xmax = double.MinValue;
                var points = getProfilePath( ref xmin, ref xmax );
                if( points == null ) return;
                m_profileWidth_pct = value / (xmax - xmin);                
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>
        /// Show hidden items like raydata.
        /// </summary>
        public bool ShowHiddenObjects { get; set; }
        
        public override void OnPropertyChanged( ref int index )
        {
            index--;
            index--;
            index--;
            index--;
            index--;
            index--;
            Refresh( this );
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }        
        private void onTopMenuClick(int index)
        {
            // The index follows the addButton order in OnTimer: zoom in, zoom out, zoom all, scale
            // up, scale down, 1:1; zoom in narrows the visible width by a factor of 1/1.2. Only
            // the one matching step runs.
            double zoomf = 1.2;            
            if (index-- == 0) onZoom(1 / zoomf);
            if (index-- == 0) onZoom(zoomf);
            if (index-- == 0) onZoomAll();
            if (index-- == 0) onScale(zoomf);
            if (index-- == 0) onScale(1 / zoomf);
            if (index-- == 0) on1to1();
        }

        private void on1to1()
        {
            viewScale = 1;
            GlobalSingleton.updateAllViews();
        }

        public override EDockForm getForm()
        {
            return frm;
        }
        
        public override bool OnTimer(int ticks)
        {
            // topMenu is built lazily on the first tick that hasTopMenu allows, and views update
            // only when its timer reports a change. Always returns false.
            base.OnTimer(ticks);
            if (hasTopMenu())
            {
                if (topMenu == null)
                {
                    topMenu = new TopMenu();
                    topMenu.onButtonClick = new TopMenu.ButtonClick(onTopMenuClick);
                    topMenu.addButton("Zoom in");
                    topMenu.addButton("Zoom out");
                    topMenu.addButton("Zoom all");
                    topMenu.addButton("Scale up");
                    topMenu.addButton("Scale down");
                    topMenu.addButton("Scale 1:1");
                }
                if (topMenu.onTimer())
                    GlobalSingleton.updateAllViews();
            }
            return false;
        }

        TopMenu topMenu = null;

        internal void initOptions( ExportPDFOptions o )
        {
            // Copies the deleted-points color from the static parameters when they exist;
            // otherwise the options keep their own value.
            CaltaTec.EStaticParameters sp = GlobalSingleton.glp?.StaticPar;
            if( sp != null )
                o.m_DeletedPointColor = sp.DeletedPointsColor;
        }

        protected virtual bool hasTopMenu()
        {
            // Subclasses return false to run without the zoom toolbar; topMenu then stays null,
            // and every topMenu call in this class is skipped.
            return true;
        }
    }
}
