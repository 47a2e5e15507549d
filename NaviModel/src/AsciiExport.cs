/*
 * Opens an ASCII export dialog for a selected model object or pipeline, and holds the export's
 * cell-alignment and no-data settings. Each of the three entry points returns silently if the
 * program feature check fails and shows a busy message instead of the dialog while the command
 * queue holds any job. A dialog is shown non-modally, owned by the main form.
 */
using static SelroNor.AutoForm;
using System;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Utils;

namespace NaviModel
{
	public class AsciiExport
	{

        public static void onExportAlongLine(ENMSelectable o)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.AsciiExport))
                return;
            else if (GlobalSingleton.CmdManager.queueSize() == 0)
            {
                // The object's label takes the argument slot that onExportPipe fills with sFile,
                // and the flag is true here but false there.
                AsciiExportForm frm = new AsciiExportForm(o, 1e300, -1e300, o.GetLabel(), true, GlobalSingleton.DataModel);
                frm.Show(GlobalSingleton.MF);
            }
            else
                EMessageBox.Show("Job queue is busy, please wait!");
        }


		public static void onExportPipe(EPipeLine o,double kpbeg,double kpend,String sFile)
		{
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.AsciiExport))
                return;
            else if (GlobalSingleton.CmdManager.queueSize() == 0){
                AsciiExportForm frm = new AsciiExportForm(o, kpbeg, kpend, sFile, false, GlobalSingleton.DataModel);
                frm.Show(GlobalSingleton.MF);
            }
            else
                EMessageBox.Show("Job queue is busy, please wait!");
		
		}        
        
        /// <summary>
        /// Callers may check a feature other than AsciiExport, and this constructor takes no kp
        /// range.
        /// </summary>
        public static void Export(ENMSelectable o, String sFile, DataModel.programFeatures feature = DataModel.programFeatures.AsciiExport)
		{
            if (!DataModel.CheckProgramFeature(true, feature))
                return;
            else if (GlobalSingleton.CmdManager.queueSize() == 0){
                AsciiExportForm frm = new AsciiExportForm(o, sFile, GlobalSingleton.DataModel);
                frm.Show(GlobalSingleton.MF);
            }
            else
                EMessageBox.Show("Job queue is busy, please wait!");
		
		}
    }

    public class ascthings : Host, ISettingsObject
    {
        /// <summary>
        /// Indexes the radio options, so 0 is Center and 1 is Corner.
        /// </summary>
        public int alignment;//0
        public double nodatavalue = -9999;
        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.Radio("Cell alignment", ref alignment,new String[] { "Center", "Corner" });
            v.Double("No Data Value", ref nodatavalue);
        }

        public void ListSettings(ESettingsFile sf)
        {
            // The defaults match the field initializers, so absent keys restore the initial
            // values.
            sf.Int(ref  alignment, "AscAlignment",0);
            sf.Double(ref nodatavalue, "AscNoDataValue", -9999);
        }
    }
}
