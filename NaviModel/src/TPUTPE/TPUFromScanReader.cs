/*
 * Reads per-beam uncertainty scan lines for one block at a time from a SelroNor.TPUReader and
 * stores them as scaled 95% vertical and horizontal values. It also fills scan numbers skipped in
 * the file by blending each head's previous line with its current one. readTpuValues must run for
 * a block before getTVUValue and getTHUValue can return anything but -1.0 for it. Both getters
 * read the same nested map, keyed by block, then scan number, then head, then indexed by beam. The
 * two ID lists record which blocks produced data.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using System;
using System.Collections.Generic;

namespace NaviModel.TPUTPE
{
    public class TPUFromScanReader
    {
        /// <summary>
        /// One reader shared by every readTpuValues call; each call asks it to read only the one
        /// requested block.
        /// </summary>
        private SelroNor.TPUReader reader = new SelroNor.TPUReader(false);

        //BlockID -> scan number -> head -> points (x = vertical, y = horizontal)
        private Dictionary<int, Dictionary<int, Dictionary<int, List<EVector2D>>>> scanPointsDictionaryhead =
             new Dictionary<int, Dictionary<int, Dictionary<int, List<EVector2D>>>>();

        /// <summary>
        /// Block IDs whose read stored at least one scan line; missingIDList receives the IDs whose
        /// read stored none.
        /// </summary>
        public List<int> scanIDList = new List<int>();
        public List<int> missingIDList = new List<int>();

        /// <summary>
        /// Returns the stored vertical value (point x), already multiplied by 1.96 and TPUScale and
        /// truncated. It returns -1.0 when the block, scan or head is absent, or when the beam
        /// index is out of range, since that throws and is caught below.
        /// </summary>
        public double getTVUValue(int BlockID, int scanNumber, int beamNumber, int headNumber)
        {
            double val = -1.0;

            try
            {
                if (scanPointsDictionaryhead.ContainsKey(BlockID) == false)
                {
                    return val;
                }
                var topS1 = scanPointsDictionaryhead[BlockID];

                if (topS1.ContainsKey(scanNumber) == false)
                {
                    return val;
                }
                var topS2 = topS1[scanNumber];

                if (topS2.ContainsKey(headNumber) == false)
                {
                    return val;
                }
                val = topS2[headNumber][beamNumber].x;
                return val;
            }
            catch (Exception)
            {

            }
            return val;
        }

        /// <summary>
        /// Same lookup as getTVUValue but for the horizontal value (point y, scaled by 2.45). It
        /// lets the indexers throw for any missing key or beam, and the catch turns each failure
        /// into -1.0.
        /// </summary>
        public double getTHUValue(int BlockID, int scanNumber, int beamNumber, int headNumber)
        {
            double val = -1.0;

            try
            {
                val = scanPointsDictionaryhead[BlockID][scanNumber][headNumber][beamNumber].y;
            }
            catch (Exception)
            {
            }
            return val;
        }

        /// <summary>
        /// Builds the scan map for one block and records the block in scanIDList or missingIDList.
        /// A second call with a blockID already stored makes Dictionary.Add throw at the end.
        /// </summary>
        public bool readTpuValues(string blockName, int blockID)
        {
            BlockNameAndID blockNameAndID = new BlockNameAndID(blockName, blockID);
            List<BlockNameAndID> ids = new List<BlockNameAndID>() { blockNameAndID };

            reader.readFromFile(ids, null);

            Dictionary<int, Dictionary<int, List<EVector2D>>> topS =
                           new Dictionary<int, Dictionary<int, List<EVector2D>>>();//<Scan, MAP <head, arrayOfPoint>>

            if (reader == null)
            {
                return false;
            }

            // State kept per head for heads 0 to 3: the next scan number to fill, the previous
            // line read for that head and that line's scan number. The unnumbered variables are
            // working copies loaded by the first switch.
            int currentScan = 0;
            int headID0_scanLine = 0;
            int headID1_scanLine = 0;
            int headID2_scanLine = 0;
            int headID3_scanLine = 0;

            SelroNor.TPUReader.ScanTPU downScan = null;
            SelroNor.TPUReader.ScanTPU downScan0 = null;
            SelroNor.TPUReader.ScanTPU downScan1 = null;
            SelroNor.TPUReader.ScanTPU downScan2 = null;
            SelroNor.TPUReader.ScanTPU downScan3 = null;

            int downScannumber = 0;
            int downScannumber0 = 0;
            int downScannumber1 = 0;
            int downScannumber2 = 0;
            int downScannumber3 = 0;

            var readFromFile = reader.ReadNextScanLine(blockNameAndID);
            

            foreach (var tpuOneBeam in readFromFile)
            {
                // The scan line for this item is the entry at the _SensorWaterLineNorth index; its
                // scan number and head number drive the filling below.
                SelroNor.TPUReader.ScanTPU scanLineFromFile = tpuOneBeam[SelroNor.VesselSetup.TPEParameters._SensorWaterLineNorth];
                int fileScanNumber = tpuOneBeam[SelroNor.VesselSetup.TPEParameters._SensorWaterLineNorth].scanNumber;

                int currentHead = tpuOneBeam[SelroNor.VesselSetup.TPEParameters._SensorWaterLineNorth].headNumber;

                // Continues from the last scan line stored for this head
                switch (currentHead)
                {
                    case 0:
                        currentScan = headID0_scanLine;
                        downScan = downScan0;
                        downScannumber = downScannumber0;
                        break;
                    case 1:
                        currentScan = headID1_scanLine;
                        downScan = downScan1;
                        downScannumber = downScannumber1;
                        break;
                    case 2:
                        currentScan = headID2_scanLine;
                        downScan = downScan2;
                        downScannumber = downScannumber2;
                        break;
                    case 3:
                        currentScan = headID3_scanLine;
                        downScan = downScan3;
                        downScannumber = downScannumber3;
                        break;
                    default:
                        break;
                }

                // Fills every scan number from the head's next expected scan up to this line's
                // number, so each gap in the file gets a stored line. A line numbered below the
                // expected scan stores nothing but still becomes the head's previous line. For a
                // head's first line, downScan is null, so scans 0 up to its number all get its
                // values.
                while (currentScan <= scanLineFromFile.scanNumber)
                {
                    //vertical_uncertainty_m*1.96=95%, horizontal_uncertainty_m*2.45=95% (semi minor axis ellipsoid)


                    List<EVector2D> scanLine = new List<EVector2D>();
                    for (int i = 0; i < scanLineFromFile.scanUncertainty_m.Count; i++)
                    {
                        double tvuValue = scanLineFromFile.scanUncertainty_m[i].v;
                        double hvuValue = scanLineFromFile.scanUncertainty_m[i].h;

                        double backupTvuValue = 0.0;
                        double backupHvuValue = 0.0;

                        // Previous values are used only when the previous line has the same beam
                        // count, which also keeps index i valid for downScan; otherwise the backup
                        // values stay 0.0.
                        if (lastScanMatches(downScan, scanLineFromFile))
                        {
                            backupTvuValue = downScan.scanUncertainty_m[i].v;
                            backupHvuValue = downScan.scanUncertainty_m[i].h;
                        }

                        double interpolatedTvuValue = 0;
                        double interpolatedHvuValue = 0;
                        // Linear weights between the previous and current lines. With the previous
                        // line at 10 and the current at 14, filling 11 gives scansbetween 1,
                        // scansbetweenbackup 3 and a total of 4, so value = 0.25 × current + 0.75
                        // × previous. At 14 the weights become 1 and 0.
                        double numScansBetweenInt = fileScanNumber - downScannumber;
                        double scansbetweenbackup = Math.Abs(currentScan - fileScanNumber);
                        double scansbetween = Math.Abs(currentScan - downScannumber);
                        if (downScan == null)
                        {
                            interpolatedTvuValue = tvuValue;
                            interpolatedHvuValue = hvuValue;
                        }
                        else if (scansbetween == 0)
                        {
                            // The scan being filled has the previous line's own number, so the
                            // current values are taken unweighted.
                            interpolatedTvuValue = tvuValue;
                            interpolatedHvuValue = hvuValue;
                        }
                        else
                        {
                            interpolatedTvuValue = ((scansbetween / numScansBetweenInt) * tvuValue) +
                                                   ((scansbetweenbackup / numScansBetweenInt) * backupTvuValue);
                            interpolatedHvuValue = ((scansbetween / numScansBetweenInt) * hvuValue) +
                                                   ((scansbetweenbackup / numScansBetweenInt) * backupHvuValue);
                        }

                        // The int casts truncate toward zero, so only whole units of TPUScale are
                        // kept. Vertical goes to x and horizontal to y, matching the two getters.
                        int vertical = (int)(interpolatedTvuValue * 1.96 * SelroNor.TPUReader.TPUScale);
                        int horisontal = (int)(interpolatedHvuValue * 2.45 * SelroNor.TPUReader.TPUScale);


                        EVector2D twoDpoint = new EVector2D(vertical, horisontal);
                        scanLine.Add(twoDpoint);
                    }

                    // Picking out the right map for the right head and adding the scan and scan line
                    if (topS.ContainsKey(currentScan) == true)
                    {
                        // Each counter for heads 0 to 3 only rises, so a given scan and head pair
                        // is added once and Add meets no duplicate key.
                        topS[currentScan].Add(currentHead, scanLine);
                    }
                    else
                    {
                        Dictionary<int, List<EVector2D>> topSTemp = new Dictionary<int, List<EVector2D>>();
                        topSTemp.Add(currentHead, scanLine);
                        topS.Add(currentScan, topSTemp);
                    }
                    currentScan++;
                }


                // Sets the current scan number and scan line in right head
                switch (currentHead)
                {
                    case 0:
                        // Saves where filling stopped (one past this line's number when the loop
                        // ran) and this line as the head's previous line for the next
                        // interpolation.
                        headID0_scanLine = currentScan;
                        downScan0 = scanLineFromFile;
                        downScannumber0 = scanLineFromFile.scanNumber;
                        break;
                    case 1:
                        headID1_scanLine = currentScan;
                        downScan1 = scanLineFromFile;
                        downScannumber1 = scanLineFromFile.scanNumber;
                        break;
                    case 2:
                        headID2_scanLine = currentScan;
                        downScan2 = scanLineFromFile;
                        downScannumber2 = scanLineFromFile.scanNumber;
                        break;
                    case 3:
                        headID3_scanLine = currentScan;
                        downScan3 = scanLineFromFile;
                        downScannumber3 = scanLineFromFile.scanNumber;
                        break;
                    default:
                        break;
                }
            }

            // A block with no stored lines is not put in the map, so both getters return -1.0 for
            // it.
            if (topS.Count > 0)
            {
                scanPointsDictionaryhead.Add(blockID, topS);
                scanIDList.Add(blockID);
            }
            else
            {
                missingIDList.Add(blockID);
            }

            return true;
        }

        /// <summary>
        /// True when a previous line exists and has as many beams as the new one; only the counts
        /// are compared, not scan or head numbers.
        /// </summary>
        private bool lastScanMatches(SelroNor.TPUReader.ScanTPU lastScan, SelroNor.TPUReader.ScanTPU scanTpu)
        {
            if (lastScan == null)
            {
                return false;
            }

            int lastScanNum = lastScan.scanUncertainty_m.Count;
            int nextScanNum = scanTpu.scanUncertainty_m.Count;

            if (lastScanNum == nextScanNum)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
