/*
 * Asks the user for a folder of .db files, a template project folder and a target folder, then
 * builds one project per .db file on a progress-form worker thread. For each file, the template is
 * copied into the target folder and renamed to "<db name>.nmp". The .db file is copied into that
 * project's Project\Toppings folder. Placeholders in Project.nmp are then replaced with the file
 * name, a new GUID and values taken from the database's bounding box. Warnings are shown through
 * MF_Invoke, and when the run ends, done offers to open the target folder.
 */
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NaviModel
{
    class MakeProjects
    {
        /// <summary>
        /// Holds the three folder paths, which the user fills in through the form built by
        /// ExposeGui.
        /// </summary>
        class sss : AutoForm.Host
        {
            public string dbdir;
            public string templateproject;
            public string targetdir;
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Folder("DTM dir", ref this.dbdir);
                v.Folder("Template project", ref this.templateproject);
                v.Folder("Target dir", ref this.targetdir);
            }
        }

        public static void s_onMakeProjects()
        {
            // A null result ends the command before any work starts.
            var s = AutoForm.getFromUser<sss>("Make projects from db's");
            if (s == null)
                return;

            ProgressForm.Start("Create projects", s.targetdir, (Action<ProgressForm.ThreadInfo>)(o => rrr(o, s)), false, () => done(s), GlobalSingleton.MF);


        }
        static void done(sss s)
        {
            if(EMessageBox.Show(s.targetdir, "Make projects", "OK|Open containing folder{folder}") ==1)
            {
                Alvetro.Utils.EUtil.OpenFolder(s.targetdir);
            }
        }

        private static void rrr(ProgressForm.ThreadInfo ti, sss s)
        {
            // The inputs are checked before anything is copied, so any failed check ends the run
            // with no project created. The target folder is not checked here.
            if (!Directory.Exists(s.dbdir))
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowWarning("DTM directory "+s.dbdir+" is not existing. Please specify an existing directory with .db files", "DTM Directory Missing"); });
                return;
            }

            var fns = Directory.GetFiles(s.dbdir, "*.db");

            if (fns.Length == 0)
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowWarning("Directory " + s.dbdir + " has none .db file inside", "None DB Files"); });
                return;
            }

            if (!Directory.Exists(s.templateproject))
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowError("Template project is not existing. Please specify an existing project folder as template", "Template Project Missing"); });
                return;
            }

            // Progress is reported before and after each file. With 4 files, index 1 reports 0.25
            // and then 0.5.
            for (int i = 0; i < fns.Length; i++)
            {
                ti.onProgress(1.0 * i / fns.Length, fns[i]);
                makeProject(fns[i], s);
                ti.onProgress(1.0 * (i+1) / fns.Length, fns[i]);
            }
        }

        private static void makeProject(string fn, sss s)
        {
            // The code expects the copy at targetdir\<template folder name>, which it then moves
            // to the new project name.
            Alvetro.Utils.EUtil.copy(s.templateproject, s.targetdir);
            var n = Path.GetFileNameWithoutExtension(fn);

            var templatename = Path.GetFileName(s.templateproject);
            var frompath = Path.Combine(s.targetdir, templatename);
            var topath = Path.Combine(s.targetdir, n + ".nmp");

            // Any earlier project with the same name is removed, because Directory.Move fails when
            // the destination already exists.
            if (Directory.Exists(topath))
            {
                Alvetro.Utils.EUtil.deleteDirectory(topath);
            }

            Directory.Move(frompath, topath);

            var projectfn = topath + "\\Project.nmp";
            Alvetro.Utils.EUtil.copy(fn, topath + "\\Project\\Toppings");
            var dtmfn = topath + "\\Project\\Toppings\\" + Path.GetFileName(fn);
            var bb = getbb(new NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), dtmfn));
            // The centre is scaled by 0.01, so a centre of (1200, 3400, 50) becomes (12, 34, 0.5).
            var c = bb.Center * 0.01;


            var lines = File.ReadAllLines(projectfn);


            // Every line gets every replacement. Numbers use the invariant culture, so decimals
            // are written with '.' whatever the system locale. ZOOM is the diagonal times 0.01, so
            // a diagonal of 5000 gives 50.
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = lines[i].Replace("$FILENAME", n);
                lines[i] = newguid(lines[i]);

                lines[i] = lines[i].Replace("$DTMCENTERX", c.x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                lines[i] = lines[i].Replace("$DTMCENTERY", c.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                lines[i] = lines[i].Replace("$DTMCENTERZ", c.z.ToString(System.Globalization.CultureInfo.InvariantCulture));

                lines[i] = lines[i].Replace("$PALETTEFROM", bb.zmin.ToString(CultureInfo.InvariantCulture));
                lines[i] = lines[i].Replace("$PALETTETO", bb.zmax.ToString(CultureInfo.InvariantCulture));
                lines[i] = lines[i].Replace("$ZOOM", (bb.Diagonal()*0.01).ToString(CultureInfo.InvariantCulture));

            }

            File.WriteAllLines(projectfn, lines);

        }

        private static Alvetro.Common.MGeometry.EBoundingBox getbb(NaviModelDB db)
        {
            var bb = new Alvetro.Common.MGeometry.EBoundingBox();

            // File IDs run from 0 up to and including the maximum. IDs with no bounding box are
            // skipped.
            for (int i = 0,max=db.getMaxFileID(); i <= max; i++)
            {
                var rbb=db.getBoundingBox(i);
                if (rbb != null)
                {
                    bb.Add(rbb);
                }
            }
            return bb;
        }

        private static string newguid(string s)
        {
            // Only the first GUID element on the line is rewritten: the text between "<GUID>" (6
            // characters, hence i += 6) and "</GUID" is swapped for a new GUID. Lines without the
            // tag come back unchanged.
            var i = s.IndexOf("<GUID>");
            if (i < 0)
                return s;
            i += 6;
            var ie = s.IndexOf("</GUID");

            s=s.Remove(i, ie - i);
            var guid = System.Guid.NewGuid();
            s=s.Insert(i, guid.ToString());

            return s;
        }
    }
}
