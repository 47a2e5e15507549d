using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>EUtil.KeyboardInfo under the name the program's callers use (Alvetro.Utils.KeyboardInfo).</summary>
    public static class KeyboardInfo
    {
        public static EUtil.KeyboardInfo.KeyStateInfo GetKeyState(Keys key) => EUtil.KeyboardInfo.GetKeyState(key);
    }
}
