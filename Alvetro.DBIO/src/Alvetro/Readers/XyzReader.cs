/*
 * Reads a text point file line by line and parses each line into x, y and z plus an optional
 * description. Each point goes through the callbacks' transform, is scaled by 100 and is stored
 * with reject and flag marks in blocks of 1024. Each full block goes to addScan, followed by a
 * progress report and a stop check. At end of stream the last partial block is sent, progress 1.0
 * is reported and the reader is closed.
 */
using System;
using System.IO;

namespace Alvetro.Readers
{
    public class XyzReader
    {
        public static void execute(System.IO.StreamReader fr, IXyzReaderCallbacks g)
        {
            // A null reader returns at once, with no callbacks and nothing closed.
            if (fr == null)
                return;

            const int MAX_BLOCK = 1024;
            // The same five arrays are refilled for every block, so addScan has to take what it
            // needs before it returns.
            double[] x1 = new double[MAX_BLOCK];
            double[] y1 = new double[MAX_BLOCK];
            double[] z1 = new double[MAX_BLOCK];
            bool[] b1 = new bool[MAX_BLOCK];
            bool[] f1 = new bool[MAX_BLOCK];


            int iInBlock = 0;
            int iLine = 0;


            while (true)
            {
                iLine++;
                // The mask test is true when iLine is a multiple of 0x100000 (1,048,576). Lines
                // that fail to parse are counted too.
                if ((iLine & 0xFFFFF) == 0)//every 0x100000
                {
                    GC.Collect();
                }

                double x = 0.0, y = 0.0, z = 0.0;
                string desc = null;

                string zero = fr.ReadLine();
                if (zero == null)
                    break;
                if (Alvetro.Common.MGeometry.Geometry.parseLine(zero, ref x, ref y, ref z, 1, ref desc))
                {
                    g.transform(x, y, z, out double xx, out double yy, out double zz);

                    x1[iInBlock] = xx * 100;
                    y1[iInBlock] = yy * 100;
                    z1[iInBlock] = zz * 100;
                    b1[iInBlock] = false;
                    f1[iInBlock] = false;
                    if (desc != null)
                    {
                        // A description that is exactly "R" after trimming, or that starts with
                        // "Reject", marks the point as rejected. Exactly "F" marks it as flagged.
                        if (desc.TrimEnd() == "R" || desc.StartsWith("Reject"))
                        {
                            b1[iInBlock] = true;
                        }
                        if (desc.TrimEnd() == "F" /*flagged*/)
                        {
                            f1[iInBlock] = true;
                        }
                    }
                    iInBlock++;
                    if (iInBlock == x1.Length)
                    {
                        g.addScan(iInBlock, x1, y1, z1, b1, f1);
                        iInBlock = 0;

                        g.progress(1.0 * fr.BaseStream.Position / fr.BaseStream.Length);

                        // Stopping is checked only after a full block is sent. After this break
                        // iInBlock is zero, so nothing more is flushed below.
                        if (g.shouldstop())
                            break;
                    }
                }
            }
            // Only the first iInBlock entries are current; the rest still hold points from the
            // previous block.
            if (iInBlock != 0)
            {
                g.addScan(iInBlock, x1, y1, z1, b1, f1);
            }
            g.progress(1.0);
            fr.Close();
        }
    }
}
