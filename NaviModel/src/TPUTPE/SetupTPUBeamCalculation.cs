/*
 * Computes a propagated uncertainty for each beam of selected echo-sounder scans in a block by
 * re-running the beam geometry once per uncertainty parameter. For each chosen scan,
 * setupTPEValues builds one geometry array per active parameter, applying that parameter through
 * getInfoTPE_ or through temporary changes to the beam and the sound velocity. Calc turns each
 * array into a 3D point, NewMethod1 measures every point against the Total point as horizontal and
 * vertical offsets, and eeee adds a root-sum-square Total row before BlockTPU writes the scan.
 * setupTPEValues and NewMethod1 walk the same dictionary and must skip exactly the same keys so
 * their array indices line up. The DBScan scratch fields, NERawBeam fields and the calculator's
 * m_Constants are shared state that each parameter pass overwrites and partly restores.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using System.Collections.Generic;
using System;
using Alvetro.Utils;
using static SelroNor.NaviEditBlock;
using static SelroNor.NaviEditBlock.BeamCollection;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// Static helper that queues and runs the per-block uncertainty calculation and holds the
    /// geometry math it uses.
    /// </summary>
    class SetupTPUBeamCalculation
    {
        /// <summary>
        /// Does no calculation itself; it adds a named command to GlobalSingleton.CmdManager, and
        /// the block is processed when that command runs, with the progress callback the command
        /// supplies.
        /// </summary>
        public static void startTpuCalculation(NaviEditBlock block, Dictionary<VesselSetup.TPEParameters, double> parameters, VesselSetup.EchoSounderUncertaintyCalc EchoSounderUncertaintyCalculator, int NthScanNumber, TPUReader tpuDataStruct)
        {
            GlobalSingleton.CmdManager.Add("TPU calculation", new simpleCommand((object param, progressCallback progress) =>
            {
                CalulateTpuValuesForBlock(block, NthScanNumber, parameters, EchoSounderUncertaintyCalculator, tpuDataStruct, progress);
            }));
        }

        /// <summary>
        /// Runs the whole block pass: a null block returns with nothing written, and any exception
        /// is caught here so the writer is closed, reading is re-enabled and the error is reported
        /// and logged instead of propagating to the caller.
        /// </summary>
        public static void CalulateTpuValuesForBlock(NaviEditBlock block, int NthScanNumber, Dictionary<VesselSetup.TPEParameters, double> parameters, VesselSetup.EchoSounderUncertaintyCalc echoSounderUncertaintyCalculator, TPUReader tpuDataWriter, progressCallback progress)
        {

            if (block == null)
            {
                return;
            }

            TPUReader.BlockTPU blockTPU = null;

            try
            {
                BeamCollection bc = new NaviEditBlock.BeamCollection(block);
                bool writeValues = true;
                // With no reader supplied, every value is written; otherwise the reader's
                // _writeAllValues setting decides.
                if (tpuDataWriter != null)
                {
                    writeValues = tpuDataWriter._writeAllValues;
                }
                int sensorIndex = block.getPrimarySeq(Sensors.EchoSounder);
                blockTPU = new TPUReader.BlockTPU(block.name, block.ID, block.name, "", sensorIndex, block.StartTime, block.EndTime, writeValues);
                string rangeEq = echoSounderUncertaintyCalculator.m_sBeamRangeUncertaintyEq;
                string phaseEq = echoSounderUncertaintyCalculator.m_sPhaseBeamAngleUncertaintyEq;
                string ampEq = echoSounderUncertaintyCalculator.m_sAmplitudeBeamAngleUncertaintyEq;

                // The header is written once, before any scan, with the parameter set and the
                // three sounder uncertainty equations.
                blockTPU.writeheader(parameters, true, rangeEq, phaseEq, ampEq);
                // Reading is blocked while the result file is written; both the success path and
                // the catch block set _canReadFiles back to true.
                if (tpuDataWriter != null)
                {
                    tpuDataWriter._canReadFiles = false;
                }

                // Scans are thinned to every Nth ping, always keeping the last one, so cost scales
                // with NthScanNumber.
                List<scanindex> scans = getEveryNthScan(bc, NthScanNumber);
                for (int s = 0; s < scans.Count; s++)
                {
                    scanindex scanindex = scans[s];
                    DBScan scan = scanindex.scan;

    if (progress != null)
                    {
                        // Fraction of scans already done: for 200 scans, s = 50 gives 0.25; the
                        // value stays below 1 inside the loop.
                        double prog = 1.0 * s / scans.Count;
                        progress(prog, "TPU calculation " + block.name);
                    }

                    // Cleared here and set back to true by GetSetupValues once the geometry for
                    // this scan is rebuilt.
                    scan.calculated = false;
                    // Three stages: per-parameter geometry arrays for each beam, then
                    // per-parameter offsets from the Total point, then per-parameter magnitudes
                    // with a Total row at index 0.
                    List<List<double[]>> Tvalues = setupTPEValues(bc, scan, parameters, echoSounderUncertaintyCalculator);
                    List<List<UUU>> Tresult = uuuuu(parameters, Tvalues);
                    List<List<UUU>> Vresult = yyyyy(parameters, Tresult);

                    TPUReader.ScanTPU scanTPU = new TPUReader.ScanTPU();
                    scanTPU.NumberOfBeams = scan.beams.Length;
                    scanTPU.headNumber = scan.sounderNumber;
                    scanTPU.time = scan.txTime_s;

                    // The scan number is the scan's position in the block's scanData list, so with
                    // two heads both heads of one ping get consecutive numbers.
                    scanTPU.scanNumber = scanindex.index;
                    blockTPU.WriteScanResultToFile(Vresult, scanTPU);
                }
                blockTPU.closeWriter();
                if (tpuDataWriter != null)
                {
                    tpuDataWriter._canReadFiles = true;

                    // The result list is only created if missing; the block is registered by
                    // adding its name to blockResultIDList.
                    if (tpuDataWriter.m_ResultList == null)
                    {
                        tpuDataWriter.m_ResultList = new List<TPUReader.BlockTPU>();
                    }
                    tpuDataWriter.blockResultIDList.Add(block.name);
                }
            }
            catch (Exception)
            {
                // blockTPU is still null if the failure happened before it was constructed, so
                // there is no writer to close.
                if (blockTPU != null)
                {
                    blockTPU.closeWriter();
                }
                if (tpuDataWriter != null)
                {
                    tpuDataWriter._canReadFiles = true;
                }
                // Both the message box and the log entry are queued through MF_BeginInvoke rather
                // than run on this command's thread.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    EMessageBox.ShowError("Something went wrong during TPU calculation. Please help us find the source of the problem by contacting our support", block.name);
                }));
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Error calculating TPU for block " + block.name);
                }));
            }
        }

        /// <summary>
        /// Applies eeee to each beam's list of offsets; the result holds, per beam, a Total row
        /// first and then one row per nonzero parameter.
        /// </summary>
        private static List<List<UUU>> yyyyy(Dictionary<VesselSetup.TPEParameters, double> parameters, List<List<UUU>> Tresult)
        {
            List<List<UUU>> list = new List<List<UUU>>();

            foreach (List<UUU> singleBeam in Tresult)
            {
                List<UUU> singlebeamTotal = eeee(parameters, singleBeam);
                list.Add(singlebeamTotal);
            }
            return list;
        }

        /// <summary>
        /// Turns each beam's list of geometry arrays into offsets from the Total point; beams with
        /// no arrays yield empty lists.
        /// </summary>
        private static List<List<UUU>> uuuuu(Dictionary<VesselSetup.TPEParameters, double> parameters, List<List<double[]>> SetupValues)
        {
            List<List<UUU>> list = new List<List<UUU>>();

            foreach (List<double[]> beam in SetupValues)
            {
                List<UUU> singleBeam = NewMethod1(parameters, beam);
                list.Add(singleBeam);
            }
            return list;
        }

        /// <summary>
        /// Builds each parameter's contribution and their root-sum-square Total; horizontal (x) and
        /// vertical (y) are summed separately. Keys come from the same dictionary, so the lookup
        /// finds every item type.
        /// </summary>
        private static List<UUU> eeee(Dictionary<VesselSetup.TPEParameters, double> ParameterInfoList, List<UUU> singlebeam)
        {
            List<UUU> totalresult = new List<UUU>();
            double sumforerste = 0;
            double sumforsecond = 0;
            int unit = 1;
            foreach (UUU item in singlebeam)
            {
                double denominator = ParameterInfoList[item.type];
                double denominator_squared = denominator;
                // Zero-valued parameters carry the (0,0) placeholders from NewMethod1 and are
                // dropped from the output; the two Z_position keys are kept even at zero because
                // their offset comes from the sounder model, not from the value.
                if (denominator == 0 && item.type != VesselSetup.TPEParameters.Z_position_at_ALC_Bearingdeg && item.type != VesselSetup.TPEParameters.Z_position_at_ALC_Titledeg)
                {
                    unit = unit + 1;
                    continue;
                }
                // Dividing by the value and then multiplying by its square again gives x squared:
                // x = 0.03, value = 2 gives 0.015 squared times 4, which is 0.0009.
                double renu_d = item.x / denominator_squared;
                double renu_p = item.y / denominator_squared;
                double segment1 = renu_d * renu_d * denominator * denominator;
                double segment2 = renu_p * renu_p * denominator * denominator;
                // For the Z_position keys the square is taken directly, since their dictionary
                // value may be zero and would otherwise divide by zero.
                if (item.type == VesselSetup.TPEParameters.Z_position_at_ALC_Bearingdeg || item.type == VesselSetup.TPEParameters.Z_position_at_ALC_Titledeg)
                {
                    segment1 = item.x * item.x;
                    segment2 = item.y * item.y;
                }
                sumforerste += segment1;
                sumforsecond += segment2;
                // Each row stores the root of its square, i.e. the absolute offset; two rows of
                // 0.03 and 0.04 give a Total of sqrt(0.0009 + 0.0016) = 0.05.
                totalresult.Add(new UUU(item.type, Math.Sqrt(Math.Abs(segment1))
                    ,
                    Math.Sqrt(Math.Abs(segment2))
                    ));
                unit = unit + 1;
            }
            // An empty beam gets no Total row, so its output list stays empty.
            if (singlebeam.Count > 0)
            {
                // The Total row is also inserted into the caller's list, so Tresult changes as a
                // side effect of this call.
                singlebeam.Insert(0, new UUU(VesselSetup.TPEParameters.Total, Math.Sqrt(sumforerste), Math.Sqrt(sumforsecond)));
                totalresult.Insert(0, new UUU(VesselSetup.TPEParameters.Total, Math.Sqrt(sumforerste), Math.Sqrt(sumforsecond)));
            }
            return totalresult;
        }

        /// <summary>
        /// Converts a beam's geometry arrays into offsets from the Total point, using the same
        /// dictionary order and skip rule as setupTPEValues so that beam[count] belongs to the
        /// current key.
        /// </summary>
        private static List<UUU> NewMethod1(Dictionary<VesselSetup.TPEParameters, double> ParameterInfoList, List<double[]> beam)
        {
            List<UUU> list = new List<UUU>();
            EVector3D Vall = new EVector3D();
            int count = 0;
            // An empty list comes from a null beam in setupTPEValues.
            if (beam.Count == 0)
            {
                return list;
            }
            foreach (var item in ParameterInfoList)
            {
                // Skipped keys get a (0,0) row but consume no array, keeping count aligned with
                // the arrays actually built.
                if (item.Key != VesselSetup.TPEParameters.Total && item.Key != VesselSetup.TPEParameters.Z_position_at_ALC_Titledeg && item.Key != VesselSetup.TPEParameters.Z_position_at_ALC_Bearingdeg && Math.Abs(item.Value) < double.Epsilon)
                {
                    list.Add(new UUU(item.Key, 0, 0));
                    continue;
                }
                EVector3D V = Calc(beam[count]);
                count++;
                // The Total point becomes the reference; keys met before Total is enumerated are
                // measured against the freshly constructed Vall instead.
                if (item.Key == VesselSetup.TPEParameters.Total)
                {
                    Vall = V;
                }
                else
                {
                    // For an offset of (3, 4, -5) the horizontal part is 5 and the vertical part
                    // is 5, both stored as 0.05 after the 0.01 scale.
                    double resultx = V.x - Vall.x;
                    double resulty = V.y - Vall.y;
                    double resultz = V.z - Vall.z;
                    double Ra = Math.Sqrt(resultx * resultx + resulty * resulty);
                    double Rc = Math.Abs(resultz);
                    list.Add(new UUU(item.Key, Ra * 0.01, Rc * 0.01));
                }
            }
            return list;
        }

        /// <summary>
        /// Selects every Nth ping, keeping all heads of each selected ping and always ending on the
        /// last ping. With 10 scans, one head and N = 4 it picks pings 0, 4, 8 and 9.
        /// </summary>
        private static List<scanindex> getEveryNthScan(NaviEditBlock.BeamCollection scans, int NthScanNumber)
        {
            List<scanindex> scanIndex = new List<scanindex>();
            if (scans.scanData.Count == 0)
            {
                return scanIndex;
            }
            // A zero or negative step is raised to 1 so the loop always advances.
            int everyNthScan = Math.Max(1, NthScanNumber);
            int numheads = getNumberOfHeads(scans);
            // Index of the last ping; integer division means a leftover scan, when the count is
            // not a multiple of the head count, is never selected.
            int endLoop = (scans.scanData.Count / numheads) - 1;
            int i = 0;
            while (true)
            {
                addScanForEachHead(i, numheads, scanIndex, scans.scanData);
                if (i == endLoop)
                {
                    break;
                }
                i += everyNthScan;
                // Clamping onto endLoop makes the next pass add the last ping and then stop;
                // without it the loop would jump past endLoop and never meet the equality break.
                if (i > endLoop)
                {
                    i = endLoop;
                }
            }
            return scanIndex;
        }

        /// <summary>
        /// Two heads if a second echo mounting exists, otherwise one.
        /// </summary>
        private static int getNumberOfHeads(NaviEditBlock.BeamCollection scans)
        {
            if (scans.vesselInfo.getEchoMounting(1) != null) { return 2; } else { return 1; };
        }

        /// <summary>
        /// Scans are taken as interleaved by head, so ping index with two heads maps to scanData
        /// positions 2*index and 2*index+1.
        /// </summary>
        private static void addScanForEachHead(int index, int numheads, List<scanindex> vv, List<NaviEditBlock.BeamCollection.DBScan> scanData)
        {
            for (int i = 0; i < numheads; i++)
            {
                int indexInScans = index * numheads + i;
                vv.Add(new scanindex(indexInScans, scanData[indexInScans]));
            }
        }

        /// <summary>
        /// Turns one geometry array from AddSingleBeamSetup into a 3D point: slots 2-4 are the
        /// transmit-to-receive offset V, slot 5 the half path length, slot 6 the bearing sine, slot
        /// 0 the corrected tilt, slots 8-13 two matrix columns and slots 14-16 the head position
        /// added at the end.
        /// </summary>
        private static EVector3D Calc(double[] setupvalues) //TPE calculation
        {
            double Vx = setupvalues[2];
            double Vy = setupvalues[3];
            double Vz = setupvalues[4];
            double length = setupvalues[5];
            double s = setupvalues[6];
            // c is the sine of the corrected tilt, while s is the stored bearing sine, so both
            // cone angles enter as sines.
            double c = Math.Sin(setupvalues[0]);
            double m31 = setupvalues[8];
            double m34 = setupvalues[9];
            double m37 = setupvalues[10];
            double m21 = setupvalues[11];
            double m24 = setupvalues[12];
            double m27 = setupvalues[13];
            // n1 is the cross product of the receive vector (m31, m34, m37) and the transmit
            // vector (m21, m24, m27); n2 and n3 are n1 crossed with each of them. If the two
            // vectors are parallel, n1 is zero, det is zero and the point becomes non-finite.
            double n11 = m34 * m27 - m37 * m24;
            double n21 = m37 * m21 - m31 * m27;
            double n31 = m31 * m24 - m34 * m21;
            double n12 = n21 * m37 - m34 * n31;
            double n22 = n31 * m31 - m37 * n11;
            double n32 = n11 * m34 - m31 * n21;
            double n13 = n21 * m27 - m24 * n31;
            double n23 = n31 * m21 - m27 * n11;
            double n33 = n11 * m24 - m21 * n21;
            // P holds a 3x3 inverse built from the n vectors and scaled by 1/det; applying it to
            // cxx and cyy gives the coefficients along n1 and n2 for the base point and its
            // direction.
            double det = 2 * (n11 * (-n22 * n33 + n23 * n32) + n12 * (-n23 * n31 + n33 * n21) - n13 * (n21 * n32 - n31 * n22));
            double dd = 1 / det;
            double P00 = (n22 * n33 * -1 - n23 * n32 * -1) * dd;
            double P01 = (n23 * -1 * 2 * n31 - n33 * -1 * 2 * n21) * dd;
            double P02 = (2 * n21 * n32 - 2 * n31 * n22) * dd;
            double P10 = (n32 * n13 * -1 - n12 * n33 * -1) * dd;
            double P11 = (n33 * -1 * 2 * n11 - n13 * -1 * 2 * n31) * dd;
            double P12 = (2 * n31 * n12 - 2 * n11 * n32) * dd;
            double P20 = (n12 * n23 * -1 - n22 * n13 * -1) * dd;
            double P21 = (n13 * -1 * 2 * n21 - n23 * -1 * 2 * n11) * dd;
            double P22 = (2 * n11 * n22 - 2 * n21 * n12) * dd;
            double cxx1 = (m21 * c - m31 * s) * length - Vx;
            double cxx2 = (m24 * c - m34 * s) * length - Vy;
            double cxx3 = (m27 * c - m37 * s) * length - Vz;
            double cyy1 = m21 * c + m31 * s;
            double cyy2 = m24 * c + m34 * s;
            double cyy3 = m27 * c + m37 * s;
            double dxx = (P00 * cxx1 + P10 * cxx2 + P20 * cxx3);
            double dxy = (P01 * cxx1 + P11 * cxx2 + P21 * cxx3);
            double dyx = (P00 * cyy1 + P10 * cyy2 + P20 * cyy3);
            double dyy = (P01 * cyy1 + P11 * cyy2 + P21 * cyy3);
            // (_X0, _Y0, _Z0) is a base point on the line along n1 where the transmit and receive
            // cone conditions are met.
            double _X0 = Vx + m31 * s * length + n11 * dxx + n12 * dxy;
            double _Y0 = Vy + m34 * s * length + n21 * dxx + n22 * dxy;
            double _Z0 = Vz + m37 * s * length + n31 * dxx + n32 * dxy;
            double _X1 = n11 * dyx + n12 * dyy - m31 * s;
            double _Y1 = n21 * dyx + n22 * dyy - m34 * s;
            double _Z1 = n31 * dyx + n32 * dyy - m37 * s;
            double offset = 0;
            double _inside;
            double px = _X0 + _X1 * offset - Vx;
            double py = _Y0 + _Y1 * offset - Vy;
            double pz = _Z0 + _Z1 * offset - Vz;
            // Solves |p + t·n1|² = L² for t, with p the base point relative to V and L the half
            // length. Example: n1 = (0,0,1), p = (3,0,0), L = 5 gives coefficients 1, 0, -16,
            // discriminant 64 and roots ±4.
            double bp11 = n11 * n11 + n21 * n21 + n31 * n31;
            double bp12 = n11 * px + n21 * py + n31 * pz;
            bp12 = bp12 * 2;
            double bp13 = px * px + py * py + pz * pz;
            bp13 = bp13 - (length - offset) * (length - offset);
            det = bp12 * bp12 - 4 * bp11 * bp13;
            // If the line misses the sphere around V, the same sphere test is repeated about the
            // transmitter origin instead.
            if (det < 0)
            {
                px = _X0 + _X1 * offset;
                py = _Y0 + _Y1 * offset;
                pz = _Z0 + _Z1 * offset;
                bp12 = n11 * px + n21 * py + n31 * pz;
                bp12 = bp12 * 2;
                bp13 = px * px + py * py + pz * pz;
                bp13 = bp13 - (length - offset) * (length - offset);
                det = bp12 * bp12 - 4 * bp11 * bp13;
            }
            if (det >= 0)
            {
                det = Math.Sqrt(det);
                double x1 = (-bp12 + det) / (2 * bp11);
                double x2 = (-bp12 - det) / (2 * bp11);
                // The sign of n1's z component picks which of the two crossings is used; in the
                // example above, n31 = 1 selects t = 4.
                if (n31 > 0)
                    _inside = Math.Max(x1, x2);
                else
                    _inside = Math.Min(x1, x2);
            }
            else
                _inside = 0d;
            // With no crossing, t stays 0 and the point is the base point shifted by the head
            // position.
            double _X = _X0 + n11 * _inside + setupvalues[14];
            double _Y = _Y0 + n21 * _inside + setupvalues[15];
            double _Z = _Z0 + n31 * _inside + setupvalues[16];
            return new EVector3D(_X, _Y, _Z);
        }

        /// <summary>
        /// Builds, for each beam, one geometry array per active parameter. Each array is made by
        /// applying only that parameter to the shared scan and beam state, building the geometry,
        /// then undoing the temporary changes.
        /// </summary>
        private static List<List<double[]>> setupTPEValues(BeamCollection bc, DBScan scan, Dictionary<VesselSetup.TPEParameters, double> parameters, VesselSetup.EchoSounderUncertaintyCalc EchoSounderUncCalculator)
        {
            List<List<double[]>> list = new List<List<double[]>>();
            for (int beamIndex = 0; beamIndex < scan.beams.Length; beamIndex++)
            {
                // These saved states are reset for every beam: the first parameter's getInfoTPE_
                // results are stored, and later parameters start from that stored state rather
                // than from the previous parameter's output.
                EMatrix3D savedRxMatrix = new EMatrix3D();
                EMatrix3D savedTxMatrix = new EMatrix3D();
                EVector3D txVectorB = new EVector3D();
                EVector3D txVectorA = new EVector3D();
                EVector3D savedTxVectorB = new EVector3D();
                EVector3D savedTxVectorA = new EVector3D();
                EVector3D rxVectorB = new EVector3D();
                EVector3D rxVectorA = new EVector3D();
                EVector3D savedRxVectorB = new EVector3D();
                EVector3D savedRxVectorA = new EVector3D();
                bool firstRx = true;
                bool firstTx = true;
                double rxThetax = 0;
                double rxThetay = 0;
                double rxThetaz = 0;
                double rxHeight = 0;
                double rxPingSpeed = 0;
                double txThetax = 0;
                double txThetay = 0;
                double txThetaz = 0;
                double txHeight = 0;
                double txPingSpeed = 0;
                List<double[]> beamSetups = new List<double[]>();
                foreach (var item in parameters)
                {
                    VesselSetup.TPEParameters key = item.Key;
                    double value = item.Value;
                    NERawBeam r = scan.beams[beamIndex];
                    // A null beam is skipped for every parameter, leaving an empty list for that
                    // beam.
                    if (r == null) continue;
                    
                    // This skip rule must match NewMethod1 exactly, or arrays will be paired with
                    // the wrong keys.
                    if (key != VesselSetup.TPEParameters.Total && key != VesselSetup.TPEParameters.Z_position_at_ALC_Bearingdeg && key != VesselSetup.TPEParameters.Z_position_at_ALC_Titledeg && Math.Abs(value) < double.Epsilon)
                    {
                        continue;
                    }
                    vesselInfo vesselInfo;
                    DBSoundVel sv;
                    sensorInfo si;
                    sensorInfo RXsi;
                    double intTxTime_s;
                    double lastTravelTime;
                    double xScale;
                    double yScale;
                    double rollTx;
                    double pitchTx;
                    double cosTxMountHeading;
                    double sinTxMountHeading;
                    EMatrix3D mountingMatRx;
                    // Called once per parameter; it resets intTxTime_s and lastTravelTime to -1,
                    // so the transmit and receive branches below run for every parameter.
                    GetSetupValues(bc, scan, out vesselInfo, out sv, out si, out RXsi, out intTxTime_s, out lastTravelTime, out xScale, out yScale, out rollTx, out pitchTx, out cosTxMountHeading, out sinTxMountHeading, out mountingMatRx);
                    float initialBearing;
                    double lengthForPTM_TPE;
                    if (scan.txDuration_s != 0 || intTxTime_s == -1d)
                    {
                        // Each beam's transmit time is shifted by txDuration_s times its index,
                        // plus the sensor time offset; txDuration_s = 0.001 and beam 10 add 0.01
                        // s.
                        intTxTime_s = scan.txTime_s + si.timeOffset_s + scan.txDuration_s * beamIndex;
                        if (!firstTx)
                        {
                            txVectorA = savedTxVectorA;
                            scan.tmpMatrix = new EMatrix3D(savedTxMatrix);
                            txVectorB = savedTxVectorB;
                        }
                        double interpolationTime = intTxTime_s;
                        // scan.txPos, scan.tmpMatrix and scan.Vangle are shared scratch fields of
                        // the scan; getInfoTPE_ is given the current parameter entry and whether
                        // this is the first call.
                        vesselInfo.getInfoTPE_(interpolationTime, ref scan.txPos, ref scan.tmpMatrix, out scan.Vangle, ref txVectorA, ref txVectorB, ref txThetax, ref txThetay, ref txThetaz, ref txHeight, ref txPingSpeed, item, firstTx);
                        if (firstTx)
                        {
                            savedTxVectorA = txVectorA;
                            savedTxMatrix = new EMatrix3D(scan.tmpMatrix);
                            savedTxVectorB = txVectorB;
                            firstTx = false;
                        }
                        EMatrix3D mountingMat = si.AngleMatrix;
                        // This is the only place mountingMatRx gets a value, so the receive branch
                        // relies on this branch having run first.
                        mountingMatRx = RXsi.AngleMatrix;
                        scan.tmpVector = new EVector3D();
                        scan.tmpVector2 = new EVector3D();
                        // The transmit sensor position is rotated by tmpMatrix and added to txPos;
                        // txMat combines the same rotation with the mounting matrix.
                        scan.tmpMatrix.multiply(si.Position, scan.tmpVector);
                        scan.txPos.Add(scan.tmpVector);
                        
                        xScale = vesselInfo.xScale;
                        yScale = vesselInfo.yScale;
                        lastTravelTime = -1;
                        scan.tmpMatrix.multiply(mountingMat, scan.txMat);
                    }
                    // Transmit-time angles are converted from degrees to radians here, before the
                    // receive call overwrites scan.Vangle.
                    if (scan.rollCorrected || scan.pitchCorrected)
                    {
                        rollTx = scan.Vangle[0] * Math.PI / 180;
                        pitchTx = scan.Vangle[1] * Math.PI / 180;
                    }
                    r.filtered = true;
                    initialBearing = 0;
                    lengthForPTM_TPE = 0;
                    // For the tilt key, the sounder range uncertainty is added to this beam's
                    // travel time; the original time and bearing are kept so they can be restored
                    // after the array is built.
                    if (key == VesselSetup.TPEParameters.Z_position_at_ALC_Titledeg)
                    {
                        lengthForPTM_TPE = r.travelTime_s;
                        initialBearing = r.bearing_rad;
                        int index = 17;
                        // Slots 17, 18, 1 and 19 of m_Constants receive range, sound velocity,
                        // bearing and tilt before the calculator is queried.
                        EchoSounderUncCalculator.m_Constants[index] = r.travelTime_s * scan.soundVel;
                        int index2 = 18;
                        EchoSounderUncCalculator.m_Constants[index2] = scan.soundVel;
                        EchoSounderUncCalculator.m_Constants[1] = r.bearing_rad;
                        int index3 = 19;
                        EchoSounderUncCalculator.m_Constants[index3] = r.tilt_rad;
                        double TslantCor = EchoSounderUncCalculator.getSounderRangeUncertainty();
                        // A range uncertainty of 0.15 at a sound velocity of 1500 adds 0.0001 to
                        // the travel time.
                        double sr_tw_sc = TslantCor / scan.soundVel;
                        r.travelTime_s += (float)sr_tw_sc;
                    }
                    if (key == VesselSetup.TPEParameters.Z_position_at_ALC_Bearingdeg)
                    {
                        lengthForPTM_TPE = r.travelTime_s;
                        initialBearing = r.bearing_rad;
                        int index = 17;
                        EchoSounderUncCalculator.m_Constants[index] = r.travelTime_s * scan.soundVel;
                        int index2 = 18;
                        EchoSounderUncCalculator.m_Constants[index2] = scan.soundVel;
                        EchoSounderUncCalculator.m_Constants[1] = r.bearing_rad;
                        int index3 = 19;
                        EchoSounderUncCalculator.m_Constants[index3] = r.tilt_rad;
                        // Mode selection from the quality byte: when m_Constants[30] is positive,
                        // bit 1 set gives 1, else bit 0 set gives 2, else -1; Q = 3 gives 1 and Q
                        // = 1 gives 2.
                        double ModeID = EchoSounderUncCalculator.m_Constants[30];
                        int ModeIdfan = -1;
                        if (ModeID > 0)
                        {
                            byte q = r.Q;
                            bool IQData = (q & 0x1) != 0;
                            if ((q & 0x2) != 0)
                            {
                                ModeIdfan = 1;
                            }
                            else if (IQData)
                                ModeIdfan = 2;
                        }
                        double AngleUncertainty = EchoSounderUncCalculator.getSounderAngleUncertainty(ModeIdfan);
                        // The angle uncertainty is taken in degrees and added to the bearing in
                        // radians, and the cached sine and cosine are refreshed to match.
                        r.bearing_rad += (float)((AngleUncertainty) * Math.PI / 180);
                        r.sinBearing = Math.Sin(r.bearing_rad);
                        r.cosBearing = Math.Cos(r.bearing_rad);
                    }
                    double tmp_sv = 0.0;
                    // For these two keys the parameter value is added to the scan sound velocity
                    // for this pass only; the saved value is written back at the end of the
                    // iteration.
                    if (key == VesselSetup.TPEParameters.SensorXOffsetm || key == VesselSetup.TPEParameters.SensorYOffsetm)
                    {
                        tmp_sv = scan.soundVel;
                        scan.soundVel = scan.soundVel + value;
                    }
                    // Receive geometry is rebuilt unless the travel time is within 0.001 of the
                    // previous one; after the transmit branch reset it to -1 it is always rebuilt.
                    if (Math.Abs(lastTravelTime - r.travelTime_s) > 0.001)
                    {
                        if (!firstRx)
                        {
                            rxVectorA = savedRxVectorA;
                            scan.tmpMatrix = new EMatrix3D(savedRxMatrix);
                            rxVectorB = savedRxVectorB;
                        }
                        // Receive time is the beam's transmit time plus its possibly perturbed
                        // travel time.
                        double interpolationTime2 = intTxTime_s + (double)r.travelTime_s;
                        vesselInfo.getInfoTPE_(interpolationTime2, ref scan.rxPos, ref scan.tmpMatrix, out scan.Vangle, ref rxVectorA, ref rxVectorB, ref rxThetax, ref rxThetay, ref rxThetaz, ref rxHeight, ref rxPingSpeed, item, firstRx);
                        if (firstRx)
                        {
                            savedRxVectorA = rxVectorA;
                            savedRxMatrix = new EMatrix3D(scan.tmpMatrix);
                            savedRxVectorB = rxVectorB;
                            firstRx = false;
                        }
                        lastTravelTime = MountingMat(scan, RXsi, lastTravelTime, r, mountingMatRx);
                    }
                    // Must follow the receive call, since the bearing correction reads scan.Vangle
                    // at receive time while the tilt correction uses the transmit-time angles.
                    CorrectRollAndPitch(scan, r, cosTxMountHeading, pitchTx, sinTxMountHeading, rollTx);
                    // Length is travel time times the possibly perturbed sound velocity; 0.04 at
                    // 1500 gives 60, stored as 30 in slot 5.
                    beamSetups.Add(AddSingleBeamSetup(15, new EVector3D(scan.txPos), scan.fromTxtoRxPos, scan.txMat, scan.rxMat, r, r.travelTime_s * scan.soundVel, scan.motionCorrected));
                    // Restoring the beam after the array is built stops one parameter's change
                    // from leaking into the next parameter or into the saved data.
                    if (key == VesselSetup.TPEParameters.Z_position_at_ALC_Titledeg || key == VesselSetup.TPEParameters.Z_position_at_ALC_Bearingdeg)
                    {
                        r.travelTime_s = (float)lengthForPTM_TPE;
                        r.bearing_rad = initialBearing;
                        r.sinBearing = Math.Sin(initialBearing);
                        r.cosBearing = Math.Cos(initialBearing);
                    }
                    if (key == VesselSetup.TPEParameters.SensorXOffsetm || key == VesselSetup.TPEParameters.SensorYOffsetm)
                    {
                        scan.soundVel = tmp_sv;
                    }
                }
                list.Add(beamSetups);
            }
            return list;
        }

        /// <summary>
        /// Sets the beam's tilt and bearing corrections only for the corrections enabled on the
        /// scan; a disabled correction leaves the beam's previous value in place.
        /// </summary>
        private static void CorrectRollAndPitch(DBScan scan, NERawBeam r, double cosTxMountHeading, double pitchTx, double sinTxMountHeading, double rollTx)
        {
            if (scan.rollCorrected || scan.pitchCorrected)
            {
                double rollRad = scan.Vangle[0] * Math.PI / 180;
                double pitchRad = scan.Vangle[1] * Math.PI / 180;
                if (scan.pitchCorrected)
                {
                    // With mount heading 0 the tilt correction is minus the transmit pitch: pitch
                    // 0.02 rad gives -0.02.
                    r.tiltCorr_rad = (float)-(cosTxMountHeading * pitchTx - sinTxMountHeading * rollTx);
                }
                if (scan.rollCorrected)
                {
                    // The bearing correction mixes roll and pitch by the mount heading from the
                    // current scan.Vangle.
                    r.bearingCorr_rad = (float)(cosTxMountHeading * rollRad + sinTxMountHeading * pitchRad);
                }
            }
        }

        /// <summary>
        /// Resets per-parameter working values and reads the scan's mounting and filter settings.
        /// It also marks the scan calculated and sets motionCorrected when roll or pitch correction
        /// is on.
        /// </summary>
        private static void GetSetupValues(BeamCollection bc, DBScan scan, out vesselInfo vesselInfo, out DBSoundVel sv, out sensorInfo si, out sensorInfo RXsi, out double intTxTime_s, out double lastTravelTime, out double xScale, out double yScale, out double rollTx, out double pitchTx, out double cosTxMountHeading, out double sinTxMountHeading, out EMatrix3D mountingMatRx)
        {
            vesselInfo = bc.vesselInfo;
            scan.calculated = true;
            sv = bc.soundVel;
            if (!bc.useSVP)
            {
                sv = null;
            }

            vesselInfo.m_bCheckBoxUseBathy = bc.useBathy;
            si = vesselInfo.getEchoMounting(scan.sounderNumber);
            RXsi = vesselInfo.getEchoRXMounting(scan.sounderNumber);
            // Without a separate receive mounting, the transmit mounting is used for both.
            if (RXsi == null)
            {
                RXsi = si;
            }
            // -1 marks both times as not yet computed and forces the transmit and receive branches
            // in setupTPEValues to run.
            intTxTime_s = -1;
            lastTravelTime = -1;
            xScale = 1;
            yScale = 1;
            yScale = 1;
            // Correction flags come from the filter entry indexed by the scan's sounder number.
            scan.rollCorrected = Convert.ToBoolean(bc.filters[scan.sounderNumber].rollCorrected);
            scan.pitchCorrected = Convert.ToBoolean(bc.filters[scan.sounderNumber].pitchCorrected);
            rollTx = pitchTx = cosTxMountHeading = sinTxMountHeading = 0;
            sinTxMountHeading = 0;
            // Mount heading si.Angle.z is taken in degrees; with both corrections off, cos and sin
            // stay 0.
            if (scan.rollCorrected || scan.pitchCorrected)
            {
                cosTxMountHeading = Math.Cos(si.Angle.z * Math.PI / 180);
                sinTxMountHeading = Math.Sin(si.Angle.z * Math.PI / 180);
                scan.motionCorrected = true;
            }
            mountingMatRx = null;
        }

        /// <summary>
        /// Finishes the receive geometry from scan.tmpMatrix: adds the rotated receiver lever arm,
        /// builds rxMat and sets the transmit-to-receive offset that AddSingleBeamSetup stores in
        /// slots 2-4.
        /// </summary>
        private static double MountingMat(DBScan scan, sensorInfo RXsi, double lastTravelTime, NERawBeam r, EMatrix3D mountingMatRx)
        {
            // A zero receiver position adds nothing, so rxPos stays as getInfoTPE_ left it.
            if (!RXsi.Position.isZero())
            {
                scan.tmpVector.set(RXsi.Position);
                scan.tmpMatrix.multiply(scan.tmpVector, scan.tmpVector2);
                scan.rxPos.Add(scan.tmpVector2);
            }
            lastTravelTime = r.travelTime_s;
            // Uses scan.tmpVector and tmpVector2 created in the transmit branch and mountingMatRx
            // assigned there.
            scan.tmpMatrix.multiply(mountingMatRx, scan.rxMat);
            scan.fromTxtoRxPos.set(scan.rxPos);
            scan.fromTxtoRxPos.Sub(scan.txPos);
            return lastTravelTime;
        }

        /// <summary>
        /// Packs one beam's geometry into the array layout Calc reads; the array has
        /// parameterNumber + 3 entries, 18 for the caller's 15.
        /// </summary>
        private static double[] AddSingleBeamSetup(int parameterNumber, EVector3D HeadPosition, EVector3D rxPos, EMatrix3D txMotionAngle, EMatrix3D rxMotionAngle, NERawBeam r, double length, bool motionCorrected)
        {
            double[] setupvalues = new double[parameterNumber + 3];
            setupvalues[0] = r.tilt_rad + r.tiltCorr_rad;
            setupvalues[1] = r.bearing_rad + r.bearingCorr_rad;
            setupvalues[2] = rxPos.x;
            setupvalues[3] = rxPos.y;
            setupvalues[4] = rxPos.z;
            EMatrix3D q = rxMotionAngle;
            EMatrix3D q2 = txMotionAngle;
            // Half of the travel-time length is stored; Calc uses it as the sphere radius around
            // the receiver offset.
            setupvalues[5] = length * 0.5;
            setupvalues[6] = r.sinBearing;
            setupvalues[7] = r.cosBearing;
            // For motion-corrected scans, slots 6 and 7 are recomputed from the corrected bearing.
            // Slot 6 takes the sine and slot 7 the cosine.
            if (motionCorrected)
            {
                setupvalues[6] = Math.Sin((r.bearing_rad + r.bearingCorr_rad));
                setupvalues[7] = Math.Cos((r.bearing_rad + r.bearingCorr_rad));
            }
            // Elements 0, 3 and 6 of the receive matrix data and 1, 4 and 7 of the transmit matrix
            // data become the two vectors Calc crosses.
            setupvalues[8] = q.data[0];
            setupvalues[9] = q.data[3];
            setupvalues[10] = q.data[6];
            setupvalues[11] = q2.data[1];
            setupvalues[12] = q2.data[4];
            setupvalues[13] = q2.data[7];
            // Head position comes from a copy of scan.txPos, so later changes to the scan's
            // scratch vector do not alter stored arrays.
            setupvalues[14] = HeadPosition.x;
            setupvalues[15] = HeadPosition.y;
            setupvalues[16] = HeadPosition.z;
            return setupvalues;
        }

        /// <summary>
        /// Pairs a selected scan with its position in scanData, which becomes the written scan
        /// number.
        /// </summary>
        private class scanindex
        {
            public int index;

            public NaviEditBlock.BeamCollection.DBScan scan;

            public scanindex(int index, NaviEditBlock.BeamCollection.DBScan scan)
            {
                this.index = index;
                this.scan = scan;
            }
        }
    }
}
