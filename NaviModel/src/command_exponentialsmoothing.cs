/*
 * Merges several digitized lines into one smoothed line along a runline and saves it as a .dig
 * file. execute loads the runline and each listed line, then calls
 * LinesManager.ExponentialSmoothingByKP with the smoothing value. It names the result and writes
 * its points, scaled by 0.01, into the output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM;
using Alvetro.DBIO;
using Alvetro.MGeodesy.Definitions;

using Alvetro.Common.Model;

using Alvetro.Common.ESerializer;
using NaviModel.ProjectTree;


namespace NaviModel
{
    class command_exponentialsmoothing
    {
        private class ExponentialSmoothingParameters
        {
            public string lines;
            public string outputFolder;
            public string outputName;
            public string runline;
            public int smoothing;
        }

        public static void execute(string xmlFile)
        {
            ExponentialSmoothingParameters p = CommandUtil.getAndLogParameter<ExponentialSmoothingParameters>(xmlFile, "ExponentialSmoothing", ExposeQ);

            CurvedAxis cAxis = CommandUtil.loadRunline(p.runline, 10);

            // lines holds one path per text line. Trim removes surrounding spaces and a trailing
            // '\r', so paths separated by Windows line endings still load.
            string[] linestrs = p.lines.Split('\n');

            List <EDigitizedLine> linesToSmooth = new List<EDigitizedLine>();
            for (int i = 0; i < linestrs.Length; i++)
            {
                var loadedLine = EDigitizedLine.Load(linestrs[i].Trim());
                linesToSmooth.Add(loadedLine);
            }


            var newLine = LinesManager.ExponentialSmoothingByKP(linesToSmooth, cAxis, p.smoothing);
            // A null result ends the command with an exception, and nothing is written.
            if (newLine == null)
            {
                throw new Exception("Could not merge lines");
            }

            newLine.EModel.Name = p.outputName;

            string outputFilename = p.outputName;
            // For example, outputName "route" is saved as "route.dig", while "route.dig" is kept
            // as it is. The model name keeps the unsuffixed value.
            if (!outputFilename.EndsWith(".dig"))
            {
                outputFilename += ".dig";
            }

            // The points are held in centimetres, so scaling by 0.01 writes metres: 1250 cm
            // becomes 12.5.
            Geometry.saveAsDigitizedLine(Geometry.scale(newLine.m_vPointList_cm, 0.01), Path.Combine(p.outputFolder, outputFilename));
        }

        private static void ExposeQ(ExponentialSmoothingParameters p, CliSerializer q)
        {
            q.AttributeString("lines", ref p.lines);
            q.AttributeString("outputFolder", ref p.outputFolder);
            q.AttributeString("outputName", ref p.outputName);
            q.AttributeString("runline", ref p.runline);
            q.AttributeInt("smoothing", ref p.smoothing);
        }
    }
}
