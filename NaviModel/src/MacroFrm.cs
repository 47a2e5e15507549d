/*
 * Runs a macro loaded from a file one step at a time on a 100 ms timer, controlled by START and
 * STOP buttons. START restarts the macro, minimizes the window and starts the timer. Each tick
 * advances the macro, and the timer stops when the macro ends or fails, with the error shown on
 * failure.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
  public class MacroFrm : Form
  {
    private Timer tm;
    private NMMacro macro;
    public MacroFrm(string sFile)
    {
      macro = new NMMacro(sFile);

      Button bt = new Button();
      bt.Text = "STOP";
      bt.Dock = DockStyle.Top;
      bt.Click += stop_Click;

      this.Controls.Add(bt);
            
      bt = new Button();
      bt.Text = "START";
      bt.Click += start_Click;
      
      bt.Dock = DockStyle.Top;

      this.Controls.Add(bt);

      tm = new Timer();
      tm.Tick += tm_Tick;
      tm.Interval = 100;
      
    }

    private void tm_Tick(object sender, System.EventArgs e)
    {
      var a = macro.tick();
      if (a == NMMacro.tickResult.End)
      {
        tm.Enabled = false;
      }
      if (a == NMMacro.tickResult.Failed)
      {
        tm.Enabled = false;
        EMessageBox.Show(macro.getError());
      }
    }

    private void start_Click(object sender, System.EventArgs e)
    {
      // Ignored while the timer runs, so a second START cannot restart a macro mid-run.
      if (tm.Enabled) return;
      macro.restart();
      this.WindowState = FormWindowState.Minimized;
      tm.Start();
    }

    private void stop_Click(object sender, System.EventArgs e)
    {
      tm.Enabled = false;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) tm.Dispose();
      base.Dispose(disposing);
    }

  }
}
