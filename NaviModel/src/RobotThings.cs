/*
 * Produces two indented text dumps for diagnostics: the project's selectable-node tree, headed by
 * the project style, and the project folder's contents on disk. Each public handler fills a
 * StringBuilder through a recursive PrintNode overload. It then writes the text to the file named
 * by p[0] when the test robot is playing, and otherwise sends it to the log. Each level deepens
 * the indent by three spaces.
 */
using System;
using System.IO;
using System.Text;
using Alvetro.Utils;
using NaviModel.ProjectStyles;

namespace NaviModel
{
    public class RobotThings
    {
        #region logging

        public static void s_onTreeStructure ( ENMSelectable.logWindowParams p )
        {
            StringBuilder sb = new StringBuilder ();

            var projectstyle = ProjectStyles.ProjectStyle.fromExistingPath ( GlobalSingleton.DataModel._ProjectFilePath );
            sb.AppendLine ( projectstyle.ToString () );

            PrintNode ( GlobalSingleton.DataModel.getSelectable<EProject> (), "", sb );

            if ( Alvetro.Utils.TestRobotForm.playing ) //check if we are running fron within the Robottest routint
            {
                // p[0] is only read in robot playback, so interactive calls need no parameter.
                File.WriteAllText ( p[0], sb.ToString () );
            }
            else
            {
                GlobalSingleton.LogMessage ( sb.ToString () );
            }
        }

        private static void PrintNode ( ENMSelectable s, string indent, StringBuilder sb )
        {
            //print info about the node first

            String prefix = Alvetro.Utils.EUtil.leftAlign(indent + s.GetLabel (), 50);
            sb.AppendLine ( prefix + s.getRobotSelectableDiagnostics () );

            // then go through all the children

            indent += "   ";
            for ( int i = 0; i < s.m_Children.Count; i++ )
            {
                // Every child is cast to ENMSelectable, so a child of another type throws here.
                PrintNode (( ENMSelectable )s.m_Children[i], indent, sb );
            }
        }

        public static void s_onDiskStructure ( ENMSelectable.logWindowParams p )
        {
            String logfile = null;

            if ( Alvetro.Utils.TestRobotForm.playing ) //check if we are running fron within the Robottest routint
                logfile = p[0];

            String projfolder = GlobalSingleton.DataModel.getProjectFolder ();

            StringBuilder sb = new StringBuilder ();
            PrintNode ( projfolder, "", sb );

            if ( logfile == null )
                GlobalSingleton.LogMessage ( sb.ToString () );
            else
                File.WriteAllText ( logfile, sb.ToString () );
        }

        /// <summary>
        /// Each folder lists its subfolders first, each recursively expanded, and then its own
        /// files.
        /// </summary>
        private static void PrintNode ( String dir, string indent, StringBuilder sb )
        {
            //print info about the node first
            sb.AppendLine ( indent + Path.GetFileName ( dir ) );

            // then go through all the children
            indent += "   ";

            foreach ( String childDir in Directory.GetDirectories ( dir ) )
                PrintNode ( childDir, indent, sb );

            // Files get a line each but no recursion.
            foreach ( String childfile in Directory.GetFiles ( dir ) )
                sb.AppendLine ( indent + Path.GetFileName ( childfile ) );
        }


        #endregion
    }
}
