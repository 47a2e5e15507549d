using System.ComponentModel;
using System.Linq;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;

namespace Tests.JobsG3
{
    /// <summary>Steps of the G36/G37/G41 tests beside the main window's and JobsE's runline steps.</summary>
    static class Steps
    {
        /// <summary>Sets the node's property row named label (its unit after it) as the property grid sets it (through its converter).</summary>
        public static void Property(ENMSelectable node, string label, string text) => MainWindow.W.Do(() =>
        {
            var dgc = new dynamicGridContent(node);
            var row = ((ICustomTypeDescriptor)dgc).GetProperties().Cast<PropertyDescriptor>()
                .First(p => p.DisplayName == label || p.DisplayName.StartsWith(label + " ["));
            row.SetValue(dgc, row.Converter.ConvertFromInvariantString(text));
        });
    }
}
