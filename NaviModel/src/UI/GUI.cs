/*
 * Routes the application's dialog requests through static methods to whichever GUI.UI instance is
 * current. s_onSwitchui toggles that instance between the base UI, which uses WinForms dialogs and
 * EUtil helpers, and AutoFormUI, and sets EUtil.gui alongside it. The base UI's virtual methods
 * are the ones AutoFormUI overrides. s_onTestGetUserString drives the string prompt with three
 * kinds of message.
 */
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.UI
{
    public partial class GUI
    {
        public static  KpRange GetKpRangeFromUser(double initialkp0, double initialkp1)
        {
            return ui.GetKpRangeFromUser(initialkp0, initialkp1);
        }

        public static string saveFileDialog(ENMSelectable owner, string extension, string caption)
        {
            return ui.saveFileDialog(owner, extension, caption);
        }

        public static List<double> GetDoublesFromUser(string message, string caption, string names, string recentkey)
        {
            return ui.GetDoublesFromUser(message, caption, names, recentkey);
        }

        public static List<string> getFoldersFromUser(List<string> folders, string caption)
        {
            return ui.getFoldersFromUser(folders, caption);
        }

        /// <summary>
        /// Starts with AutoFormUI, matching current = 1, but EUtil.gui is set only when the switch
        /// runs.
        /// </summary>
        static public GUI.UI ui = new AutoFormUI();


        static public int current = 1;

        /// <summary>
        /// current cycles 1 → 2, wrapped to 0, then 0 → 1, so each call flips between the two
        /// modes.
        /// </summary>
        public static void s_onSwitchui()
        {
            current++;
            if (current == 2)
                current = 0;

            if (current == 0)
            {
                ui = new GUI.UI();
                // In mode 0 EUtil.gui gets a DefaultGui rather than the new UI instance; in mode 1
                // it gets the AutoFormUI itself.
                Alvetro.Utils.EUtil.gui = new Alvetro.Utils.EUtil.DefaultGui();
            }

            if (current == 1)
            {
                ui = new AutoFormUI();
                Alvetro.Utils.EUtil.gui = ui;
            }


            GlobalSingleton.LogMessage("Active UI is " + ui.ToString());
        }

        public static void s_onTestGetUserString()
        {

            // Buttons 0 to 2 prompt with a null, a short and a question message, which exercise
            // AutoFormUI's three layouts; only index 3 ends the loop.
            while (true)
            {
                var a = Alvetro.Utils.EMessageBox.Show("Message?", "Caption", "Null|Short|Long|Cancel");
                if (a == 0)
                    Alvetro.Utils.EUtil.GetUserString(null, "Caption","1234");
                if (a == 1)
                    Alvetro.Utils.EUtil.GetUserString("What", "Caption", "1234");
                if (a == 2)
                    Alvetro.Utils.EUtil.GetUserString("What do you want?", "Caption", "1234");
                if (a == 3)
                    break;

            }
        }



        public class UI : Alvetro.Utils.EUtil.IGui
        {
            public virtual KpRange GetKpRangeFromUser(double initialkp0, double initialkp1)
            {
                NewPipeForm newpipeform;

                // int.MinValue marks a missing bound; if either bound is missing, the form opens
                // empty.
                if (initialkp0 != int.MinValue && initialkp1 != int.MinValue)
                    newpipeform = new NewPipeForm(initialkp0, initialkp1);
                else
                    newpipeform = new NewPipeForm();

                var res = newpipeform.ShowDialog();
                if (res != System.Windows.Forms.DialogResult.OK)
                    return null;

                double kp0 = 0, kp1 = 0;
                // Values are read only when the form has values and a nonzero result; otherwise
                // the range is 0 to 0.
                if (newpipeform.m_aValues != null && newpipeform.m_nResult != 0)
                {
                    kp0 = newpipeform.m_aValues[0];
                    kp1 = newpipeform.m_aValues[1];
                }

                var action = KpRange.Action.OK;

                // m_nResult 1 means OK and 2 means Use mouse; any other value keeps OK.
                if (newpipeform.m_nResult == 1)
                    action = KpRange.Action.OK;

                if (newpipeform.m_nResult == 2)
                    action = KpRange.Action.UseMouse;

                return new KpRange(kp0, kp1, action);
            }

            public virtual string saveFileDialog(ENMSelectable owner, string extension, string caption)
            {
                // A leading dot and letter case are normalised: ".Csv" gives the filter "CSV files
                // (*.csv)|*.csv".
                var ext = extension.TrimStart('.').ToLower();
                var s = Alvetro.Utils.EFile.saveFileDialog(ext.ToUpper() + " files (*." + ext + ")|*." + ext);
                return s;
            }

            public virtual List<double> GetDoublesFromUser(string message, string caption, string names, string recentkey)
            {

                string names1 = names;
                // Names are separated by '|'; the {XY} and {Z} tags are stripped before prompting
                // but kept in split to pick each field's unit scale.
                var split = names.Split('|');
                names1 = names1.Replace("{XY}", "");
                names1 = names1.Replace("{Z}", "");

                List<double> temp = Alvetro.Utils.EUtil.GetUserDoubles(message, caption, names1, recentkey);

                // Scaling applies only when one value came back per name; otherwise the values are
                // returned as entered.
                if (split.Length == temp.Count)
                {
                    for (int i = 0; i < split.Length; i++)
                    {
                        double scale = 1;
                        if (split[i].Contains("{XY}"))
                            scale = Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale();
                        // A name holding both tags uses the Z scale because it is checked last.
                        // Dividing converts back: with a scale of 2, an entry of 10 becomes 5.
                        if (split[i].Contains("{Z}"))
                            scale = Alvetro.Utils.GlobalUnitScheme.GetZUnitScale();

                        temp[i] = temp[i] / scale;
                    }
                }

                return temp;
            }

            public virtual List<string> getFoldersFromUser(List<string> initiallist, string caption)
            {
                Alvetro.Utils.FolderList f = new Alvetro.Utils.FolderList() { folders = initiallist };

                // On OK the list in f.folders is returned; any other result gives null.
                var form = (System.Windows.Forms.Form)new Alvetro.Utils.ListWindow(f, caption);
                form.ShowIcon = false;
                form.ShowInTaskbar = false;

                System.Windows.Forms.DialogResult res = form.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                    return f.folders;
                else
                    return null;
            }

           

            public virtual string GetUserString(string sMessage, string sCaption, string sDefaultValue, string recentKey)
            {
                // Forwards to whatever EUtil.gui currently holds, which s_onSwitchui sets.
                return Alvetro.Utils.EUtil.gui.GetUserString(sMessage, sCaption, sDefaultValue, recentKey);
            }

            public virtual string GetUserPassword(string sMessage, string sCaption)
            {
                return Alvetro.Utils.EUtil.gui.GetUserPassword(sMessage, sCaption);
            }
        }
    }
}
