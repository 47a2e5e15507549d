/*
 * Defines a set of controls for roll, pitch and heading targets, a vertical mode choice and three
 * thruster sliders. The host calls ExposeGui to lay them out, and the fields are bound by
 * reference. Each axis's button row routes clicks to one shared stepping routine through its own
 * target field. s_onControlWindow creates a fresh host, wraps it in an AutoControlWindow owned by
 * the project, and docks it on the right.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    class RollControls:AutoForm.Host
    {
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Label("1","ROLL",1);
            v.Label("3", "0", 3);
            // The middle button shows the current target, and a click on it lets the user type a
            // value.
            v.Buttons("|1", new string[] { "<<", "<", rollTarget.ToString(), ">", ">>" }, onClickR, null, true);

            v.Label("4", "PITCH", 1);
            v.Label("5", "0", 3);
            v.Buttons("|2",new string[] { "<<", "<", pitchTarget.ToString(), ">", ">>" }, onClickP, null, true);
            
            v.Label("6", "HEADING", 1);
            v.Label("7", "0", 3);
            v.Buttons("|3", new string[] { "<<", "<", headingTarget.ToString(), ">", ">>" }, onClickH, null, true);

            v.Radio("Vertical Mode", ref depthmode, new List<string> { "Depth", "Height over sefloor" });

            v.Button("Set Target Position");
            v.Button("Set Look At Positon");

            v.Slider("Thruster 1", ref slider1, 0, 100, false, true);
            v.Slider("Thruster 2", ref slider2, 0, 100, false, true);
            v.Slider("Thruster 3", ref slider3, 0, 100, false, true);
        }

        double slider1 = 12;
        double slider2 = 72;
        double slider3 = 31;

        int rollTarget = 0;
        int pitchTarget = 0;
        int headingTarget = 0;
        int depthmode = 0;

        private void onClickR(int i) { onClick(i, ref rollTarget); }
        private void onClickP(int i) { onClick(i, ref pitchTarget); }
        private void onClickH(int i) { onClick(i, ref headingTarget); }

        /// <summary>
        /// The argument i is the button index from left to right. For example, &lt;&lt; from 7
        /// gives 5 and from 5 gives 0. Because of C#'s signed remainder, from -3 it gives -5. The
        /// typed value is rounded to an int, and the prompt says "Roll" for every axis.
        /// </summary>
        void onClick(int i, ref int target)
        {
            if (i == 0) { do { target--; } while (target % 5 != 0); } //<<
            if (i == 1) { target--; } //<
            if (i == 2) { double a = target;
                if (EUtil.GetUserValue("Roll", "Roll", ref a, "deg")) { target = (int)Math.Round(a); }
            }
            if (i == 3) { target++; } //>
            if (i == 4) { do { target++; } while (target % 5 != 0); }//>>
        }

        /// <summary>
        /// Each call makes a new RollControls, so its targets and sliders start from the field
        /// initial values.
        /// </summary>
        public static void s_onControlWindow(ENMSelectable.logWindowParams param)
        {
            var h = new RollControls();
            var a = new AutoControlWindow(GlobalSingleton.DataModel.getSelectable<EProject>(), h, "");
            a.Show(GlobalSingleton.MF.DockPanel, DockState.DockRight);
        }
    }
}
