/*
 * Menu handlers for help and the vendor's web pages. onManual passes the selected item's help
 * address to ShowHelp, or null when nothing is selected; the others start a process for a fixed
 * web address.
 */
using Alvetro.Utils;

namespace NaviModel
{
	internal class Goto
	{
		public static void onManual()
		{
			var item = GlobalSingleton.DataModel.GetSelectedItem();
			var helpURL = item?.GetHelpURL();
			GlobalSingleton.DataModel.ShowHelp(helpURL);
		}

		public static void onDownloadSite()
		{
			EUtil.startProcess("http://download.product-vendor.example");
		}

		public static void onSupport()
		{
			EUtil.startProcess("https://www.product-vendor.example/support");
		}

		public static void onTraining()
		{
			EUtil.startProcess("https://www.product-vendor.example/training");
		}

		public static void onELearning()
		{
			EUtil.startProcess("https://elearning.product-vendor.example/");
		}
	}
}
