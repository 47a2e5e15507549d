/*
 * A ListView that turns on optimized double buffering in its constructor.
 */
using System.Windows.Forms;

namespace Alvetro.Utils{
	class CheckBoxListView : ListView
	{
		public CheckBoxListView()
		{
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		}
	}
}
