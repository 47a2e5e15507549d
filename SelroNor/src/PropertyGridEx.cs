using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>The property grid the program's designer forms place (a PropertyGrid; the forms set everything they need on it).</summary>
    public class PropertyGridEx : PropertyGrid
    {
    }
}
