/*
 * Represents a filtered region backed by a patch file: the constructor reads depth limits, a name,
 * an area outline and a '|'-separated property list from the file's extra fields, and the property
 * grid shows those properties read-only. Cleaning starts from the context menu or the Return key.
 * The lowercased patch file name picks a slider or chunks cleaning GUI on the parent survey, run
 * over either the stored area or a polygon picked with the nested AreaPicker. Deleting removes the
 * patch file from disk, after confirmation, before detaching the region, and "Components" regions
 * can export their component bounding boxes to CSV.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.IO;
using System.Windows.Forms;

namespace NaviModel
{
    public class FilteredRegion : DBSurveyRegion
    {
        /// <summary>
        /// Read again by onSaveComponentBoxes and by both cleaning paths, where its lowercased name
        /// decides which GUI opens.
        /// </summary>
        public string patchfn; //this is filtered region that this model represent!
        /// <summary>
        /// Stays null when the file has no "props" extra, and GetDynamicGrid then adds no category;
        /// each entry is expected as "name=value" or "name=value=description".
        /// </summary>
        private string[] properties;

        public FilteredRegion( string patchfn )
        {
            this.patchfn = patchfn;

            CaltaTec.ModelTmpData md = new CaltaTec.ModelTmpData( patchfn );
            // Int32.TryParse sets the out value to 0 on failure, so a missing or non-numeric extra
            // leaves the limit at 0.
            Int32.TryParse( md.getExtra( "mind" ), out zmin );
            Int32.TryParse( md.getExtra( "maxd" ), out zmax );
            EModel.Name = md.getExtra( "name" );

            String areatxt = md.getExtra( "area" );
            // This outline is the area that onCleanEntireArea hands to the cleaning GUI.
            area = Geometry.fromString_ListEVector3D( areatxt );

            String props = md.getExtra( "props" );
            if ( props != null )
            {
                properties = props.Split( '|' );
            }
        }


        public override void GetDynamicGrid( dynamicGridContent dgc )
        {
            base.GetDynamicGrid( dgc );

            if ( properties == null ) return;

            dgc.addCategory( "Patch Properties" );
            for ( int i = 0; i < properties.Length; i++ )
            {
                // For example "gain=2=Amplifier gain" gives three parts with its own description,
                // while "gain=2" gives two and gets "Filter setting"; an entry with no '=' or with
                // more than two is skipped silently.
                String[] nameValueAndDescription = properties[i].Split( '=' );
                if ( nameValueAndDescription.Length == 3 )
                {
                    dgc.add( nameValueAndDescription[0], nameValueAndDescription[1] ).setDescription( nameValueAndDescription[2] ).setReadOnly( true );
                }
                if ( nameValueAndDescription.Length == 2 )
                {
                    dgc.add( nameValueAndDescription[0], nameValueAndDescription[1] ).setDescription( "Filter setting" ).setReadOnly( true );
                }
            }
        }

        public override string getRegionTypeName()
        {
            return "S-CAN";
        }


        public override void OnDelete( object sender, EventArgs e )
        {
            // Any result other than 0, the position of "OK" in the button list, leaves both the
            // file and the region untouched.
            if ( EMessageBox.Show( "The patch file representing this filtered region will be deleted", "Delete filtered regon?", "OK|Cancel", MessageIcon.Question ) != 0 )
            {
                return;
            }

            try
            {
                // The file goes first, so if deletion throws, the region stays in the tree and the
                // user sees the error instead.
                File.Delete( patchfn );

                if ( m_Parent != null )
                {
                    m_Parent.RemoveChild( this );
                }
            }
            catch ( Exception ex )
            {
                EMessageBox.Show( "Patch file " + patchfn + " could not be deleted, " + ex.Message, "Couldn't delete patch", "OK", MessageIcon.Error );
                return;
            }
        }

        public override void GetContextMenuItems( ToolStripItemCollection items )
        {
			base.GetContextMenuItems( items );
            // The items added here must stay in the same order as the countdown in
            // OnContextMenuCommand, and the save item exists only for a region named "Components".
            if ( EModel.Name == "Components" )
            {
                items.Add( "Save Component Boxes..." );
                items.Add( new ToolStripSeparator() );
            }

            items.Add( "Clean Area (Polygon)" );
            // The same action is reached by the Return key in OnKeyDown.
            addItem( "Clean entire area", "Enter", null, items );
        }

        public override int OnContextMenuCommand( int nIndex )
        {
			// The value left by the base is counted down once per item this class added; with the
			// name "Components", 0 saves boxes, 1 picks a polygon and 2 cleans the whole area, and
			// without it 0 picks a polygon and 1 cleans the whole area.
			nIndex = base.OnContextMenuCommand( nIndex );

			if ( EModel.Name == "Components" )
            {
                if (nIndex-- == 0)
                {
                    onSaveComponentBoxes();

                }
            }
            // Post-decrement: for nIndex 1 here, the test fails with 1, nIndex becomes 0 and the
            // next test matches, then it ends at -2.
            if ( nIndex-- == 0 ) 
			{
                // Opdatering af denne liste skal også ske i metoden GetContextMenuItems
                onCleanArea();
            }
			if ( nIndex-- == 0 )
            {
                onCleanEntireArea();
                
                
				return nIndex;
            }
			
            // The returned index is the remainder after this class's items, negative once one of
            // them has been handled.
            return nIndex;
		}

        public override bool OnKeyDown( KeyEventArgs e )
        {
			base.OnKeyDown( e );

			// Return cleans the whole stored area, as the "Clean entire area" menu item does.
			if ( e.KeyCode == Keys.Return )
            {
                onCleanEntireArea();
			}

            // True is returned for every key, whatever the base call did.
            return true;
		}

        public void onCleanEntireArea()
        {
            // Without a DBSurvey ancestor nothing happens, not even onMoveTo.
            DBSurvey sur = getParent<DBSurvey>();
            if ( sur == null ) return;

            onMoveTo();

            // The check lowercases the name and uses Contains, so "X.SCORE.PATCH" matches too; a
            // name with neither marker opens no GUI.
            if ( patchfn.ToLower().Contains( ".score.patch" ) )
            {
                sur.openCleaningGui( CaltaTec.CleanColor.GUI.Slider, patchfn, area );
                return;
            }
            if ( patchfn.ToLower().Contains( ".components.patch" ) )
            {
                sur.openCleaningGui( CaltaTec.CleanColor.GUI.Chunks, patchfn, area );
            }
        }

        void onSaveComponentBoxes()
        {
            // The patch file is read again here rather than kept from the constructor; component i
            // is described by the extras "BOX_i" and "CNT_i".
            CaltaTec.ModelTmpData md = new CaltaTec.ModelTmpData( patchfn );

            Int32 componentCount;
            String compCountStr = md.getExtra( "numcomponents" );
            if ( compCountStr == null || !Int32.TryParse( compCountStr, out componentCount ) )
            {
                EMessageBox.Show( "No components in database", "Save Boxes", "OK", MessageIcon.Error );
                return;
            }

            // A null file name or a null writer ends the export without writing anything.
            String fn = EFile.saveFileDialog( "Bounding Boxes (*.csv)|*.csv", null, null, null );
            if ( fn == null ) return;

            StreamWriter sw = EFile.writeFile( fn );
            if ( sw == null ) return;

            sw.WriteLine( "emin,nmin,zmin,emax,nmax,zmax,centerx,centery,centerz,de,dn,dz,longestside,volume,pointcount" );
            for ( int i=0; i<componentCount; i++ ) 
            {
                EBoundingBox box = EBoundingBox.fromString( md.getExtra( "BOX_" + i ) );
                int pointCount;
                // Components whose box fails to parse, is invalid or lacks a numeric count are
                // skipped, so the CSV can hold fewer rows than componentCount.
                if ( box != null && box.IsValid && Int32.TryParse( md.getExtra( "CNT_" + i), out pointCount ) )
                {
                    String text = "";
                    // Values are scaled by 0.01 before writing, so 12345 becomes 123.45.
                    box.Scale( 0.01 );

                    // Rounding to three decimals: 123.45678 gives Math.Round(123456.78) = 123457,
                    // times 0.001 = 123.457; InvariantCulture keeps '.' as the decimal mark so
                    // commas only separate columns.
                    text += ( Math.Round( box.xmin * 1000 ) * 0.001 ).ToString( System.Globalization.CultureInfo.InvariantCulture ) + ",";                   
                    text += ( Math.Round( box.ymin * 1000 ) * 0.001 ).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.zmin * 1000 ) * 0.001 ).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";

                    text += ( Math.Round( box.xmax * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.ymax * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.zmax * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";

                    text += ( Math.Round( box.Center.x * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.Center.y * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.Center.z * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";

                    text += ( Math.Round( box.dx * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.dy * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.dz * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";

                    text += ( Math.Round( box.LongestEdge() * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    text += ( Math.Round( box.Volume() * 1000 ) * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    // The point count is written as an unscaled integer in the last column.
                    text += pointCount;

                    sw.WriteLine( text );
                }
            }
            sw.Close();
            EUtil.showFileReadyMessage( fn, "Component Boxes Saved" );
        }

        void onCleanArea()
        {
            // The picker receives the polygon the user draws through the input listener, and its
            // execute then opens the cleaning GUI.
            AreaPicker ap = new AreaPicker( this );
            GlobalSingleton.DataModel.SetInputListener( ap, ap, "AddFix.cur" );
        }

        class AreaPicker : AreaTool
        {
            public FilteredRegion region;

            public AreaPicker( FilteredRegion r )
            {
                region = r;
            }

            /// <summary>
            /// Uses the same suffix choice as onCleanEntireArea, but with the picked polygon
            /// instead of the stored area.
            /// </summary>
            protected override void execute( System.Collections.Generic.List<EVector3D> area_cm )
            {
                if ( region == null )
                {
                    return;
                }

                DBSurvey sur = region.getParent<DBSurvey>();
                if ( sur == null )
                    return;

                if ( region.patchfn.ToLower().Contains( ".score.patch" ) )
                {
                    sur.openCleaningGui( CaltaTec.CleanColor.GUI.Slider, region.patchfn, area_cm );
                }
                else if ( region.patchfn.ToLower().Contains( ".components.patch" ) )
                {
                    sur.openCleaningGui( CaltaTec.CleanColor.GUI.Chunks, region.patchfn, area_cm );
                }

                // Clearing the listener after opening the GUI ends the tool, so each picked
                // polygon starts one cleaning run.
                GlobalSingleton.DataModel.SetInputListenerToNothing();

            }

            public override string ToString()
            {
                return "Select Area";
            }
        }
    }
}
