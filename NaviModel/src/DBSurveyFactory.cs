/*
 * Creates new DTM survey databases and loads files into a new or an existing model. CreateDTM_Q
 * asks whether to merge, whether to build one or several models, and which options apply. A new
 * model goes through CreateNewSurvey, openIndexForm for cell size and surfaces, an optional
 * Postgres connection prompt, then InitNew, which builds the database and enables the chosen
 * surface maps. AddNewSurvey records the model in the recent list and adds it to the survey
 * manager before files are loaded into it. AppendSettings and FilterOption are option actions
 * shown as buttons; FilterOption keeps its filter list in a file under the program data folder
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;
using static NaviModel.Belrolio.PostgresHelp;
using NaviModel.ProjectTree;
using NaviModel.OnlineCleaning;


namespace NaviModel
{
    internal class DBSurveyFactory
    {
        /// <summary>
        /// Returns null when DbFactory cannot create the database; a null surfaces object enables
        /// no extra surfaces.
        /// </summary>
        public static DBSurvey InitNew( string sFile, int nCellSize, int nCellSizeIntensity=-1, IndexDTMWindow.SurfaceOptions surfaces = null )
        {
            NaviModelBaseDB db = DbFactory.createdb( sFile, nCellSize, nCellSizeIntensity );
            if ( db == null )
            {
                return null;
            }

            enableSurfaces(surfaces, db);

            DBSurvey survey = new DBSurvey();
            survey.SetDB( db );
            return survey;
        }


        /// <summary>
        /// Each selected surface is set up by asking the database for the file ID of that indexer's
        /// map file with the second argument true; unselected surfaces are left untouched.
        /// </summary>
        private static void enableSurfaces(IndexDTMWindow.SurfaceOptions so, NaviModelBaseDB db)
        {
            if(so==null || db == null)
            {
                return;
            }

            if(so.minimum)
            {
                db.getFileID(Alvetro.Common.DTM.Maps.Indexers.MinIndexer.s_MapFileName(), true);
            }

            if(so.maximum)
            {
                db.getFileID(Alvetro.Common.DTM.Maps.Indexers.MaxIndexer.s_MapFileName(), true);
            }

            if(so.median)
            {
                db.getFileID(Alvetro.Common.DTM.Maps.Indexers.MedianIndexer.s_MapFileName(), true);
            }

            if(so.variance)
            {
                db.getFileID(Alvetro.Common.DTM.Maps.Indexers.VarianceIndexer.s_MapFileName(), true);
            }

            if(so.std)
            {
                db.getFileID(Alvetro.Common.DTM.Maps.Indexers.StdIndexer.s_MapFileName(), true);
            }

            if ( so.backscatter )
            {
                db.getFileID( Alvetro.Common.DTM.Maps.Indexers.BackscatterIndexer.s_MapFileName(), true );
            }

            if ( so.backscatterEqualized )
            {
                db.getFileID(Alvetro.Common.DTM.Maps.Indexers.BackscatterEqualizedIndexer.s_MapFileName(), true);
            }

            if ( so.quality )
            {
                db.getFileID( Alvetro.Common.DTM.Maps.Indexers.QualityIndexer.s_MapFileName(), true );
            }
        }




        /// <summary>
        /// Writes the points to an .xyz file in a new timestamped folder under the temp folder,
        /// scaled by the global XY and Z unit scales, then builds a model from that file.
        /// </summary>
        public static void addNewDTM( IEnumerable<EVector3D> pts_m, string name )
        {
            string dir = Path.Combine( EUtil.getTempFolder( null ), DateTime.Now.ToStringGG() + " Create DTM" );

            Directory.CreateDirectory(dir);
            // The name is used unchanged as the file name, so it must be valid for a path.
            string fn = dir + "\\" + name + ".xyz";
            EUtil.saveAsXyz( pts_m, fn, GlobalUnitScheme.GetXYUnitScale(), GlobalUnitScheme.GetZUnitScale() );

            OptionsAction oa = new OptionsAction();

            // load this DTM
            FilterOption myFilter = new FilterOption();
            var vOptions = new List<OptionAction> {myFilter, oa};
            DBSurvey newSurvey = AddNewSurvey( fn, null, vOptions );
            if ( newSurvey == null )
            {
                return;
            }

            // Loads the written file with a null transform list.
            newSurvey.LoadFiles( new List<string>() { fn }, oa.options, myFilter.filters, null );
        }


        /// <summary>
        /// Returns null when the user cancels the dialog or the database cannot be created; in that
        /// case nothing is added to the recent list or the survey manager.
        /// </summary>
        public static DBSurvey AddNewSurvey( string guessCellSizeFile, string nameGuess, List<OptionAction> voptions )
        {
            DBSurvey ns = CreateNewSurvey( guessCellSizeFile, nameGuess, voptions );
            if ( ns == null )
            {
                return null;
            }
            RecentMenu.AddRecent( RecentMenu.RecentMenuTypes.RecentTerrains, ns.tree.db.FileName );

            GlobalSingleton.DataModel.GetSurveyManager( true ).AddChild( ns );
            return ns;
        }


        /// <summary>
        /// Decision order: merge prompt when a model already exists, then one-or-many prompt for a
        /// new model, then options, then loading. Any cancel returns without loading. The transform
        /// list is passed to LoadFiles in the same order as files.
        /// </summary>
        public static void CreateDTM_Q( IEnumerable<EFileInfo> files, List<SourceTransform> transform, string groupname )
        {
            DBSurvey survey = GlobalSingleton.DataModel.getDbSurvey( null );

            ImportOptions options;
            List<ScanFilterBase> filters;

            if ( survey != null )
            {
                // merge or create a new model
                if ( GlobalSingleton.CmdManager.queueSize() == 0 )
                {
                    int res = EMessageBox.Show( "Merge into existing model "+survey.GetLabel() + "?", "Merge", "Yes|No, create a new model|Cancel", MessageIcon.Question );
                    if ( res == 2 )
                    {
                        return;
                    }

                    if ( res == 1 )
                    {
                        survey = null; // create new survey
                    }
                }
                else
                {
                    // With jobs queued, merging is not offered at all: No cancels and Yes forces a
                    // new model.
                    if ( EMessageBox.Show( "Jobs are still in queue, so merging into existing models is not allowed!\n\nDo you want to create a new model?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.No )
                    {
                        return;
                    }
                    survey = null; // create new survey
                }
            }

            options = null;
            filters = null;


            if ( survey == null )
            {
                // create a new survey
                if ( files.Count() > 1 )
                {
                    int res = EMessageBox.Show( "What to create with these " + files.Count() + " files?", "Multiple Files", "Just one model{DTM_create_one}|A model for each file{DTM_create_multiple}|Cancel", MessageIcon.Question );

                    if ( res == 2 )
                    {
                        return;
                    }
                    if ( res == 1 )
                    {
                        GlobalSingleton.DataModel.GetSurveyManager( true ).createSeparateModels( files.Select( x => x.fn ).ToList() );
                        return;
                    }
                }


                OptionsAction oa = new OptionsAction();

                // load this DTM

                FilterOption myFilter = new FilterOption();
                // Starts from the filters saved by the previous run.
                myFilter.load();
                var vOptions = new List<OptionAction> { myFilter, oa };


                // extract default name
                // one file name or
                // defaultName with new groupname set in this use case 
                string defDbName = getDefaultName( files.Select( k => k.fn ).ToList(), groupname );

                // The first file guides the cell size guess; First() throws
                // InvalidOperationException when files is empty.
                survey = AddNewSurvey( files.First().fn, defDbName, vOptions );
                if ( survey == null )
                {
                    return;
                }

                // Filters are saved only after the model was created, so cancelling the dialog
                // leaves the stored filters unchanged.
                myFilter.save();

                options = oa.options;
                filters = myFilter.filters;
            }
            else
            {
                // append existing
                OptionsAction oa = new OptionsAction();

                FilterOption myFilter = new FilterOption();
                myFilter.load();


                // get options from user
                AppendSettings appendSetup = new AppendSettings( new List<OptionAction>() { myFilter, oa } );


                // Cancelling the Append dialog returns before saving, so edited filters are
                // discarded.
                bool isOK = new AutoForm( appendSetup, "Append" ).ShowDialog( GlobalSingleton.MF );
                if ( !isOK )
                {
                    return;
                }

                myFilter.save();

                options = oa.options;
                filters = myFilter.filters;
            }

            survey.LoadFiles( files.Select( x => x.fn ).ToList(), options, filters, transform );
        }


        /// <summary>
        /// One file yields a name derived from that file; anything else yields groupname, which may
        /// be null. A null name makes openIndexForm use a timestamp instead.
        /// </summary>
        public static string getDefaultName( IEnumerable<string> files, string groupname )
        {
            if ( files.Count() == 1 )
            {
                return DBSurveyImporter.getdbFilename( files.First() );
            }
            else
            {
                return groupname;
            }
        }


        /// <summary>
        /// Runs the intensity guesser on the file and returns its cellIntensityGuess.
        /// </summary>
        public static int getIntensityCellSize( string guessCellSizeFile )
        {
            autoCellSizeGuessIntensity div = new autoCellSizeGuessIntensity( guessCellSizeFile );
            div.Execute();
            return div.cellIntensityGuess;
        }


        /// <summary>
        /// Builds aliases for folders the dialog can offer. The project folder is added only if the
        /// project file exists. The export folder is added only if it exists, with trailing
        /// backslashes trimmed, e.g. "D:\Exp\" becomes "D:\Exp". Any exception is swallowed and the
        /// aliases added so far are returned.
        /// </summary>
        public static AliasLibrary getSpecialFolders( bool project = true, bool export = true )
        {
            AliasLibrary libs = new AliasLibrary();
            DataModel dm = GlobalSingleton.DataModel;


            try
            {
                if ( project && File.Exists( dm._ProjectFilePath ) )
                {
                    string folder = SurveysManager.GetFolderPath( false );
                    libs.Add( "<PROJECT>", folder );
                }

                if ( export && Directory.Exists( dm.ExportPath ) )
                {
                    string folder_exp = dm.ExportPath.TrimEnd( '\\' );
                    libs.Add( "<EXPORT_FOLDER>", folder_exp );
                }
            }
            catch ( Exception )
            {
            }
            return libs;
        }


        private static DBSurvey CreateNewSurvey( string guessCellSizeFile, string dbname, List<OptionAction> voptions = null )
        {
            var settings = openIndexForm( dbname, guessCellSizeFile, voptions );
            if ( settings == null )
            {
                // user canceled
                return null;
            }

            string dbfn = settings.dbfn;
            // A file name ending in ".pg.db" switches to a Postgres database, whose connection
            // details come from the user.
            if ( dbfn.EndsWith( ".pg.db" ) )
            {
                dbfn = getPostgresPathFromUser( dbfn );
            }

            DBSurvey ns = InitNew( dbfn, settings.CellSize_cm, settings.CellSizeIntensity_cm, settings.so );
            return ns;
        }


        #region PostgresSql

        /// <summary>
        /// When the user closes the connection form without result, the name is returned unchanged.
        /// Otherwise the result has the form name@host@login@password@name@overwrite@.pg.db, with
        /// the same name used twice. Path.GetFileNameWithoutExtension removes only the last
        /// extension, so "Survey1.pg.db" gives "Survey1.pg".
        /// </summary>
        private static string getPostgresPathFromUser( string dbfn )
        {
            PostgresCreateDBConnectionForm mForm = AutoForm.getFromUser<PostgresCreateDBConnectionForm>( "Create Postgres DTM Database" );
            if ( mForm == null )
            {
                return dbfn;
            }

            var ci = mForm.pci;
            var dbi = mForm.dbi;

            string dbname = Path.GetFileNameWithoutExtension( dbfn );

            return string.Format( "{0}@{1}@{2}@{3}@{4}@{5}@.pg.db", dbname, ci.host, ci.login, ci.password, dbname, dbi.overwrite );
        }

        #endregion PostgresSql

        private static NewDtmSettings openIndexForm( string dbname, string guessCellSizeFile, List<OptionAction> voptions = null )
        {
            try
            {
                if ( dbname == null )
                {
                    // A null name becomes a timestamp, so the default path always has a file part.
                    dbname = DateTime.Now.ToStringXX();
                }

                string sFile = Path.Combine( SurveysManager.GetFolderPath( true ), dbname );


                // Intensity cell size and Ec3D options are shown only when the matching program
                // feature is available.
                bool allowCellSizeIntensity = DataModel.CheckProgramFeature( false, DataModel.programFeatures.SCAN );

                bool allowEc3dExplosion = DataModel.CheckProgramFeature( false, DataModel.programFeatures.Ec3D );

                IndexDTMWindow mForm = new IndexDTMWindow( sFile, allowCellSizeIntensity, allowEc3dExplosion, getSpecialFolders(), voptions );


                // The theme colour and margin fall back to the given defaults when the current
                // theme does not define them.
                var color = ThemeManager.current.getColor( "AutoForm.TextBox.Background.Color", Color.FromArgb( 14, 18, 19 ) );
                int marg = ThemeManager.current.getInt( "AutoForm.TextBox.Background.Margin", 3 );


                SkinHelp.initTextboxRounding( mForm, color, marg );
                // The guessers run only when the user asks for an automatic cell size, not when
                // the form opens.
                mForm.setAutoCellSizer( () => getCellSize( guessCellSizeFile ) );

                mForm.setAutoCellSizerIntensity( () => getIntensityCellSize( guessCellSizeFile ) );

                if ( guessCellSizeFile == null )
                {
                    // Without a guess file, the Auto button is disabled, because getCellSize would
                    // only return 0.
                    mForm.Auto_Button.Enabled = false;
                }
                if ( mForm.ShowDialog( GlobalSingleton.MF ) != DialogResult.OK )
                {
                    return null;
                }

                var settings = mForm.getNewModelSettings();
                return settings;
            }
            catch ( ArgumentException exc )
            {
                GlobalSingleton.LogError( "E7792 " + exc.Message );
                return null;
            }
        }


        /// <summary>
        /// Returns 0 when there is no file or no guesser for it; otherwise returns the guesser's
        /// CellGuess after running it.
        /// </summary>
        private static int getCellSize( string guessCellSizeFile )
        {
            if ( guessCellSizeFile == null )
            {
                return 0;
            }
            IAutoCellSizeGuess ag = DTM.DtmFactory.CreateAutoCellSizeGuess( guessCellSizeFile );
            if ( ag == null )
            {
                return 0;
            }

            ag.Execute();
            return ag.CellGuess;
        }
    }


    /// <summary>
    /// Shows one button per option action, followed by a label that joins the options' non-empty
    /// descriptions.
    /// </summary>
    public class AppendSettings : AutoForm.Host
    {
        List<OptionAction> voptions = new List<OptionAction>();


        public AppendSettings( List<OptionAction> voptions )
        {
            this.voptions = voptions;
        }


        public void ExposeGui( AutoControl.Handler v )
        {
            foreach ( var opt in voptions )
            {
                v.Button( opt.getButtonText(), () => opt.execute() );
            }
            v.Label( "AA", getDescription(), false );
        }


        string getDescription()
        {
            // For example, an empty filter description and an option description "A" give "A"; if
            // all descriptions are empty, "<Default Options>" is shown.
            string desc = string.Join( ", ", voptions.Select( k => k.getDescription() ).Where( k => !string.IsNullOrEmpty( k ) ) );

            if ( string.IsNullOrEmpty( desc ) )
            {
                desc = "<Default Options>";
            }

            return desc;
        }
    }


    public class FilterOption : OptionAction
    {
        public override void execute()
        {
            // The dialog opens with the current filters and every available filter type. The list
            // is replaced only on OK, so cancelling keeps the current filters.
            var filterTypes = getScanBasedFilters();


            ImportFilterSetup ifs = new ImportFilterSetup( filters, filterTypes );
            if ( ifs.ShowDialog() == DialogResult.OK )
            {
                filters = ifs.SelectedItems.OfType<ScanFilterBase>().ToList();
            }
        }


        private static IEnumerable<Type> getScanBasedFilters()
        {
            var t = typeof( ScanFilterBase );
            // Finds, by reflection over every loaded assembly, each non-abstract type assignable
            // to ScanFilterBase, except FlipZFilter.
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany( s => s.GetTypesSafe() )
                .Where( p => t.IsAssignableFrom( p ) &&
                    !p.IsAbstract &&
                    IsNotBlackListed( p ) );
        }


        static bool IsNotBlackListed( Type type )
        {
            return type != typeof( FlipZFilter );
        }


        public override string getButtonText()
        {
            return "Filters...";
        }


        public override string getDescription()
        {
            // Returns an empty string when there are no filters, which AppendSettings then leaves
            // out of its label.
            if ( filters.Any() )
            {
                return string.Join( ", ", filters.Select( x => x.ToString() ) );
            }
            return "";
        }


        string fn
        {
            get
            {
                // load and save share this file in the program data folder.
                return Path.Combine( EUtil.GetProgramDataFolder(), "DtmFilters.txt" );
            }
        }


        public void load()
        {
            var fs1 = OnlineFiltersIO.Deserialize( fn );
            // When the file gives no filter list, the current filters stay as they are.
            if ( fs1.ScanFilters != null )
            {
                filters = fs1.ScanFilters;
            }
        }

        public void save()
        {
            OnlineFiltersSerializeObject fs = new OnlineFiltersSerializeObject();
            // Overwrites the stored file with the current list, replacing any earlier content.
            fs.ScanFilters = filters;
            OnlineFiltersIO.Serialize( fn, fs );
        }

        /// <summary>
        /// Starts empty, so a fresh FilterOption describes itself as "" until filters are loaded or
        /// chosen.
        /// </summary>
        public List<ScanFilterBase> filters = new List<ScanFilterBase>();
    }
}
