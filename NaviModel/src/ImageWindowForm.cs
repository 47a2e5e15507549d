using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Docked image window of a selectable. Its layout entry is "ImageWindow_&lt;owner&gt;", which
    /// MainForm's layout restore hands back to the owner's getForm().
    /// </summary>
    public class ImageWindowForm : EDockForm
    {
        public static string s_GetPersistString()
        {
            return "ImageWindow";
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
        }
    }
}
