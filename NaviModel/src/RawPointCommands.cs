/*
 * Static command handlers that step raw-point display settings held in the global static
 * parameters. The colour mode cycles through every value of its enum, and the window diameter
 * moves up or down a fixed ladder of sizes. After a colour change, the current view's cycle
 * painter, if present, gets the new mode and the full list of modes to show. showCycleUI builds a
 * five-entry slice of the size ladder around a given index for the same painter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    class RawPointCommands // brushes functionality and other stuff ..
    {
        public static void s_onToggleRawPointColorMode()
        {
            var sp = GlobalSingleton.glp.StaticPar;
            var list = getPointModes();
            // IndexOf gives -1 if the current mode is missing from the list, and (-1 + 1) % Count
            // then picks the first mode. The modulo also wraps the last mode back to index 0.
            int i = list.IndexOf(sp.m_eRawPointsColorMode);
            sp.m_eRawPointsColorMode = list[
                (i + 1) % list.Count 
            ];
            GlobalSingleton.DataModel.getCurrentViewNode()?.cyclepainter
                ?.set(   
                    sp.m_eRawPointsColorMode.ToString(),
                    list.Select(k => k.ToString()).ToList()
                );
        }

        /// <summary>
        /// The sizes are in ascending order, which both step methods and showCycleUI rely on.
        /// </summary>
        readonly static int[] niceSizes = { 1, 2, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 60, 70, 80, 90, 100, 120, 140, 160, 180, 200, 250, 300, 350, 400, 450, 500 };

        public static void on_area_smaller()
        {
            var sp = GlobalSingleton.glp?.StaticPar;
            if (sp == null)
                return;
            // Scans down from the top for the largest size strictly below the current diameter,
            // e.g. 33 becomes 30 and 30 becomes 25. A diameter of 1 or less is left unchanged.
            for (int i = niceSizes.Length - 1; i >= 0; i--)
                if (niceSizes[i] < sp.m_dRawPointsWindowDiameterx_m)
                {
                    sp.m_dRawPointsWindowDiameterx_m = niceSizes[i];
                    return;
                }
        }
        public static void on_area_larger()
        {
            var sp = GlobalSingleton.glp?.StaticPar;
            if (sp == null)
                return;
            // Finds the smallest size strictly above the current diameter, e.g. 33 becomes 35. A
            // diameter of 500 or more is left unchanged.
            for (int i = 0; i < niceSizes.Length; i++)
                if (niceSizes[i] > sp.m_dRawPointsWindowDiameterx_m)
                {
                    sp.m_dRawPointsWindowDiameterx_m = niceSizes[i];
                    return;
                }
        }


        static void showCycleUI(int i)
        {
            if (!(0 <= i && i < niceSizes.Length))
                return;

            // The start is clamped at both ends so five entries always fit. For i = 0, a = 0 and
            // sizes 1 to 10 are shown. For i = 27, a = 25 is pulled back to 23, giving the last
            // five sizes.
            int a = i - 2; // so i is the 2nd in the 5-set; or as close to
            if(a<0) a = 0;
            if (a + 4 >= niceSizes.Length)
                a = niceSizes.Length - 1 - 4;

            var theItems = ENMSelectable.SubArray(niceSizes, a, 5).Select(k => k.ToString()).ToList();
            
            GlobalSingleton.DataModel.getCurrentViewNode()?.cyclepainter?.set(niceSizes[i].ToString(), theItems);
        }
        static List<EStaticParameters.rawPointsColorMode> getPointModes()
        {
            var ret = new List<EStaticParameters.rawPointsColorMode>();
            // Enum.GetValues returns the values ordered by their underlying numbers, and that
            // order is the toggle sequence.
            foreach (var i in Enum.GetValues(typeof(EStaticParameters.rawPointsColorMode)))
                ret.Add((EStaticParameters.rawPointsColorMode)i);
            return ret;
        }
    }
}
