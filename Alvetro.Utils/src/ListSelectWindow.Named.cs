using System.Collections.Generic;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    public partial class ListSelectWindow
    {
        /// <summary>
        /// The form callers use with named arguments: preselected rows (which make it a multiple choice), the
        /// heading or title as caption, and fixSize false for a window the user can resize.
        /// </summary>
        public ListSelectWindow(List<string> headers, List<List<string>> rows, string sHeadingString = null, List<int> alreadySelectedIndex = null,
                                bool fixSize = true, string title = null)
            : this(headers, rows, alreadySelectedIndex != null, title ?? sHeadingString ?? "", selectedRows: alreadySelectedIndex)
        {
            if (!fixSize) FormBorderStyle = FormBorderStyle.Sizable;
        }
    }
}
