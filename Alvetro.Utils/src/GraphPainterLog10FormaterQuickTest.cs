/*
 * Checks the log10 number formatter on a 0 to 5 axis. Ticks are collected from the incrementer
 * until they pass the maximum, then both their positions and their labels are compared with
 * expected values.
 */
using Alvetro.Utils;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    public class GraphPainterLog10FormaterQuickTest
    {
        /// <summary>
        /// Testet den 10er Logarithmus falls auf eine ganzzahl gerundet wird
        /// </summary>
        public static bool Log_10_Format_labels_0_to_5()
        {
            var formater = new GraphPainter.log10NumberFormat();

            double minValue = 0.0;
            double maxValue = 5.0;
            var graphIncrementer = formater.calcSpacingX(minValue, maxValue,500, 40);


            var labelList = new List<double>();
            // The bound is inclusive, so a tick landing exactly on 5 is collected as the sixth.
            while (graphIncrementer.current <= maxValue)
            {
                labelList.Add(graphIncrementer.current);
                graphIncrementer.next();
            }

            // Ticks must sit on the whole exponents 0 to 5, and each label must show ten to that
            // power; for example, tick 3 prints "1000".
            var listOk_0_to_5 = (
                (labelList.Count == 6) &&
                (labelList[0] == 0) &&
                (labelList[1] == 1) &&
                (labelList[2] == 2) &&
                (labelList[3] == 3) &&
                (labelList[4] == 4) &&
                (labelList[5] == 5) &&
                (formater.format_label(labelList[0]) == "1") &&
                (formater.format_label(labelList[1]) == "10") &&
                (formater.format_label(labelList[2]) == "100") &&
                (formater.format_label(labelList[3]) == "1000") &&
                (formater.format_label(labelList[4]) == "10000") &&
                (formater.format_label(labelList[5]) == "100000") );

            return listOk_0_to_5;
        }



    }
}
