/*
 * Reads the NaviSuiteDeepLearning setting, false by default; while TestRobotForm plays, it is
 * stored as true and returned.
 */
using Alvetro.Utils;

namespace NaviModel.DeepLearning
{
	internal static class Utils
	{
		public static bool Enabled()
		{
			if(TestRobotForm.playing)
			{
				Recent.setBool("NaviSuiteDeepLearning", true);
				return(true);
			}
			return(Recent.getBool("NaviSuiteDeepLearning", false));
		}
	}
}
