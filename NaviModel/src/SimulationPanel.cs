using System;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    /// <summary>
    /// Non-modal panel that steps through a route's frames (its route points): while it is on,
    /// the route draws the cable catenary of the chosen frame and of the given number of frames
    /// before it. It opens at dframe, the frame nearest the view; with Play the frame moves on by
    /// one on every timer tick of the route.
    /// </summary>
    class SimulationPanel : AutoForm.Host
    {
        public NMRoute host;
        public int dframe;
        public int frame;
        public int tail = 10;
        public bool visible;
        public bool play;

        public void show()
        {
            frame = Math.Max(dframe, 0);
            visible = true;
            new AutoForm(this, "Simulation", 300, false, null, null, 600).Show(GlobalSingleton.MF, true, null);
            GlobalSingleton.updateAllViews();
        }

        public void onTimer()
        {
            if (!visible || !play)
                return;
            frame++;
            GlobalSingleton.updateAllViews();
        }

        public void ExposeGui(Handler v)
        {
            v.Check("Show catenaries", ref visible, false, true, true);
            v.Int("Frame", ref frame);
            v.Int("Frames behind", ref tail);
            v.Check("Play", ref play, false, true, true);
            frame = Math.Max(frame, 0);
            tail = Math.Max(tail, 0);
            if (DirtyCheck.begin(this, "simulation").add(visible).add(frame).add(tail).isDirty())
                GlobalSingleton.updateAllViews();
        }
    }
}
