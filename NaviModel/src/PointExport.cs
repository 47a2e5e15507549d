/*
 * Collects point-export options from the user and queues an export of one database file as a text
 * point file. A form model with an exclusive type choice is shown in a dialog, then turned into a
 * plain Settings object that startPointsExport copies into an ExportPointsCommand run later by the
 * command manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;

using DatabaseDate = System.Int32;
using DatabaseTime = System.Int32;

using Alvetro.Common.Utils;
using CaltaTec;
using Settings = NaviModel.Properties.Settings;
using SelroNor;
using Alvetro.Common;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

using AColor = System.Windows.Media.Color;
using laszip.net;

namespace NaviModel
{
   public class PointExport
   {
      private class SettingsAF : Host
      {
         /// <summary>
         /// Radio index into choices: 0 accepted, 1 rejected, 2 all; the accepted and rejected
         /// properties derive from it, so "All" sets both.
         /// </summary>
         private int types = 0;
         private ExportFolderUI ff = new ExportFolderUI();
         public string folder { get { return ff.getFolder(); } }
         public int dplaces = 2;
         public int zscale = 1;

         public bool accepted
         {
            get
            {
               return types == 0 || types == 2;
            }
         }
         public bool rejected
         {
            get
            {
               return types == 1 || types == 2;
            }
         }

         private static List<string> choices = new List<string>(new[] { "Accepted", "Rejected", "All" });

         public void ExposeGui(Handler v)
         {
            v.Radio("Types", ref types, choices);
            v.Int("Z scale", ref zscale);
            // The decimals error text flags negative values when the GUI is built.
            v.Int("Decimals", ref dplaces, null, 1, dplaces >= 0 ? null : "Error: value must be greater than or equal to 0");
            v.Separator("RRE");
            ff.ExposeGui(v);
         }
      }
      public class Settings
      {
         /// <summary>
         /// Plain settings handed to startPointsExport, decoupled from the dialog model.
         /// </summary>
         public string pointsExportFolder;
         public double pointsExportScale = 1.0;
         /// <summary>
         /// Decimal places as a string of zeros, as built by makeDecimalPlaces.
         /// </summary>
         public string decimalPlaces = "00";
         public bool accepted;
         public bool rejected;
      }

      /// <summary>
      /// Returns null when the dialog is cancelled. The integer Z scale from the form becomes the
      /// double pointsExportScale.
      /// </summary>
      public static Settings getPointsExportSettingsFromUser()
      {
         SettingsAF sf = new SettingsAF();
         var form = new AutoForm(sf, "Export points");
         var result = form.ShowDialog(GlobalSingleton.MF);
         if (!result)
            return null;
         return new Settings()
         {
            pointsExportFolder = sf.folder,
            decimalPlaces = makeDecimalPlaces(sf.dplaces),
            pointsExportScale = sf.zscale,
            accepted = sf.accepted,
            rejected = sf.rejected,
         };
      }

      /// <summary>
      /// Returns without queuing anything when the database is null, the file id has no name, or
      /// its point count is unavailable.
      /// </summary>
      public static void startPointsExport(NaviModelBaseDB db, int fileid, PointExport.Settings es, EPolygon2D boundary_m, PointWriter pointWriter = null)
      {
         if (db == null)
         {
            return;
         }
         var actualname = db.getFileName(fileid);
         if (actualname == null)
         {
            return;
         }
         if (!db.pointDB.getNbPoints(fileid, out var nbpointsfile))
         {
            return;
         }
         // The extension test ignores case; any other name gets ".xyz" appended, so "line1.all"
         // becomes "line1.all.xyz" while "LINE1.TXT" is kept.
         if (!actualname.ToLower().EndsWith(".txt") &&
            !actualname.ToLower().EndsWith(".xyz"))
         {
            actualname += ".xyz";
         }
         var cmd = new ExportPointsCommand(GlobalUnitScheme.instance)
         {
            pointWriter = pointWriter,
            model_db = db,
            fileID = fileid,
            filename = EUtil.combinePaths(es.pointsExportFolder, actualname),
            scalez = es.pointsExportScale,
            decimalPlaces = es.decimalPlaces,
            totalbeams = (uint)nbpointsfile,
            boundary_m = boundary_m,
            exportRejected = es.rejected,
            exportGood = es.accepted,
         };
         // The export only runs when the command manager executes the command, so this method
         // returns before any file is written.
         GlobalSingleton.CmdManager.AddCommand(cmd);
      }

      /// <summary>
      /// Builds one zero per decimal place: 3 gives "000", and 0 or a negative count gives an empty
      /// string.
      /// </summary>
      private static string makeDecimalPlaces(int dplaces)
      {
         string ret = "";
         for (int i = 0; i < dplaces; i++)
         {
            ret += "0";
         }
         return ret;
      }
   }
}
