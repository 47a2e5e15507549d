/*
 * Declares a selectable item that has only an empty constructor.
 */
using Alvetro.Utils;
using System.Windows.Forms;

namespace NaviModel
{
	internal class PipeFinder : ENMSelectable
	{
		public PipeFinder()
		{
		}
	}
}
