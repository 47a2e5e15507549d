/*
 * Offers two drag-and-drop actions for dropped files, "Load DTM" and "Create DTM", and runs the
 * chosen one. Each action filters the dropped files into its own list and registers that list with
 * a callback on the DropActions object. Load DTM opens existing model databases and adds them to
 * the survey manager. Create DTM keeps files that can become a model, with a coordinate system
 * attached where one is found, and hands them to DBSurveyFactory.CreateDTM_Q. Each file gets a
 * source transform, taken from the user when the drop was marked as a user drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using Alvetro.DBIO;
using CaltaTec;
using CaltaTec.DBUpdate;


namespace NaviModel
{
    internal class DBSurveyDropActions
    {
        public static void _GetDropActions( DropInfo di, DropActions da )
        {
            // Both actions are always registered, so one drop can offer loading and creating side
            // by side.
            GetDBDropActions( di, da );
            GetCreateNewDbDropActions( di, da );
        }


        private static void GetDBDropActions( DropInfo di, DropActions da )
        {
            var dbFiles = new List<EFileInfo>();
            foreach ( var fn in di.Files )
            {
                if ( NaviModelDB.isDBExtension( fn.fn ) )
                {
                    // The revision is read only for files whose extension NaviModelDB accepts as a
                    // database.
                    int rev = DBupdate.getDatabaseRevision( fn.fn );
                    if ( rev > 1 || fn.fn.StartsWith("http://") )
                    {
                        dbFiles.Add( fn );
                    }
                }
            }

            da.Add( dbFiles, "Load DTM", Load, "DTM" );
        }


        private static void Load( IEnumerable<EFileInfo> dbFiles )
        {
            var surveyManager = GlobalSingleton.DataModel.GetSurveyManager( true );
            // cnt counts every candidate, including ones InitExisting later rejects.
            int cnt = dbFiles.Count();
            foreach ( var fn in dbFiles )
            {
                DBSurvey s= DBSurvey.InitExisting( fn.fn );
                // A null from InitExisting skips that file without an error and without stopping
                // the loop.
                if(s!=null)
                {
                    //   fit palette
                    if ( cnt == 1 )
                    {
                        // The palette is fitted only when exactly one database is loaded; loading
                        // several keeps each survey's own palette.
                        s.fitPaletteToData();
                    }
                    surveyManager.AddChild( s );
                }
            }
            // Refresh runs once after every survey has been added, not once per file.
            surveyManager.Refresh();
        }


        private static void GetCreateNewDbDropActions( DropInfo di, DropActions da )
        {
            var createableFiles = new List<EFileInfo>();
            foreach ( var fn in di.Files )
            {
                // Existing files are judged by extension; a missing file can only qualify through
                // isNoneFileSurveyFile.
                if ( fn.Exists )
                {
                    bool fileIsCreatableAsDTM = false;
                    string ext = fn.FileExtension;
                    // Extensions are compared with exact string equality, so ".txt" and ".pts"
                    // count only if the file also reports IsXyz.
                    if ( ext == ".txt" && fn.IsXyz )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".pts" && fn.IsXyz )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".xyz" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".las" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".laz" )
                    {
                        fileIsCreatableAsDTM = true;
                    }

                    if ( ext == ".sbd" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".ned" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".all" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".sem" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".fau" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".gsf" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".nex" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".xtf" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".hgt" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".xyzi" )
                    {
                        fileIsCreatableAsDTM = true;
                    }
                    if ( ext == ".kmall")
                    {
                        fileIsCreatableAsDTM = true;
                    }

                    string reason, CrsWKT;
                    // The extension check is only a first guess: IsSurveyFile receives it and
                    // returns the final verdict, plus a reason and any coordinate system text it
                    // found.
                    fileIsCreatableAsDTM = BaseFileImporter.IsSurveyFile( fn.fn, ext, fileIsCreatableAsDTM,out reason,out CrsWKT );

                    // An error is logged only when the file is rejected and a non-empty reason was
                    // given; other rejections are silent.
                    if ( !fileIsCreatableAsDTM && reason.Length>0)
                    {
                        GlobalSingleton.LogError( fn.fn + " - Raster import error. " +reason + ". Please verify file format, gridding properties such as regularity etc." );
                    }

                    if ( fileIsCreatableAsDTM )
                    {
                        if ( !string.IsNullOrEmpty( CrsWKT ) )
                        {
                            // The found coordinate system is stored on the file entry so it
                            // travels with the file into CreateDTM.
                            fn.AddCrsWKT( CrsWKT );
                        }
                        createableFiles.Add( fn );
                    }
                }
                else if ( isNoneFileSurveyFile( fn.fn ) )
                {
                    createableFiles.Add( fn );
                }
            }

            // The new DropInfo keeps the original userDrop flag, which GetSourceTransforms reads
            // later.
            DropInfo dp2 = new DropInfo( createableFiles, di.userDrop );
            da.Add( dp2, "Create DTM", CreateDTM, "DTM" );
        }


        private static void CreateDTM( DropInfo dropInfo )
        {
            // The transform list holds one entry per file, in file order.
            var source = GetSourceTransforms( dropInfo );


            // A null group name means several files merged into one model get no preset name, so
            // the creation dialog supplies a timestamp.
            DBSurveyFactory.CreateDTM_Q( dropInfo.Files, source, null );
        }

        private static List<SourceTransform> GetSourceTransforms(DropInfo dropInfo)
        {
            var files= dropInfo.Files;
            var forceUser=dropInfo.userDrop;

            var defaultWKT = GlobalSingleton.DataModel.GetGeodesy().ToWKT();

            List<SourceTransform> source;
            if ( forceUser )
            {
                // The project geodesy, as WKT, is the default shown when asking the user.
                source = ScaleFinder.GetSourceImportInfoFromUser( files ,defaultWKT);
            }
            else
            {
                int cnt = files.Count;
                source = new List<SourceTransform>( cnt );
                // Without a user drop, every file gets the same project-unit-to-meter transform.
                for ( int i = 0; i < cnt; i++ )
                {
                    source.Add( EUtil.GetImportTransformFromProjectUnitToMeter() );
                }
            }

            return source;
        }


        /// <summary>
        /// Accepts names that are not on-disk files: any of four scheme prefixes, or a path
        /// starting with ".\"; the prefix checks are case-sensitive.
        /// </summary>
        private static bool isNoneFileSurveyFile( string fn )
        {
            if ( fn.StartsWith( "nsonline://" ) )
            {
                return true;
            }

            if ( fn.StartsWith( "hips://" ) )
            {
                return true;
            }

            if ( fn.StartsWith( "starfix://" ) )
            {
                return true;
            }

            if ( fn.StartsWith("naviedit://" ) )
            {
                return true;
            }

            if ( fn.StartsWith( ".\\" ) )
            {
                return true;
            }

            return false;
        }
    }
}
