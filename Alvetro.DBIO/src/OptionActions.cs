/*
 * Defines buttons that run an action and describe its effect. OptionsAction starts from the
 * recently saved import options and opens a dialog, and it keeps the dialog's options only when
 * the dialog closes with OK.
 */
using System.Windows.Forms;

namespace Alvetro.DBIO
{
	public abstract class OptionAction
	{
		public abstract string getButtonText();
		public abstract void execute();
		public abstract string getDescription();
	}

	public class OptionsAction : OptionAction
	{
		public ImportOptions options = new ImportOptions(true);

		public override void execute() {
			bool CstogridEnable = true;
			bool CstogridValue = true;

			ImportOptionsForm f=new ImportOptionsForm(options,CstogridEnable,CstogridValue);

			if(DialogResult.OK != f.ShowDialog())
				return;
			
			options = f.options;
		}

		public override string getButtonText() {
			return "Options...";
		}

		public override string getDescription() {
			return options.getDescription();
		}
	}
}
