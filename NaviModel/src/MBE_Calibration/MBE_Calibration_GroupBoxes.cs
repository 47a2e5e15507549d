/*
 * Two GroupBox subclasses that add only distinct types with empty constructors.
 */
using System.Windows.Forms;

namespace NaviModel.MBE_Calibration
{
    public class HeaderGroupBox : GroupBox
    {
        public HeaderGroupBox()
        {
        }
    }

    public class FileGroupBox : GroupBox
    {
        public FileGroupBox()
        {
        }
    }
}
