/*
 * Holds DataModel's developer test menu and the commands that open views. getMiscTestItems
 * supplies the menu labels, and handleMiscTestItemClick maps a clicked position back to one test
 * handler, so the two lists must stay in the same order. Most view commands build a node, such as
 * a graph, data, bulls-eye, indicator, profile or map view, and add it under the views collection.
 * Some first check the project for pipelines, surveys or waypoints, or ask the user for a choice.
 * The tide test computes TideCalculator phases for the years 1950 to 1999, compares them with
 * tabulated values and plots the differences in a graph form owned by the main form.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Threading;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.EC3D;
using NaviModel.WorkspaceEditor;

namespace NaviModel
{
    public partial class DataModel
    {
        #region Misc tests

        /// <summary>
        /// Dispatches a menu position to a handler. Each test compares nIndex with zero and then
        /// decrements it, so exactly one handler runs for positions 0 to 41 and none runs for a
        /// negative or larger value. For example, nIndex = 2 fails the first two tests (2, then 1)
        /// and matches the third, running onTestCreateDTMfromImage. Position k must match the k-th
        /// label added in getMiscTestItems.
        /// </summary>
        private void handleMiscTestItemClick( int nIndex )
        {
            if ( nIndex-- == 0 )
                onTestGarbageCollect();
            if ( nIndex-- == 0 )
                onCreateTextureFont();
            if ( nIndex-- == 0 )
                onTestCreateDTMfromImage();
            if ( nIndex-- == 0 )
                onTestCreateSlopeDTM();
            if ( nIndex-- == 0 )
                onTestAssert();
            if ( nIndex-- == 0 )
                onTestCrashWithDataFile();
            // Position 6 in the menu list.
            if ( nIndex-- == 0 )
                onTestCrashProgramDivideByZero();
            if ( nIndex-- == 0 )
                onTestCrashProgramOutOfMemory();
            if ( nIndex-- == 0 )
                onTestEFile();
            if ( nIndex-- == 0 )
                onTestControlHierarchy();
            if ( nIndex-- == 0 )
                onTestRobot2();
            if ( nIndex-- == 0 )
                onTestHistogram();
            if ( nIndex-- == 0 )
                onTestColors();
            if ( nIndex-- == 0 )
                onTestCreateGridXyz();
            if ( nIndex-- == 0 )
                onTestVolume();
            if ( nIndex-- == 0 )
                onTestSqlite();
            // Position 16, labelled "Test LOD Surface Simplification".
            if ( nIndex-- == 0 )
                onTestLodMesh();
            if ( nIndex-- == 0 )
                onTestAutoCadPolygonSave();
            if ( nIndex-- == 0 )
                onTest3dsLight();
            if ( nIndex-- == 0 )
                onTestSbdSplit();
            if ( nIndex-- == 0 )
                onTestNegativeCells();
            if ( nIndex-- == 0 )
                onTestShape();
            if ( nIndex-- == 0 )
                onTestShadedRelief();
            if ( nIndex-- == 0 )
                onTestComparePdf();
            if ( nIndex-- == 0 )
                onTestProgressForm();
            if ( nIndex-- == 0 )
                onTestHandleLeak();
            if ( nIndex-- == 0 )
                onTestCompareXyzFiles();
            if ( nIndex-- == 0 )
                onTestVideoWaterfall();
            if ( nIndex-- == 0 )
                onTestPlaneFitting();
            // Position 29, labelled "add xmas cloud".
            if ( nIndex-- == 0 )
                onTestAddXmaxCloud();
            if (nIndex-- == 0)
                onTestPolynomialFitting();
            if (nIndex-- == 0)
                onTestLongRunningOpenCLNoiseCalc();
            if (nIndex-- == 0)
                onTestCurveFitting_jek();
            if (nIndex-- == 0)
                setupImageDrapingTest();
            // Positions 34 and 35 are labelled "Test Least Squares and Diagnostics" and "Test
            // Polynomial Fitting". The label at 35 repeats the one at position 30, so the two
            // entries can only be told apart by their position.
            if (nIndex-- == 0)
                onTestPolynomialFitting1();
            if (nIndex-- == 0)
                onTestPolynomialFitting2();
            if (nIndex-- == 0)
                onCreateXYZSurface();
            if (nIndex-- == 0)
                onMonitorNaviEditPosition();
            if (nIndex-- == 0)
                onProfileAnalyzer();
            if (nIndex-- == 0)
                onTestBending();
            // Position 40, labelled "Test Tide RelativeAmp", runs the tide phase comparison.
            if (nIndex-- == 0)
                onTestPhase19502000();
            if (nIndex-- == 0)
                onTriggerOmmer();
        }

        /// <summary>
        /// Builds a TestNoiseCalculation and runs the calculation only when it holds more than 1000
        /// points. With 1000 points or fewer, nothing happens and no message is shown.
        /// </summary>
        void onTestLongRunningOpenCLNoiseCalc()
        {
            var c = new TestNoiseCalculation();
            if (c.pointsEVector3D.Count > 1000)
            {
                c.makeCalculation();
            }
        }

        /// <summary>
        /// Fills the menu labels in the order the dispatcher expects. A new entry needs both a
        /// label here and a matching test at the same position in handleMiscTestItemClick, or every
        /// later label will run the wrong handler.
        /// </summary>
        void getMiscTestItems(List<string> v)
        {
            v.Add("System.GC.Collect()");
            v.Add("Create texture font");
            v.Add("Create DTM from image");
            v.Add("Create Slope DTM");
            v.Add("Make assert");
            v.Add("Make crash data file");
            v.Add("Make crash, divide by zero");
            v.Add("Make crash, out of memory (managed)");
            v.Add("Test EFile");
            v.Add("Test Control Hierarchy");
            v.Add("Test Robot 2");
            v.Add("Test histogram");
            v.Add("Test Colors");
            v.Add("Create grid xyz");
            v.Add("Check Volume, compare grids");
            v.Add("Test SQLITE");
            v.Add("Test LOD Surface Simplification");
            v.Add("Test AutoCad Polygon saving");
            v.Add("Test Amb/Dif/Spec Light");
            v.Add("Test SBDSplit");
            v.Add("Test Negative Cells");
            v.Add("Test Shape");
            v.Add("Test Shaded Relief");
            v.Add("Test ComparePDF");
            v.Add("Test ProgressForm");
            v.Add("Test handle leak");
            v.Add("Test compare xyz files");
            v.Add("Test video waterfall");
            v.Add("Test test plane fitting");
            v.Add("add xmas cloud");
            v.Add("Test Polynomial Fitting");
            v.Add("Long running OpenCL noise calculation");
            v.Add("Test Curve Fitting (JEK)");
            v.Add("Test Setup for image draping");
            v.Add("Test Least Squares and Diagnostics");
            v.Add("Test Polynomial Fitting");
            v.Add("Create XYZ Surface");
            v.Add("Monitor NaviEdit Position");
            v.Add("Profile Analyzer");
            v.Add("test bending");
            v.Add("Test Tide RelativeAmp");
            v.Add("Trigger Ommer");
        }

        /// <summary>
        /// Appends to the given list the phase of one constituent at 1 January of the given year,
        /// normalized to [0, 360).
        /// </summary>
        static void getPhase(Alvetro.Common.MGeometry.TideCalculator calc, string Constituentname, int year, List<double> phaselistK2)
        {
            // In C#, % keeps the sign of the dividend, so a phase of -30 stays -30 after % 360.
            // The check below turns it into 330.
            double test = calc.GetHarmonicAmplitudeAndPhase(new DateTime(year, 1, 1), Constituentname).Item2 % 360;
            if (test < 0)
            {
                test = test + 360;
            }

            phaselistK2.Add(test);
        }

        /// <summary>
        /// Compares tabulated yearly phases for each tide constituent with those from
        /// TideCalculator and plots the signed difference per year for each constituent.
        /// </summary>
        void onTestPhase19502000()
        {
            var calc = new Alvetro.Common.MGeometry.TideCalculator();
            Dictionary<string,List<double>> PhaselistGiven = new Dictionary<string, List<double> >();

        // from tide_harmonics.pdf, Mawdsley Island Gulf of Mexico
            PhaselistGiven.Add("M2", new List<double>() { 71.3, 172.8, 274.2, 351.0, 92.1,
                                                192.9, 293.5, 9.4, 109.6, 209.7, 309.8, 25.5, 125.7,
                                                226.0, 326.7, 43.1, 144.2, 245.5, 346.9, 64.0, 165.4,
                                                266.8, 8.0, 84.5, 185.3, 285.8, 26.0, 101.8, 201.8,
                                                301.9, 42.0, 117.9, 218.4, 319.1, 60.0, 136.8, 238.1,
                                                339.6, 81.0, 158.1,259.4, 0.5, 101.3, 177.6, 278.0, 18.2,
                                                118.3, 194.0, 294.0, 34.2, 134.5
                });


            // Each list holds one reference phase in degrees per year, in year order starting at
            // 1950. List position i lines up with the calculated phase for year 1950 + i.
            PhaselistGiven.Add("N2", new List<double>() { 215.7, 228.5, 241.2, 216.3, 228.6, 240.7, 252.5,
                                                226.7, 238.2, 249.5, 260.9, 234.8, 246.2, 257.9, 269.8,
                                                244.5, 256.8, 269.4, 282.1, 257.4, 270.1, 282.7, 295.2,
                                                270.0, 282.0, 293.8, 305.3, 279.3, 290.6, 301.9,
                                                313.3, 287.4, 299.2, 311.2, 323.4, 298.4, 311.0,
                                                323.7, 336.4, 311.7, 324.3, 336.7, 348.8, 323.3,
                                                334.9, 346.4, 357.8, 331.7, 343.0, 354.5, 6.1 });

            PhaselistGiven.Add("NU2", new List<double>() { 358.2, 289.2, 220.1, 115.1, 45.6, 335.9, 266.0, 160.1, 89.8, 19.3, 308.8, 202.7,
                                                 132.4, 62.2, 352.3, 246.9, 177.5, 108.2, 39.1, 294.4, 225.3, 156.1,
                                                 86.8, 341.5, 271.7, 201.7, 131.4, 25.3, 314.9, 244.4, 174.0, 68.0,
                                                 358.0, 288.2, 218.6, 113.5, 44.3, 335.2, 266.2, 161.4, 92.2, 22.7,
                                                 313.1, 207.5, 137.4, 67.0, 356.6, 250.4, 180.0, 109.6, 39.4 });


            PhaselistGiven.Add("2N2", new List<double>() { 0.2, 284.2, 208.2, 81.5, 5.1, 288.5, 211.6, 84.0, 6.7, 289.4, 212.0, 84.1, 6.8,
                                                 289.8, 213.0, 85.8, 9.5, 293.2, 217.3, 90.7, 14.8, 298.7, 222.4, 95.4, 18.7,
                                                 301.8, 224.6, 96.8, 19.4, 302.0, 224.7, 97.0, 20.0, 303.2, 226.7, 100.0, 23.8,
                                                 307.8, 231.9, 105.3, 29.2, 312.8, 236.3, 108.9, 31.9, 314.6, 237.3, 109.4, 32.0,
                                                 314.7, 237.6 });
            PhaselistGiven.Add("L2", new List<double>() { 86.6,298.5,147.4,306.1,118.5,322.8,165.4,338.9,153.8,342.4,179.5,5.4,191.0,2.4,194.4,
                                                30.4,230.4,26.6,215.8,57.9,262.8,60.3,245.2,81.8,282.4,99.0,276.4,99.7,297.9,
                                                130.9,310.2,116.6,313.4,159.2,350.3,135.8,334.5,188.0,25.5,166.0,2.2,212.4,49.0,
                                                205.8,30.4,229.4,66.7,242.7,59.3,244.2,83.7});

            PhaselistGiven.Add("J1", new List<double>() { 225.2,317.2,49.1,154.6,245.3,335.0,63.3,164.0,249.0,332.5,55.5,153.2,238.3,
                                                325.2,53.7,157.6,248.4,340.0,71.9,178.0,270.0,1.8,93.1,197.4,286.6,14.3,100.2,198.6,
                                                281.8,4.9,89.1,188.9,276.5,5.6,95.8,201.0,292.7,24.7,116.8,222.8,314.4,45.2,135.2,
                                                237.9,325.0,50.2,134.0,231.1,314.5,39.3,125.8 });

            PhaselistGiven.Add("M1", new List<double>() { 155.3,91.6,22.2,265.5,159.0,85.3,21.9,266.9,155.7,52.4,341.3,252.2,146.5,
                                                36.5,302.6,236.6,147.6,40.3,302.7,237.8,155.2,48.6,307.8,234.9,158.7,51.8,302.5,
                                                198.6,135.7,41.8,291.5,170.8,87.9,30.0,291.6,171.7,82.0,31.2,299.1,179.8,85.9,
                                                33.5,305.0,184.1,79.3,4.9,293.5,176.9,64.8,319.9,251.4 });

            PhaselistGiven.Add("K1", new List<double>() { 9.8,12.1,14.2,17.0,18.3,18.7,18.2,17.6,14.9,11.4,7.7,5.3,2.7,1.2,0.9, 2.4,3.8,
                                                5.6,7.8,11.2,13.4,15.5,17.1,19.0,19.2,18.2,16.2,14.1,10.5,6.8,3.7,2.5,1.5,1.5, 2.4,
                                                4.9,6.9,9.2,11.6,14.8,16.7,18.0,18.7,19.4,18.0,15.6,12.2,9.5,6.0,3.2,1.5
        });

            PhaselistGiven.Add("K2", new List<double>() { 199.5, 204.4, 209.0, 214.7, 217.0, 217.6, 216.0, 214.4, 209.0, 202.6, 195.8,
                                                191.4, 186.2, 182.8, 181.6, 184.4, 186.9, 190.8, 195.4, 202.4, 207.2, 211.5, 214.8,
                                                218.4, 218.2, 215.8, 211.5, 207.6, 200.9, 194.2, 188.2, 185.6, 183.1, 182.6, 184.2,
                                                189.3, 193.5, 198.3, 203.3, 210.0, 213.9, 216.6, 217.6, 218.5, 215.4, 210.3, 204.0, 199.2,
                                                192.7, 187.2, 183.4 });

            PhaselistGiven.Add("O1", new List<double>() { 61.6, 159.8, 258.0, 331.2, 70.3, 170.1, 271.1, 348.2, 92.2, 197.4, 303.2,
                                                 23.0, 126.8, 229.0, 329.8, 44.1, 143.1, 241.6, 339.8, 52.6, 150.7, 249.0, 347.8,
                                                 61.7, 162.0, 263.5, 6.5, 85.7, 191.3, 296.9, 41.6, 119.4, 221.1, 321.4, 60.8,134.2,
                                                 232.6, 330.7, 68.8, 141.6, 240.1, 339.0, 78.7, 154.0, 256.1, 359.7, 104.8, 185.2,
                                                 290.5, 34.6, 137.2 });

            PhaselistGiven.Add("OO1", new List<double>() { 137.6, 46.2, 314.2, 248.5, 153.4, 55.400000000000006, 313.6, 234.4, 122.8, 7.1,250.0,
                                                 162.0, 51.1, 305.2, 204.0, 133.8,39.0, 306.1, 214.3, 150.3, 58.7, 326.4, 232.6,
                                                 163.6, 64.6, 321.1, 212.6, 126.5, 9.8, 253.0, 139.2, 57.5, 313.6, 213.9, 117.6,
                                                 51.0, 318.5, 227.0, 135.6, 71.2, 338.4, 243.8, 146.6, 73.2, 327.7, 217.2, 102.3,
                                                 12.5, 256.5, 144.4, 37.4 });

            PhaselistGiven.Add("Q1", new List<double>() { 206.1, 215.5, 225.0, 196.4, 206.8, 217.9, 230.2, 205.4, 220.7, 237.2, 254.3,
                                                 232.3, 247.4, 260.8, 272.9, 245.5, 255.8, 265.5, 275.0, 246.0, 255.4, 265.0, 275.0,
                                                 247.2, 258.7, 271.5, 285.8, 263.2, 280.1, 297.0, 312.9, 289.0, 301.9, 313.5, 324.2,
                                                 295.8, 305.4, 314.8, 324.2, 295.3, 305.0, 315.2, 326.1, 299.7, 313.0, 327.9, 344.3,
                                                 322.9, 339.5, 354.9,  8.8 });

            PhaselistGiven.Add("MS", new List<double>() { 71.3, 172.8, 274.2, 351.0, 92.1, 192.9, 293.5,
                                                9.4, 109.6, 209.7, 309.8, 25.5, 125.7, 226.0, 326.7,
                                                43.1, 144.2, 245.5, 346.9, 64.0, 165.4, 266.8, 8.0,
                                                84.5, 185.3, 285.8, 26.0, 101.8, 201.8, 301.9, 42.0,
                                                117.9, 218.4, 319.1, 60.0, 136.8, 238.1, 339.6, 81.0,
                                                158.1, 259.4, 0.5, 101.3, 177.6, 278.0, 18.2, 118.3, 194.0
                });

            PhaselistGiven.Add("Mf", new List<double>() { 128.0, 33.2, 298.1, 228.6, 131.6, 32.7,
                                                291.3, 213.1, 105.3, 354.8, 243.4, 159.5, 52.1,
                                                308.1, 207.1, 134.8, 38.0, 302.3, 207.2, 138.90,
                                                44.0, 308.7, 212.4, 141.1, 41.3, 298.8, 193.0,
                                                110.4, 359.3, 248.0, 138.8, 59.0, 316.2, 216.2,
                                                118.4, 48.4, 313.0, 218.1, 123.4, 54.8, 319.2,
                                                222.4, 124.0, 49.6, 305.9, 198.8, 88.8, 3.7,
                                                253.0, 144.9,40.1
        });

            PhaselistGiven.Add("Msf", new List<double>() { 288.7, 187.2, 85.8, 9.0, 267.9, 167.1, 66.5,
                                                350.6, 250.4, 150.3, 50.2, 334.6, 234.3, 134.0, 33.3,
                                                316.9, 215.8, 114.5, 13.1, 296.0, 194.6, 93.2, 352.0,
                                                275.5, 174.7, 74.2, 334.0, 258.2, 158.2, 58.1, 318.0, 242.1,
                                                141.6, 40.9, 300.0, 223.2, 121.9, 20.4, 279.0, 201.9, 100.6,
                                                359.5, 258.7, 182.4, 82.0, 341.8, 241.7, 166.0, 66.0, 325.8, 225.5
        });

            PhaselistGiven.Add("Ssa", new List<double>() { 200.2, 199.7, 199.2, 200.7, 200.2,
                                                199.8, 199.3, 200.8, 200.3, 199.8, 199.3, 200.8,
                                                200.4, 199.9, 199.4, 200.9, 200.4, 199.9, 199.4,
                                                201.0, 200.5, 200.0, 199.5, 201.0, 200.5, 200.0,
                                                199.6, 201.1, 200.6, 200.1, 199.6, 201.1, 200.6,
                                                200.2, 199.7, 201.2, 200.7, 200.2, 199.8, 201.3,
                                                200.8, 200.3, 199.8, 201.3, 200.8, 200.4, 199.9,
                                                201.4, 200.9, 200.4, 200.0 });


            //Get the phases from the tide calculator to compare them with the given ones.
            Dictionary<string, List<double>> PhaselistCalculated = new Dictionary<string, List<double>>();
            // Computes 50 phases per constituent, one for each year from 1950 to 1999. Both
            // dictionaries end up with the same keys.
            foreach (KeyValuePair<string, List<double>> kv in PhaselistGiven)
            {
                //Create phaselist for each ConstituentName
                List<double> Phaselist = new List<double>();
                for (int i = 1950; i < 2000; i++)
                {
                    getPhase(calc,kv.Key, i, Phaselist);
                }
                PhaselistCalculated.Add(kv.Key, Phaselist);
            }
            

            //calc total phase difference given - calculated
            var diffPhasesSumList = new List<Tuple<string,double, List<double>>>();
            foreach (KeyValuePair<string, List<double>> kv in PhaselistGiven)
            {
                var PhaselistGivenTest = kv.Value;
                var PhaselistCalculatedTest = new List<double>();
                // The lookup matches because PhaselistCalculated was built from PhaselistGiven's
                // keys.
                if(PhaselistCalculated.TryGetValue(kv.Key, out PhaselistCalculatedTest))
                {
                    double diffSum = 0;
                    List<double> diffList = new List<double>();
                    // Only the shorter of the two lists is compared, so extra tabulated entries
                    // beyond the calculated years are ignored. diffSum adds absolute differences,
                    // while diffList keeps the signed value given minus calculated; for example,
                    // 71.3 given against 70.0 calculated adds 1.3 to both.
                    for (int i = 0; i < Math.Min(PhaselistGivenTest.Count, PhaselistCalculatedTest.Count); i++)
                    {
                        diffSum += Math.Abs(PhaselistGivenTest[i] - PhaselistCalculatedTest[i]);
                        diffList.Add(PhaselistGivenTest[i] - PhaselistCalculatedTest[i]);
                    }
                    diffPhasesSumList.Add(new Tuple<string,double, List<double>>(kv.Key,diffSum, diffList));
                }
            }

            //Create graph and show it
            var vForm = new SelroNor.EGraphForm("Tide Calculation");
            // Each remaining constituent becomes one graph line, with the year (1950 + i) on x and
            // the signed phase difference on y. L2 and M1 stay in the difference list but are not
            // drawn.
            foreach (var tp in diffPhasesSumList)
            {
                if (tp.Item1 == "L2" || tp.Item1 == "M1") continue; //discard L2 and M1
                var graphPoints = new List<EVector2D>();
                for (int i = 0; i < tp.Item3.Count; i++)
                {
                    double y = tp.Item3[i];
                    double x = 1950 + i;
                    graphPoints.Add(new EVector2D(x, y));
                }
                var gLine = new Alvetro.Utils.GraphPainter.GraphLine(graphPoints);
                gLine.drawType = Alvetro.Utils.GraphPainter.GraphLine.DrawType.lineAndPoints;
                gLine.Name = (tp.Item1 + " Phase Difference");
                vForm.painter.addLine(gLine);
            }
            vForm.painter.XLabel = "Time in years from 1950 to 2000";
            vForm.painter.YLabel = "Phase difference";
            vForm.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.defaultNumberFormatter();
            vForm.Show(GlobalSingleton.MF);
        }
        /// <summary>
        /// Runs wTriggerOmmer on a newly created thread, passing the project found in the data
        /// model. The call returns without waiting for that thread.
        /// </summary>
        void onTriggerOmmer()
        {
            var project = GlobalSingleton.DataModel.getSelectable<EProject>();
            Thread t = new Thread(() => wTriggerOmmer(project));
            t.Start();
        }

        /// <summary>
        /// Runs on the worker thread started by onTriggerOmmer. It reads the child count of the
        /// given selectable and logs it as "num=&lt;count&gt;".
        /// </summary>
        void wTriggerOmmer(ENMSelectable s)
        {
                int count = s.m_Children.Count;
                GlobalSingleton.LogMessage("num=" + count.ToString());
        }

        /// <summary>
        /// Digitizes points on a circle with a radius of 50 at uneven angle steps and graphs the
        /// bending value at each point against its angle.
        /// </summary>
        void onTestBending()
        {
            var circlePoints = new List<EVector3D>();
            var angles = new List<double>();
            double newangle = 0;
            double dAngle = 1;
            double radius = 50;
            // The step starts at 1 degree and grows 5% after each point, so the angles run 0, 1,
            // 2.05, 3.1525 and so on. The loop stops once the next angle would pass 360, so no
            // added angle exceeds 360. circlePoints and angles are filled together, so they stay
            // index-aligned.
            while (true)
            {
                double x = Math.Cos(newangle * Math.PI / 180) * radius;
                double y = Math.Sin(newangle * Math.PI / 180) * radius;

                circlePoints.Add(new EVector3D(x, y, 0));
                angles.Add(newangle);

                newangle += dAngle;
                if (newangle > 360)
                    break;
                dAngle *= 1.05;
            }
            addDigitizedLine(circlePoints, "circle");

            var gPoints = new List<EVector2D>();
            // Uses the angles list for x because the points are not evenly spaced. Index i refers
            // to the same point in both lists.
            for(int i=0; i < circlePoints.Count; i++){
                double angle = Geometry.getBending(circlePoints, i);
                gPoints.Add(new EVector2D(angles[i], angle));
            }


            var gLine = new Alvetro.Utils.GraphPainter.GraphLine(gPoints);
            gLine.drawType = Alvetro.Utils.GraphPainter.GraphLine.DrawType.lineAndPoints;            
            var gform = new SelroNor.EGraphForm("Caption");
            gform.painter.addLine(gLine);
            gform.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.defaultNumberFormatter();
            gform.Show(GlobalSingleton.MF);


        }

		/// <summary>
		/// GetLiveGraphWindowNode may return null, and then no view is added.
		/// </summary>
		public void onNewGraphView()
		{
			GraphWindowNode node = GraphWindowNode.GetLiveGraphWindowNode();
			if (node != null)
			{
                GetDataModel().GetViews().AddChild(node, true);
			}
		}

        /// <summary>
        /// Same pattern as onNewGraphView, using the data view node factory.
        /// </summary>
        public void onNewDataView()
        {
            var node = DataViewWindowNode.GetLiveGraphWindowNode();
            if (node != null)
            {
                GetDataModel().GetViews().AddChild(node, true);
            }
        }

        public void onNewBullsEyeView()
        {
            var node = BullsEyeWindowNode.GetBullsEyeWindowNode();
            if (node != null)
            {
                GetDataModel().GetViews().AddChild(node, true);
            }
        }

        /// <summary>
        /// Opens pipe graphs only when at least one pipeline exists. With exactly one pipeline it
        /// is passed in; with several, pl stays null and onPipeGraphsView receives null.
        /// </summary>
        public void onNewPipeGraphsView()
        {
            EPipeLine pl = null;
            var list = this.getSelectables<EPipeLine>(true);
            if (list.Count == 0)
            {
                EMessageBox.ShowError("No pipelines in project. ", "New Pipe Graphs View");
                return;
            }
            if (list.Count == 1)
                pl = list[0];
            PipeGraphsNode.onPipeGraphsView(pl);
        }

        /// <summary>
        /// The user picks a numeric data type, with "DOL" passed to the selection call. A null
        /// result adds no indicator.
        /// </summary>
        public void onNewLeftRightIndicator()
        {
            var typ = GlobalSingleton.LiveDataHandler.SelectNumericDataType("DOL");
            if (typ != null)
            {
                var node = new LeftRightIndicatorNode(typ);
                GetDataModel().GetViews().AddChild(node, true);
            }
        }   

        /// <summary>
        /// Aligns the new cross profile to the first pipeline when the project has one; otherwise
        /// the alignment target is left unset.
        /// </summary>
        public void onNewCrossProfile()
        {
            var c = new ECrossProfile();
            var pls = GetDataModel().getPipeLines();
            if (pls != null && pls.Count>0)
                c.m_alignToSelectable = pls[0];
            GetDataModel().GetViews().AddChild(c, true);
        }

        /// <summary>
        /// Creates a scan profile for the active survey. An existing scan profile for the same
        /// survey lends its cache, so a second view of that survey reuses it instead of building a
        /// new one.
        /// </summary>
        public void onNewScanProfile()
        {
            var profilesList = GetDataModel().GetViews().getChildsOfType(typeof(Profiles.ScanProfile));
            int idx;
            // idx is the active survey's position in surveyList, or -1 when there is none.
            var surveyList = Profiles.ScanProfile.GetSurveyList(out idx);
            DBSurvey survey = null;

            if (idx > -1)
                survey = surveyList[idx];

            if (survey == null)
            {
                Alvetro.Utils.EMessageBox.ShowError("Unable to create a Scan Profile. No active survey is defined.", "No active survey");
                return;
            }

            // if there is already a Profile with the same survey, get profile cache.  Otherwise create a new profile cache.
            Profiles.ScanProfileCache spc = null;
            int cacheIdx = -1;
            // Matches by survey name. The first call only reads the name and throws away the
            // index; the second call fetches the cache and its index for the constructor.
            foreach (var pro in profilesList)
            {
                if (pro is Profiles.ScanProfile s)
                {
                    int _;
                    if (s.GetScanProfileCache(out _).GetSurveyName() == survey.GetName())
                    {
                        spc = s.GetScanProfileCache(out cacheIdx);
                        break;
                    }
                }
            }

            Profiles.ScanProfile node;
            if (spc == null)
            {
                node = new Profiles.ScanProfile();
            }
            else
            {
                node = new Profiles.ScanProfile(spc, cacheIdx);
            }

            GetDataModel().GetViews().AddChild(node, true);

            Select(node);
        }

        /// <summary>
        /// Builds a slice profile from single-line polyline objects. It is added and selected only
        /// when Validate returns true.
        /// </summary>
        public void onNewPointSliceProfile()
        {
            var s = GlobalSingleton.DataModel.GetPolyLineObjects<ENMSelectable>(x => x.isSingleLine == true);
            var node = new PointSlice.SliceProfile(s);

            if (node.Validate() == true)
            {
                GetDataModel().GetViews().AddChild(node, true);
                Select(node);
            }
        }

        /// <summary>
        /// Needs at least two waypoints. The user picks a reference point and a direction point,
        /// which become the ends of a new waypoint profile.
        /// </summary>
        public void onNewWaypointProfile()
        {
            var points = GetDataModel().getSelectables<E3DLink>();
            if (points.Count < 2)
            {
                string s = "";
                if (points.Count == 0) s = "No waypoints in project.";
                if (points.Count == 1) s = "Only 1 waypoint in project.";
                EMessageBox.ShowError(s + " Need at least two waypoints in project to create a profile.", "New Waypoint Profile");
                return;
            }

            // give the user the option to select start and end point

            var wl = new List<string>(points.Count);
            // wl is filled in the same order as points, so the indices chosen in the form can be
            // used directly on points.
            foreach (var p in points)
                wl.Add(p.GetLabel());

            var par = new WPSettings();
            par.waypoints = wl;
            // Defaults to the first waypoint as reference and the second as direction. These are
            // valid because at least two exist.
            par.i0 = 0;
            par.i1 = 1;

            var fr = new AutoForm(par, "New waypoint profile");
            if (fr.ShowDialog(GlobalSingleton.MF) == false)
                return;

            // Guards against indices outside points before indexing into it, for example -1 when
            // nothing is chosen.
            if (par.i0 < 0 || par.i0 >= points.Count)
            {
                EMessageBox.ShowError("No reference point", "Waypoint Profile");
                return;
            }
            if (par.i1 < 0 || par.i1 >= points.Count)
            {
                EMessageBox.ShowError("No direction point", "Waypoint Profile");
                return;
            }

            addWaypointProfile(points[par.i0], points[par.i1], par.name);

        }

        /// <summary>
        /// When no name is given, builds one from both labels, for example "WP1 =&gt; WP2". The
        /// profile's reference and direction targets are set to a and b before it is added to the
        /// views.
        /// </summary>
        public void addWaypointProfile(E3DLink a, E3DLink b, string name=null)
        {
            if (name == null)
                name = a.GetLabel() + " => " + b.GetLabel();

            a.GetPositionEND_cm();
            b.GetPositionEND_cm();

            WaypointProfile po = new WaypointProfile();

            po.EModel.Name = name;
            po.reference.Target = a;
            po.direction.Target = b;

            addProfile(po);
        }

        public void addProfile( EProfile p )
        {
            GetViews().AddChild( p, true );
        }

        public void onDongleDesigner()
        {
            var win = new NaviModel.WPF.DongleDesigner();
            win.Show();
        }

        /// <summary>
        /// Opens the same designer window as onDongleDesigner, but with the given file passed to
        /// its constructor.
        /// </summary>
        public void onMasterCsv(string file)
        {
            var win = new NaviModel.WPF.DongleDesigner(file);
            win.Show();
        }

        /// <summary>
        /// Loads products from CSV into the shared designer model before the window opens.
        /// </summary>
        private void onWorkspaceDesigner()
        {
            WorkspaceEditorModel wsd = WorkspaceEditorModel.GetWorkspaceDesigner();
            wsd.LoadProductsFromCSV();

            System.Windows.Window window = new NaviModel.WorkspaceEditor.WorkspaceEditor(wsd);
            // A WPF window shown modelessly from a Windows Forms host needs this call to receive
            // keyboard input correctly.
            ElementHost.EnableModelessKeyboardInterop(window);
            window.Show();
        }

        private void onWorkspaceEditor()
        {
            // Uses the editor model, which loads workspaces from program data rather than products
            // from CSV.
            WorkspaceEditorModel wed = WorkspaceEditorModel.GetWorkspaceEditor();
            wed.LoadWorkspacesFromProgramData();
            System.Windows.Window window = new NaviModel.WorkspaceEditor.WorkspaceEditor(wed);
            ElementHost.EnableModelessKeyboardInterop(window);
            window.Show();
        }

        /// <summary>
        /// Creates and names a new map view and adds it to the views. When a project exists, its
        /// revision number is updated recursively and saved; without a project, the method returns
        /// after adding the view.
        /// </summary>
        public void onNewMapView()
        {
            var mapView = CreateAndNotify<NM3DViewNode>();
            mapView.EModel.Name = getMapViewName();
            mapView.onNewMapView();
            GetDataModel()?.GetViews()?.AddChild(mapView, true);
            var project = GlobalSingleton.DataModel?.getChild<EProject>();
            if (project == null) return;
            project.UpdateRevisionNumberRecursivelyAndSave();
        }

        /// <summary>
        /// Picks the first unused name among "Map View", "Map View 1" ... "Map View 9". For
        /// example, with "Map View" and "Map View 1" taken, it returns "Map View 2". When all ten
        /// are taken it returns "Map View" even though that name is in use, and when the views
        /// cannot be listed it returns an empty string.
        /// </summary>
        private string getMapViewName()
        {
            var allViewNames = GetViews()?.getSelectables<ENMSelectable>()?.Select(x => x.GetLabel())?.ToList();
            if (allViewNames == null) return "";
            for (int i = 0; i < 10; i++)
            {
                var indexString = i == 0 ? "" : " " + i.ToString();
                var candidate = "Map View" + indexString;
                if (!allViewNames.Contains(candidate))
                {
                    return candidate;
                }
            }
            return "Map View";
        }

        /// <summary>
        /// Adds an XmasCloud object as a child of the data model and refreshes so it appears.
        /// </summary>
        private void onTestAddXmaxCloud()
        {
            var x = new XmasCloud();
            this.AddChild(x);

            this.Refresh();
        }

        #endregion
        
        /// <summary>
        /// Opens the folder returned by ECrashLog.GetLogDir.
        /// </summary>
        public void onOpenDiagnosticsFolder()
        {
            EUtil.OpenFolder(ECrashLog.GetLogDir());
        }
    }
}
