/*
 * Registers a double live-data signal "KK" in "SomeCat" when added, then, while the send flag is
 * on, pushes Environment.TickCount to it every tenth timer tick.
 */
using SelroNor;
using Alvetro.Utils.LiveData;
using System;

namespace NaviModel
{
    class LDTest : ENMSelectable
    {
        public LDTest()
        {


        }

        bool send = false;

        public override void OnAdded()
        {
            base.OnAdded();
            GlobalSingleton.LiveDataHandler.InitDouble(this, "KK", "SomeCat", null);

        }

      


        public static void s_onldtest()
        {
            var s = new LDTest();
            s.addToProject();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The grid entry is keyed "send", the same name as the flag that gates OnTimer.
            dgc.addBool("send", "send", "");
        }


        public override bool OnTimer(int ticks)
        {
            if (send == false)
                return false;

            // Only multiples of ten pass, e.g. ticks 10 and 20 send while tick 15 returns early.
            if (ticks % 10 != 0)
                return false;

            GlobalSingleton.LiveDataHandler.AddData(this, 1.0 * Environment.TickCount, "KK","SomeCat");
            return false;
        }


    }
}
