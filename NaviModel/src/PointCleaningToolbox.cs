/*
 * Toolbox form whose button clicks, with index and payload, are passed to the main form.
 */
namespace NaviModel
{
    public class PointCleaningToolbox : ButtonsForm
    {
        public PointCleaningToolbox() : base(null, "Point Cleaning Toolbox", onclick)
        {
        }

        static void onclick(int i, object o)
        {
            GlobalSingleton.MF.onToolBoxClick(i, o);
        }
    }
}
