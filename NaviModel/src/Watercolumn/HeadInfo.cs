/*
 * Head name and id; equals compares only the names, ignoring id.
 */
namespace NaviModel.Watercolumn
{
    internal class HeadInfo
    {
        public string name;
        public int id;

        internal bool equals(HeadInfo other)
        {
            if (name != other.name) return false;
            return true;
        }
    }
}
