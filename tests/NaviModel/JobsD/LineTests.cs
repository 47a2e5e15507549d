using System.Linq;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD
{
    // D27 from the main window: digitising a line.
    public class LineTests
    {
        // "Digitize" (digitizebutton) asks for the name and puts the line into the tree; its points come from mouse
        // clicks in the view once EditDigitizedLines is granted, which the licence table's stand-in does not.
        [Fact]
        public void DigitizeAsksTheNameAndAddsTheLineThenStopsAtItsFeatureCheck()
        {
            var w = MainWindow.Instance;
            w.Answer();
            w.Menu("digitizebutton");
            w.Fill("New Line", ("Name", "Route 7"));
            var line = w.Until(() => GlobalSingleton.DataModel.GetDigitizedLineManager(false)?.GetChildren<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == "Route 7"));
            Assert.Contains(w.Recent, m => m.StartsWith("Missing Program Feature:") && m.Contains("\nEditDigitizedLines\n"));
            Assert.False(w.Do(() => GlobalSingleton.DataModel.IsInputListener(line)));
        }
    }
}
