/*
 * Replays a user-chosen message log through a new online connection that is added to the data
 * model's online manager and attached to a simulated link. A Replayer owns the playback. This host
 * shows it in a non-modal AutoForm with progress, a speed slider from 1 to 10 and Play/Pause
 * buttons, and it stops the replayer when the form closes.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.IO;

namespace NaviModel.OnlineConnection
{
  class MessageLogReplayer : AutoForm.Host
  {
    public MessageLogReplayer() : base()
    {
      speed = 1.0;
    }

    public void open()
    {
      string file = EFile.openFileDialog("Message log (*.mlog)|*.mlog", null, "Open recording");
      if (file == null) { return; }

      //Create connection
      NMOnlineConnection onCon = new NMOnlineConnection();
      GlobalSingleton.DataModel.GetOnlineManager().AddChild(onCon);
      onCon.AttachSimulatedConnection();
      replayer = new Replayer(onCon);
      replayer.playback(file);

      AutoForm af = new AutoForm(this, "Replayer " + Path.GetFileName(file), 300, false);
      af.Show(GlobalSingleton.MF, false, onClose);
    }

    void onClose(AutoForm.Host h)
    {
      replayer?.stop();
    }

    public void ExposeGui(AutoControl.Handler v)
    {
      v.Label("Progress", GetProgressstring(), false);
      v.Slider("Play speed", ref speed, 1, 10, false, true);
      bool playing = IsPlaying();
      // Only one button is enabled at a time: Play while not playing, Pause while playing.
      v.Buttons(null, new string[] { "Play", "Pause" }, onStart, new bool[] { !playing, playing });

      // Speed is pushed on every GUI pass so slider changes reach the replayer.
      replayer?.setSpeed(speed);
    }

    string GetProgressstring()
    {
      if (replayer == null)
      {
        return "NOT STARTED";
      }
      // Progress is scaled to percent with two decimals, so 0.1234 becomes 12.34%.
      return (replayer.progress * 100).ToString("F2") + "%";

    }

    bool IsPlaying()
    {
      if (replayer == null)
      {
        return false;
      }
      return replayer.playing;
    }

    void onStart(int index)
    {
      if (index == 0)
      {
        replayer?.play();
        return;
      }
      if (index == 1)
      {
        replayer?.pause();
        return;
      }
    }




    double speed;
    Replayer replayer;
  }
}
