/*
 * Runs cross-profile analyses over a set of survey profiles and turns the rows they produce into a
 * digitized pipe line, a scan pipe, seabed or trench marker lines, and per-profile statistics.
 * AnalyzeProfiles fills CalculationResult with one row per profile through
 * CrossBeamAnalysis.AddCrossBeam, in the mode chosen in CalculationSetup. For the seabed and
 * trench modes it also builds four marker lines. PresentResults then sorts the rows by KP and
 * places markers, or for pipe mode scores each find, opens a list form and starts a background
 * task that keeps a named pipe line in step with the rows the user checks. onTick, called through
 * the timer registration made in the constructor, copies the form's selection into a field that
 * this task reads. An OK close turns accepted and rejected rows into statistics and a pipe object;
 * any other close removes the temporary line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using System.Globalization;
using NaviModel.ProjectTree;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;

namespace NaviModel.CrossProfileAnalyzers
{
    using BasicStructure = Alvetro.Common.BasicStructure;
    using Utils = Alvetro.Common.Utils;
    using ESerializer = Alvetro.Common.ESerializer.ESerializer;

    /// <summary>
    /// Implements ProfileAnalyzer for the analysis framework and DataModel.TimerTarget so that
    /// onTick is polled. The instance fields carry the setup, the rows of the last run and the
    /// marker lines between AnalyzeProfiles, PresentResults and PlacePipeMarkers, and each new run
    /// overwrites them.
    /// </summary>
    public class CrossBeamHandler : ProfileAnalyzer, DataModel.TimerTarget
    {
        /// <summary>
        /// These four marker lines are built at the end of the Seabed and Trench modes of
        /// AnalyzeProfiles and added to the project tree by PlacePipeMarkers. They stay null until
        /// one of those modes has run.
        /// </summary>
        public EDigitizedLine PipeRightSidePoints;
        public EDigitizedLine PipeLeftSidePoints;

        public EDigitizedLine SeabedRightSideMarker;
        public EDigitizedLine SeabedLeftSideMarker;
        public EDigitizedLine TempFullPipeResult;

        public EVector3D ProfileCenterPoint = new EVector3D();

        public EBoundingBox boundingBox = new EBoundingBox();

        List<BasicStructure.DatabaseRecord> data = new List<BasicStructure.DatabaseRecord>();

        /// <summary>
        /// Passed by ref into CircleFitDialog in AnalyzerSettings, so the dialog can change or
        /// replace this object. The mode switches in AnalyzeProfiles, PresentResults and
        /// AnalyzerDescription all read CalculationType from it.
        /// </summary>
        public CrossBeamCalculationSetup CalculationSetup = new CrossBeamCalculationSetup();

        /// <summary>
        /// Holds the rows of the most recent AnalyzeProfiles run. PresentResults sorts it by KP in
        /// place and, in Pipe mode, drops rows without a top point. GetStatisticSummary and
        /// PlacePipeMarkers read it afterwards.
        /// </summary>
        public CrossBeamAnalysis CalculationResult = new CrossBeamAnalysis();

        public List<List<List<EVector3D>>> CrossBeamDataStructure = new List<List<List<EVector3D>>>();
        public bool dialogActive = true;

        /// <summary>
        /// Settings dialog created by AnalyzerSettings. SettingsDialogClosed reads its saved
        /// opacity and kills it, so the two calls must come in that order.
        /// </summary>
        private CircleFitDialog CircleFitD;
        /// <summary>
        /// Indices of checked rows in the results form. onTick refreshes it from the form while the
        /// form is initialized, and after an OK close the polling task overwrites it with the
        /// form's final selection.
        /// </summary>
        private List<int> SelectedFitsToUse = new List<int>();

        /// <summary>
        /// Selection that the polling task in PresentResults reads to rebuild the named pipe line.
        /// onTick assigns it when dirtyc reports a change in the selected count.
        /// </summary>
        List<int> m_SelectedIndeces = new List<int>();
        /// <summary>
        /// Results form of the latest PresentResults call, kept so that onTick can poll its
        /// selection. It is null until PresentResults has opened a form in Pipe or Polynomial mode.
        /// </summary>
        AnalyzerListSelectForm lswForClass;
        /// <summary>
        /// Fed with the selected-row count on each onTick call to decide when m_SelectedIndeces is
        /// reassigned.
        /// </summary>
        Utils.DirtyCheck dirtyc = new Utils.DirtyCheck();
        /// <summary>
        /// Set just before the polling task starts. onTick waits until 250 ms past it before
        /// checking all rows in the form.
        /// </summary>
        private DateTime StartTime;

        /// <summary>
        /// Profile set of the last AnalyzeProfiles call, reused by PresentResults when it builds
        /// the scan pipe, so AnalyzeProfiles must run first.
        /// </summary>
        private ProfileSet _profileset;
        /// <summary>
        /// Cleared before each results form is created and set by onTick once it has called
        /// selectAllCheckBoxes, so that call happens once per form.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Registers with the data model's timer targets so that onTick is called repeatedly. This
        /// registration is what links the results form's selection to the polling task.
        /// </summary>
        public CrossBeamHandler() => GlobalSingleton.DataModel.addTimerTarget(this);

        public void initSetup()
        {
        }

        public override string AnalyzerName()
        {
            return "Crossbeam Analysis ";
        }
        /// <summary>
        /// The text depends on the current CalculationType. Only Polynomial and Pipe have
        /// descriptions; every other mode gets the fallback sentence.
        /// </summary>
        public override string AnalyzerDescription()
        {
            switch (this.CalculationSetup.CalculationType)
            {
                case CrossBeamCalculationSetup.CrossBeamModes.Polynomial:
                    return "Fit a n'th degree polynomial to the data points. From the polynomial maksimum, minimum and inclination points can be extracted.";
                case CrossBeamCalculationSetup.CrossBeamModes.Pipe:
                    return "Extract the points beloning to the pipe and fit a circle. The points on either side of the pipe is fitted to a polynomial where maksimum, minimum and inclination points can be extracted.";
                default:
                    return "Could not find information about the method.";
            }
        }
        /// <summary>
        /// Builds the settings dialog for the given profile subset and current profile and keeps it
        /// in CircleFitD for SettingsDialogClosed. The setup is passed by ref, so edits made in the
        /// dialog land in CalculationSetup.
        /// </summary>
        public override Host AnalyzerSettings(Func<System.Collections.Generic.IEnumerable<Profile>> profileSubset, EProfile profile)
        {
            CircleFitD = new CircleFitDialog(profileSubset, ref CalculationSetup, profile);

            return CircleFitD;
        }
        /// <summary>
        /// Restores the survey's opacity to the value the dialog saved as _origOpacity and then
        /// kills the dialog. It relies on AnalyzerSettings having set CircleFitD.
        /// </summary>
        public override void SettingsDialogClosed()
        {
            GlobalSingleton.DataModel.getSelectable<DBSurvey>().m_dOpacity = CircleFitD._origOpacity;
            CircleFitD.Kill();
        }

        /// <summary>
        /// Maps NaN to 0.0 and returns any other value unchanged, infinities included. The grid
        /// cells and running sums in PresentResults therefore get a number even when a fit gave
        /// NaN.
        /// </summary>
        private double CheckForNaN(double value)
        {
            if (!double.IsNaN(value))
            {
                return value;
            }

            return 0.0;
        }

        /// <summary>
        /// Shows the results of the last AnalyzeProfiles run. It sorts the rows by KP and draws
        /// seabed or trench markers in those modes. In Pipe or Polynomial mode it builds a scored
        /// table, a temporary digitized pipe line and a scan pipe, opens the list form and starts a
        /// background task. That task keeps the line in step with the checked rows until the form
        /// closes, then commits or discards the result. The method returns as soon as the task is
        /// started.
        /// </summary>
        public override void PresentResults()
        {
            // Empty results stop here only for Pipe, Seabed and Trench. These checks also
            // guarantee that PlacePipeMarkers gets a non-empty collection to read its first and
            // last KP from.
            if ((CalculationResult.CrossBeamDataCollection.Count == 0 &&
                CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Pipe) ||
                (CalculationResult.CrossBeamDataCollection.Count == 0 &&
                CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Seabed) ||
                (CalculationResult.CrossBeamDataCollection.Count == 0 &&
                 CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Trench))
            {
                EMessageBox.ShowWarning("No valid pipe result. Please check the calculation setup.", "Invalid result");
                return;
            }

            // Replaces the collection with a KP-sorted copy. Every later index k (scores,
            // distances, the form's rows and the selection) refers to this order. Example: rows at
            // KP 3.2, 1.0 and 2.5 become 1.0, 2.5, 3.2.
            var OrderedResult = CalculationResult.CrossBeamDataCollection.OrderBy(x => x.KP).ToList();
            CalculationResult.CrossBeamDataCollection = OrderedResult;

            // Only Seabed and Trench do work here. Pipe and FindSeabedMarkers do nothing, and
            // other modes match no case.
            switch (CalculationSetup.CalculationType)
            {
                case CrossBeamCalculationSetup.CrossBeamModes.Seabed:
                    {
                        PlacePipeMarkers(CalculationSetup.CalculationType);
                        break;
                    }

                case CrossBeamCalculationSetup.CrossBeamModes.Trench:
                    {
                        PlacePipeMarkers(CalculationSetup.CalculationType);
                        break;
                    }

                case CrossBeamCalculationSetup.CrossBeamModes.Pipe:
                    {
                        break;
                    }

                case CrossBeamCalculationSetup.CrossBeamModes.FindSeabedMarkers:
                    {
                        break;
                    }
            }

            // The table, line and form are built only for Pipe and Polynomial. The column list and
            // fit positions are filled in both modes, but the per-row cells only in Pipe mode.
            if (CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Pipe || CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Polynomial)
            {
                List<string> columns = new List<string>();
                // The nine Pipe columns are listed in the order in which each rowData is filled
                // below. The first header is changed to Number if KP values are replaced by row
                // numbers.
                if (CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Pipe)
                {
                    columns.Add("KP");
                    columns.Add("Status");
                    columns.Add("Pipe confidence");
                    columns.Add("Pipe error");
                    columns.Add("Pipe points (Count)");
                    columns.Add("Pipe points (R-squared)");
                    columns.Add("Distance across");
                    columns.Add("Distance along");
                    columns.Add("Height change");
                }
                if (CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Polynomial)
                {
                    columns.Add("KP");
                    columns.Add("RSquare");
                    columns.Add("AdjRSquare");
                    columns.Add("BIC");
                    columns.Add("AIC");
                }

                //Specific pipe data
                List<double> differenceTopAndSmoothTop = new List<double>();
                List<double> PipeFitScore = new List<double>();
                List<EVector3D> PointsWithLines = new List<EVector3D>();
                List<EVector3D> PointsWithNaN = new List<EVector3D>();
                List<double> DistToLastFind = new List<double>();
                List<double> ChangeInHeight = new List<double>();

                //Dynamic pipe data
                if (CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Pipe)
                {
                    // Remove results with missing top point
                    for (int i = 0; i < CalculationResult.CrossBeamDataCollection.Count; i++)
                    {
                        // Rows without a top point are removed before any index-based list is
                        // built. After each RemoveAt, i steps back so that the element shifted
                        // into slot i is also checked. Example: rows [a, null, null, b] give i=1
                        // removing one null, then i returns to 1 and removes the next, leaving [a,
                        // b].
                        if (CalculationResult.CrossBeamDataCollection[i].TopOfPipePoint == null)
                        {
                            CalculationResult.CrossBeamDataCollection.RemoveAt(i);
                            i--;
                        }
                    }

                    // Despite its name, this holds the largest NumberOfPointsForCircleFit among
                    // the rows. It is the divisor in the point term of the fit score, so the row
                    // with the most points gets the full 25.
                    double Average_NP = 0.0;

                    for (int j = 0; j < CalculationResult.CrossBeamDataCollection.Count; j++)
                    {
                        PointsWithNaN.Add(CalculationResult.CrossBeamDataCollection[j].TopOfPipePoint);
                        if (CalculationResult.CrossBeamDataCollection[j].NumberOfPointsForCircleFit > Average_NP)
                        {
                            Average_NP = CalculationResult.CrossBeamDataCollection[j].NumberOfPointsForCircleFit;
                        }
                    }

                    List<EVector3D> smoothTop = Geometry.Smooth(PointsWithNaN, 7, 5);
                    for (int i = 0; i < CalculationResult.CrossBeamDataCollection.Count; i++)
                    {
                        PointsWithLines.Add(CalculationResult.CrossBeamDataCollection[i].TopOfPipePoint);
                    }

                    List<EVector3D> TotalPipeIndicationList = new List<EVector3D>();

                    // The top points are smoothed into a reference line (Geometry.Smooth with 7
                    // and 100), copied into new vectors and used as a curved axis. Distances
                    // across and height changes are measured against this axis.
                    smoothTop = Geometry.Smooth(PointsWithLines, 7, 100);
                    for (int c = 0; c < smoothTop.Count; c++)
                    {
                        TotalPipeIndicationList.Add(new EVector3D(smoothTop[c].x, smoothTop[c].y, smoothTop[c].z));
                    }
                    CurvedAxis axis = new CurvedAxis(TotalPipeIndicationList);
                    List<EVector3D> alomgPoints = new List<EVector3D>();

                    for (int a = 0; a < CalculationResult.CrossBeamDataCollection.Count; a++)
                    {
                        // For each find, res.alongPoint is the nearest point on the smoothed axis.
                        var res = axis.findNearestAlong(CalculationResult.CrossBeamDataCollection[a].TopOfPipePoint, false);
                        EVector3D alomgPoint = res.alongPoint;

                        alomgPoints.Add(alomgPoint);

                        // Distance along is the full 3D distance from the previous find's top
                        // point, and the first row gets 0. Height change is the axis point's z
                        // minus the find's z, so a find lying below the smoothed line gives a
                        // positive value.
                        if (a > 0)
                        {
                            DistToLastFind.Add((CalculationResult.CrossBeamDataCollection[a].TopOfPipePoint -
                                                CalculationResult.CrossBeamDataCollection[a - 1].TopOfPipePoint).len());
                            ChangeInHeight.Add(alomgPoint.z - CalculationResult.CrossBeamDataCollection[a].TopOfPipePoint.z);
                        }
                        else
                        {
                            DistToLastFind.Add(0.0);
                            ChangeInHeight.Add(alomgPoint.z - CalculationResult.CrossBeamDataCollection[a].TopOfPipePoint.z);
                        }

                        // Distance across uses only the horizontal separation (lenXY) between the
                        // find and its axis point.
                        differenceTopAndSmoothTop.Add((res.alongPoint - CalculationResult.CrossBeamDataCollection[a].TopOfPipePoint).lenXY());

                        // The score is at most 100: 60/(1+Rsq), plus 25 times the point count over
                        // the largest count, plus 15 times a bell term B that peaks at 1 when
                        // circlePointFirstDegreeRSqr is 0.6. Example: Rsq 0, r² 0.6 and the top
                        // count give 60+25+15 = 100. Rsq 50, r² 0.8 (B = exp(-0.2) ≈ 0.819) and 20
                        // of 40 points give 1.18+12.5+12.28 ≈ 25.96.
                        double TmpRetVal = ((double)(CalculationResult.CrossBeamDataCollection[a].circlePointFirstDegreeRSqr * 10) - 6.0);
                        double B = Math.Exp(-(TmpRetVal * TmpRetVal) / 20.0);
                        double pipeFitScore = (60.0 / (1 + CalculationResult.CrossBeamDataCollection[a].Rsq) +
                                                                                          25.0 * CalculationResult.CrossBeamDataCollection[a].NumberOfPointsForCircleFit / Average_NP +
                                                                                          15.0 * B);
                        PipeFitScore.Add(pipeFitScore);
                    }
                }

                // Removing rows without a top point can empty a Pipe result, and Polynomial was
                // not checked earlier. Both stop here before the averages below divide by the
                // count.
                if (CalculationResult.CrossBeamDataCollection.Count == 0)
                {
                    EMessageBox.ShowWarning("No valid pipe result. Please check the calculation setup.", "Invalid result");
                    return;
                }

                List<List<string>> data = new List<List<string>>();
                List<Color> colors = new List<Color>();

                List<EVector3D> fitPositions = new List<EVector3D>();
                // Eight numeric series for the form, indexed 0 to 7: KP or row number, score,
                // error, point count, r² in percent, distance across, distance along and height
                // change.
                List<List<Double>> FitData = new List<List<double>>(8);
                for (int i = 0; i < 8; i++)
                {
                    FitData.Add(new List<Double>());
                }

                double PipeFitScoreSum = 0;
                double PipeError = 0;
                double PipePoints = 0;
                double PipeRsquared = 0;

                double dist_across = 0;
                double dist_along = 0;
                double height_change = 0;
                // Row numbers used in place of KP start at 1 and count only the rows whose KP is
                // replaced.
                int lineNr = 1;

                for (int i = 0; i < CalculationResult.CrossBeamDataCollection.Count; i++)
                {
                    List<string> rowData = new List<string>();

                    fitPositions.Add(CalculationResult.CrossBeamDataCollection[i].TopOfPipePoint);
                    if (CalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Pipe)
                    {
                        double KPMarker = CheckForNaN(CalculationResult.CrossBeamDataCollection[i].KP);
                        // A KP of 1e300 or more is shown as a running row number with one decimal,
                        // and the first header becomes Number. Otherwise KP is shown with five
                        // decimals. A NaN KP becomes 0 first, so it is shown as 0.00000.
                        if (KPMarker >= 1e300)
                        {
                            KPMarker = lineNr;
                            lineNr++;
                            rowData.Add(KPMarker.ToString("F1", CultureInfo.InvariantCulture));
                            FitData[0].Add(KPMarker);
                            columns[0] = "Number";
                        }
                        else
                        {
                            rowData.Add(KPMarker.ToString("F5", CultureInfo.InvariantCulture));
                            FitData[0].Add(KPMarker);
                        }

                        // get pipe confidence (score)
                        rowData.Add("ACCEPTED");
                        // The status cell is ACCEPTED for every row at this stage. PipeFitScore is
                        // indexed by i, which lines up because both lists were built from the same
                        // filtered, sorted collection.
                        double score = CheckForNaN(PipeFitScore[i]);

                        WriteDataValueForDataGrid(rowData, score, "F2");
                        PipeFitScoreSum += score;
                        FitData[1].Add(score);

                        // Rsq scaled by 0.01 is reported as the pipe error.
                        // WriteDataValueForDataGrid may write NA in the cell instead, but the
                        // numeric series and the sum still receive the value.
                        double error = CheckForNaN(CalculationResult.CrossBeamDataCollection[i].Rsq) * 0.01;

                        WriteDataValueForDataGrid(rowData, error, "F3");

                        FitData[2].Add(error);
                        PipeError += CheckForNaN(error);

                        WriteDataValueForDataGrid(rowData, CalculationResult.CrossBeamDataCollection[i].NumberOfPointsForCircleFit, "F0");
                        FitData[3].Add(CalculationResult.CrossBeamDataCollection[i].NumberOfPointsForCircleFit);
                        PipePoints += CalculationResult.CrossBeamDataCollection[i].NumberOfPointsForCircleFit;

                        // r² is shown as a percentage; for example 0.85 becomes 85.00.
                        double pipeRSqr = CheckForNaN(CalculationResult.CrossBeamDataCollection[i].circlePointFirstDegreeRSqr * 100);
                        WriteDataValueForDataGrid(rowData, pipeRSqr, "F2");
                        FitData[4].Add(pipeRSqr);
                        PipeRsquared += pipeRSqr;

                        // The three distance and height values are scaled by 0.01 for display, so
                        // 250 becomes 2.50. These columns are written directly and never turn into
                        // NA.
                        double acrossDistance = CheckForNaN(differenceTopAndSmoothTop[i] * 0.01);
                        rowData.Add(acrossDistance.ToString("F", CultureInfo.InvariantCulture));
                        FitData[5].Add(acrossDistance);
                        dist_across += acrossDistance;

                        double alongDist = CheckForNaN(DistToLastFind[i] * 0.01);
                        rowData.Add(alongDist.ToString("F", CultureInfo.InvariantCulture));
                        FitData[6].Add(alongDist);
                        dist_along += alongDist;

                        double hChange = CheckForNaN(ChangeInHeight[i] * 0.01);
                        rowData.Add(hChange.ToString("F", CultureInfo.InvariantCulture));
                        FitData[7].Add(hChange);
                        height_change += hChange;

                        colors.Add(System.Drawing.Color.Green);
                    }

                    data.Add(rowData);
                }

                // Nine summary values, each the running sum divided by the row count. Two
                // positions are fixed at 0.0.
                List<double> totalStats = new List<double>();
                totalStats.Add(0.0);
                totalStats.Add(PipeFitScoreSum / CalculationResult.CrossBeamDataCollection.Count);
                totalStats.Add(0.0);
                totalStats.Add(PipePoints / CalculationResult.CrossBeamDataCollection.Count);
                totalStats.Add(PipeError / CalculationResult.CrossBeamDataCollection.Count);
                totalStats.Add(dist_across / CalculationResult.CrossBeamDataCollection.Count);
                totalStats.Add(PipeRsquared / CalculationResult.CrossBeamDataCollection.Count);
                totalStats.Add(dist_along / CalculationResult.CrossBeamDataCollection.Count);
                totalStats.Add(height_change / CalculationResult.CrossBeamDataCollection.Count);


                string Title = "Profile Analyser Pipe QC";

                // Temporary digitized pipe line through every top point, named by
                // getDigitizeLineName. The polling task finds it again by that name, so the name
                // is the only link between them.
                EDigitizedLine pipeP = new EDigitizedLine(EDigitizedLine.Types.Pipe, fitPositions);
                pipeP.EModel.Name = getDigitizeLineName();
                // The line diameter is twice the minimum radius setting, in the same cm unit.
                pipeP.m_diameter = CalculationSetup.minPipeRadius_cm * 2;
                var digimanager = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
                // Added to the tree through MF_Invoke, which runs the call through the main form.
                // All later tree changes from the background task go the same way.
                GlobalSingleton.MF_Invoke(() => digimanager.AddChild(pipeP, true));
                pipeP.SetSelected(true);

                List<EPlane> planesToCompare = new List<EPlane>();

                for (int i = 0; i < CalculationResult.CrossBeamDataCollection.Count; i++)
                {
                    planesToCompare.Add(CalculationResult.CrossBeamDataCollection[i].scanPlane);
                }
                // The scan pipe is built from the KP provider, the profile set of the last
                // analysis and the scan planes of all rows. Settings text is attached only when
                // NewScanProfilePipe reports success, so ScanPipeCreationInfo can stay null; both
                // append methods return on null.
                EPipeLine CreatedPipe = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
                if (CreatedPipe.NewScanProfilePipe(GlobalSingleton.DataModel.GetKpProvider(), _profileset, planesToCompare))
                {
                    CreatedPipe.ScanPipeCreationInfo = new List<string>();
                    appendProfileAnalyserSettings(CreatedPipe.ScanPipeCreationInfo);
                }

                GlobalSingleton.MF_Invoke(() => pipeP.Select(pipeP));
                isInitialized = false;
                // The form gets the scan pipe, positions, series, headers, averages, row strings
                // and colors. isInitialized was cleared just before, so onTick will check all rows
                // once for this form.
                AnalyzerListSelectForm lsw = new AnalyzerListSelectForm(CreatedPipe, fitPositions, FitData, columns, totalStats, data,
                    true, Title, 0, ColumnHeaderAutoResizeStyle.HeaderSize, colors);

                // Form settings persist in AnalyzerStatistics.txt under the temp folder. If the
                // file is missing it is first written from the new form, so the Load that follows
                // always has a file to read and restores the last saved settings. After an OK
                // close the file is written again.
                string analyzerStatisticsCurrentRunDataPath = EUtil.getTempFolder() + "\\AnalyzerStatistics.txt";
                if (!File.Exists(analyzerStatisticsCurrentRunDataPath))
                {
                    var analyzerStatisticsStreamWriter = new ESerializer(analyzerStatisticsCurrentRunDataPath);
                    analyzerStatisticsStreamWriter.Save(lsw, "projectname");
                }
                var analyzerStatisticsStreamReader = new ESerializer(analyzerStatisticsCurrentRunDataPath);
                analyzerStatisticsStreamReader.Load(lsw, "projectname", null);

                // The overlay draws the current-KP and hover-KP cursors on the form's graph.
                lsw.setOverlayPaintMethod(drawPositionCursorsOnGraph);
                lswForClass = lsw;

                bool exitClicked = false;

                bool skipCheck = false;
                bool skipCheck2 = false;

                // Closing the form in any way ends the polling loop. DialogResult then decides
                // between commit and discard.
                lsw.Closed += (sender, args) => { exitClicked = true; };

                // The form docks at the bottom when the main form has a dock panel; otherwise it
                // is shown as a window owned by the main form.
                var dockPanel = GlobalSingleton.MF.DockPanel;
                if (dockPanel != null)
                    lsw.Show(dockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
                else
                    lsw.Show(GlobalSingleton.MF);

                // linecheck watches the selected count and listCheck watches the point count of
                // the named line. Both are fed on every pass of the loop.
                Utils.DirtyCheck linecheck = new Utils.DirtyCheck();
                Utils.DirtyCheck listCheck = new Utils.DirtyCheck();

                StartTime = DateTime.Now;
                // Polling task: every 20 ms it compares the checked rows with the named pipe line
                // in both directions until the form closes, then commits or cleans up. It shares
                // m_SelectedIndeces with onTick, and the two skip flags between its own branches.
                Task.Factory.StartNew(() =>
                {
                    while (!exitClicked)
                    {
                        linecheck.begin();
                        linecheck.add(m_SelectedIndeces.Count);
                        listCheck.begin();

                        EDigitizedLine p = new EDigitizedLine();
                        List<EDigitizedLine> oPointsInList = new List<EDigitizedLine>();
                        // Lines are read through the main form. If no Pipe line has the expected
                        // name, p stays an empty new line.
                        GlobalSingleton.MF_Invoke(() => oPointsInList = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Where(x => x.m_type == EDigitizedLine.Types.Pipe).ToList());

                        for (int i = 0; i < oPointsInList.Count; i++)
                        {
                            if (oPointsInList[i].GetName() == getDigitizeLineName())
                            {
                                listCheck.add(oPointsInList[i].m_vSortedPoints.Count());
                                p = oPointsInList[i];
                            }
                        }

                        // The point count of the named line changed, for example after the line
                        // was edited elsewhere. The KPs of rows whose top point is not on the line
                        // are then reported to the form.
                        if (listCheck.isDirty())
                        {
                            // A change caused by this loop's own rebuild is skipped once, so the
                            // rebuild is not fed back to the form as an edit.
                            if (skipCheck)
                            {
                                skipCheck = false;
                            }
                            else
                            {
                                skipCheck2 = true;
                                List<double> prevAcross = new List<double>();
                                for (int k = 0; k < CalculationResult.CrossBeamDataCollection.Count; k++)
                                {
                                    bool Equal = false;
                                    for (int j = 0; j < p.m_vSortedPoints.Count; j++)
                                    {
                                        // A row counts as on the line when some line point lies
                                        // within 1e-9 of its top point.
                                        if ((CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint - p.m_vSortedPoints[j]).len() < 1E-9)
                                        {
                                            Equal = true;
                                            break;
                                        }
                                    }

                                    if (!Equal)
                                    {
                                        prevAcross.Add(CalculationResult.CrossBeamDataCollection[k].KP);
                                    }

                                }
                                // The KPs of rows missing from the line go to the form as a cell
                                // update.
                                lsw.updateKpValue(prevAcross, cell: true);

                            }
                        }

                        // The selected count changed, so the line is rebuilt from copies of the
                        // checked rows' top points, in collection order.
                        if (linecheck.isDirty())
                        {
                            List<EVector3D> sortedPoints = new List<EVector3D>();
                            for (int k = 0; k < CalculationResult.CrossBeamDataCollection.Count; k++)
                            {
                                if (m_SelectedIndeces.Count > 0 && m_SelectedIndeces.Contains(k))
                                {
                                    EVector3D addedPoints = new EVector3D(CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint.x, CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint.y, CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint.z);
                                    sortedPoints.Add(addedPoints);
                                }
                            }

                            // No rebuild happens when the line already has as many points as there
                            // are checked rows.
                            if (p.m_vSortedPoints.Count == sortedPoints.Count())
                                continue;

                            // With no checked rows, the old line is kept rather than emptied.
                            if (sortedPoints.Count > 0)
                            {
                                List<EDigitizedLine> LinesInList = new List<EDigitizedLine>();
                                GlobalSingleton.MF_Invoke(() => LinesInList = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Where(x => x.m_type == EDigitizedLine.Types.Pipe).ToList());

                                for (int i = 0; i < LinesInList.Count; i++)
                                {
                                    if (LinesInList[i].GetName() == getDigitizeLineName())
                                    {
                                        // Every Pipe line with the shared name is removed before
                                        // the new one is added, so only the rebuilt line carries
                                        // the name afterwards.
                                        GlobalSingleton.MF_Invoke(() => digimanager.RemoveChildNoLog(LinesInList[i], SelroNor.ESelectable.RemoveEvents.Refresh));
                                    }
                                }

                                EDigitizedLine pipeP2 = new EDigitizedLine(EDigitizedLine.Types.Pipe, sortedPoints);
                                pipeP2.EModel.Name = getDigitizeLineName();

                                GlobalSingleton.MF_Invoke(() => digimanager.AddChild(pipeP2, true));
                                // skipCheck2 is set by an earlier list change. A rebuild that
                                // follows such a change does not arm skipCheck. Any other rebuild
                                // arms it, so the point-count change it causes is ignored once.
                                if (!skipCheck2) { skipCheck = true; }
                                skipCheck2 = false;

                                pipeP.m_diameter = CalculationSetup.minPipeRadius_cm * 2;
                            }
                        }

                        Thread.Sleep(20);
                    }

                    // On an OK close, the form's final selection decides which rows are accepted,
                    // statistics are stored, and the scan pipe is aligned and added. Any other
                    // close removes the temporary line.
                    if (lsw.DialogResult == DialogResult.OK)
                    {
                        SelectedFitsToUse = lsw.selectedIndices;

                        List<EVector3D> sortedPoints = new List<EVector3D>();
                        for (int k = 0; k < CalculationResult.CrossBeamDataCollection.Count; k++)
                        {
                            // With no rows checked, every row with a top point goes into
                            // sortedPoints.
                            if (SelectedFitsToUse.Count <= 0 || SelectedFitsToUse.Contains(k))
                            {
                                if (CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint != null)
                                {
                                    sortedPoints.Add(CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint);
                                }
                            }
                        }
                        List<EVector3D> noInterpol = new List<EVector3D>();
                        int posInt = 0;
                        for (int k = 0; k < CalculationResult.CrossBeamDataCollection.Count; k++)
                        {
                            // Rows not in the selection are marked REJECTED. A replacement point
                            // is sought where the ray from the previous accepted point towards the
                            // next one crosses the row's scan plane; posInt indexes that next
                            // accepted point. Example: with accepted tops A, B and C and the
                            // second row rejected, posInt is 1, so the ray from A through B is cut
                            // by that row's plane.
                            if (!(SelectedFitsToUse.Contains(k)) && CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint != null)
                            {
                                AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, "REJECTED", ProfileAnalyzer.StatisticType.Status);

                                EVector3D interpolist = new EVector3D();
                                if (!(SelectedFitsToUse.Contains(k)))
                                {
                                    EPlane p = CalculationResult.CrossBeamDataCollection[k].scanPlane;

                                    if (posInt > 0 && posInt < sortedPoints.Count)
                                    {
                                        EVector3D dir = sortedPoints[posInt] - sortedPoints[posInt - 1];
                                        interpolist = p.rayIntersection(sortedPoints[posInt - 1], dir, true);
                                    }
                                }

                                // When rayIntersection did not run, the vector stays as new
                                // EVector3D(). If its length is below 0.001, the original top is
                                // kept and posInt advances as for an accepted row; otherwise the
                                // crossing point is used and the row is flagged as interpolated.
                                if (interpolist.len() < 0.001)
                                {
                                    noInterpol.Add(CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint);
                                    posInt++;
                                }
                                else
                                {
                                    noInterpol.Add(interpolist);
                                    var interpolatedResult = CalculationResult.CrossBeamDataCollection[k];
                                    interpolatedResult.interpolatedValue = true;
                                }
                            }
                            else
                            {
                                // Accepted rows keep their top point and move posInt on to the
                                // next accepted point.
                                AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, "ACCEPTED", ProfileAnalyzer.StatisticType.Status);
                                noInterpol.Add(CalculationResult.CrossBeamDataCollection[k].TopOfPipePoint);
                                posInt++;
                            }

                            var tmp = CalculationResult.CrossBeamDataCollection[k];
                            tmp.DistanceToSmoothLine = differenceTopAndSmoothTop[k];
                            tmp.DistanceFromLastFind = DistToLastFind[k];
                            tmp.PipeFitScore = PipeFitScore[k];
                        }

                        // Per-row statistics are keyed by the profile centre point, so rows
                        // without one get none.
                        for (int k = 0; k < CalculationResult.CrossBeamDataCollection.Count; k++)
                        {
                            if (CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm != null)
                            {
                                // Confidence, error, point count and r² are stored only when the
                                // pipe is not placed on the top point, matching the NA cells in
                                // the grid.
                                if (!CalculationSetup.placePipeOnTopPoint)
                                {
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, (PipeFitScore[k]).ToString("F2"), ProfileAnalyzer.StatisticType.Confidence);
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, ((double)(CalculationResult.CrossBeamDataCollection[k].Rsq*0.01)).ToString("F3"), ProfileAnalyzer.StatisticType.Error);
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, CalculationResult.CrossBeamDataCollection[k].NumberOfPointsForCircleFit.ToString("F0"), ProfileAnalyzer.StatisticType.Points);
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, ((double)(CalculationResult.CrossBeamDataCollection[k].circlePointFirstDegreeRSqr * 100)).ToString("F2"), ProfileAnalyzer.StatisticType.Points_R_squared);
                                }

                                // Across and height values come from the form when it has any,
                                // read by the same row index k; otherwise they come from the
                                // values computed above. All are scaled by 0.01 and written with
                                // three decimals.
                                if (lsw.acrossValues.Count > 0)
                                {
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, (lsw.acrossValues[k] * 0.01).ToString("F3"), ProfileAnalyzer.StatisticType.Distance_Across);
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, (lsw.heightChangeValues[k] * 0.01).ToString("F3"), ProfileAnalyzer.StatisticType.Height_Change);
                                }
                                else
                                {
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, (differenceTopAndSmoothTop[k] * 0.01).ToString("F3"), ProfileAnalyzer.StatisticType.Distance_Across);
                                    AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, (ChangeInHeight[k] * 0.01).ToString("F3"), ProfileAnalyzer.StatisticType.Height_Change);
                                }

                                AddStatistic(CalculationResult.CrossBeamDataCollection[k].ProfileCenterPointInCm, (DistToLastFind[k] * 0.01).ToString("F3"), ProfileAnalyzer.StatisticType.Distance_Along);
                            }
                        }

                        // The form's filter settings are appended to the scan pipe's creation
                        // text. Nothing is added when NewScanProfilePipe failed and the list is
                        // null.
                        appendPipeCreationInfo(lsw, CreatedPipe.ScanPipeCreationInfo);

                        var analyzerStatisticsStreamWriter2 = new ESerializer(analyzerStatisticsCurrentRunDataPath);
                        analyzerStatisticsStreamWriter2.Save(lsw, "projectname");

                        // Add pipe to project tree if used
                        List<EDigitizedLine> oPointsInList2 = new List<EDigitizedLine>();
                        GlobalSingleton.MF_Invoke(() => oPointsInList2 = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Where(x => x.m_type == EDigitizedLine.Types.Pipe).ToList());

                        // The named line is swapped for a copy extended at both ends, and the scan
                        // pipe is aligned while that copy is in the tree. The copy is then
                        // replaced by a line with the original points and name.
                        for (int i = 0; i < oPointsInList2.Count; i++)
                        {
                            if (oPointsInList2[i].GetName() == getDigitizeLineName())
                            {
                                var linePoints = oPointsInList2[i].m_vPointList_cm;

                                // Copies of the points are taken before the insertions below
                                // change linePoints.
                                List<EVector3D> originalpoints = new List<EVector3D>();

                                for (int j = 0; j < linePoints.Count; j++)
                                {
                                    originalpoints.Add(new EVector3D(linePoints[j]));
                                }

                                // With more than two points, the line is lengthened at the start
                                // along the first segment, reversed, using normalize(1000). The
                                // end check below then sees one extra point.
                                if (linePoints.Count > 2)
                                {
                                    EVector3D dir2 = linePoints[0] - linePoints[1];
                                    dir2.normalize(1000);
                                    linePoints.Insert(0, linePoints[0] + dir2);
                                }
                                // The end is extended only when there are at least two points.
                                if (linePoints.Count >= 2)
                                {
                                    // The end is lengthened the same way along the last segment.
                                    EVector3D dir = linePoints.Last() - linePoints[linePoints.Count - 2];
                                    dir.normalize(1000);
                                    linePoints.Add(linePoints.Last() + dir);
                                }

                                double dia = oPointsInList2[i].m_diameter;
                                string oldName = oPointsInList2[i].EModel.Name;
                                SelroNor.ESelectable oldParent = oPointsInList2[i].m_Parent;
                                GlobalSingleton.MF_Invoke(() => oldParent.RemoveChild(oPointsInList2[i]));

                                var e_line = new EDigitizedLine(linePoints, dia) { m_type = EDigitizedLine.Types.Pipe };
                                GlobalSingleton.MF_Invoke(() => { oldParent.AddChild(e_line); oldParent.Refresh(); });

                                // Alignment runs over the scan pipe's full KP range; the diameter
                                // is then set from the minimum radius setting.
                                CreatedPipe.AlignToObservations(CreatedPipe.minKP, CreatedPipe.maxKP, true);
                                CreatedPipe.applyDiameter(CalculationSetup.minPipeRadius_cm * 2);

                                // Add the pipe to the pipes manager once the command queue is empty
                                Task.Factory.StartNew(() =>
                                {
                                    // A separate task waits until the command queue is empty,
                                    // polling every 100 ms, and then adds the scan pipe to the
                                    // pipes manager through the main form.
                                    while (GlobalSingleton.CmdManager.queueSize() > 0)
                                    {
                                        Thread.Sleep(100);
                                    }
                                    GlobalSingleton.MF_Invoke(() => { addPipeToPipesManager(CreatedPipe); });
                                });
                                // The extended line is taken out again, and a line with the
                                // original points, diameter and name is put back.
                                GlobalSingleton.MF_Invoke(() => oldParent.RemoveChild(e_line));

                                var ResultingLine = new EDigitizedLine(originalpoints, dia) { m_type = EDigitizedLine.Types.Pipe };
                                ResultingLine.EModel.Name = oldName;
                                GlobalSingleton.MF_Invoke(() => { oldParent.AddChild(ResultingLine); oldParent.Refresh(); });
                            }
                        }

                        // Analyzer data is saved after all named lines are handled.
                        GlobalSingleton.DataModel.CrossProfileAnalyzerData.SaveProfileAnalyserFile();
                    }
                    else
                    {
                        // Not OK: a named line is removed only if its point count still equals
                        // that of the first line, pipeP.
                        List<EDigitizedLine> LinesInList = new List<EDigitizedLine>();
                        GlobalSingleton.MF_Invoke(() => LinesInList = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Where(x => x.m_type == EDigitizedLine.Types.Pipe).ToList());

                        for (int i = 0; i < LinesInList.Count; i++)
                        {
                            if (LinesInList[i].GetName() == getDigitizeLineName() && LinesInList[i].m_vSortedPoints.Count == pipeP.m_vSortedPoints.Count)
                            {
                                GlobalSingleton.MF_Invoke(() => digimanager.RemoveChildNoLog(LinesInList[i], SelroNor.ESelectable.RemoveEvents.Refresh));
                            }
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Adds the scan pipe to the pipes manager and does nothing if that exact object is already
        /// one of its children, so repeat calls add it only once.
        /// </summary>
        private void addPipeToPipesManager(EPipeLine p)
        {
            // Skip if the pipe is already in the manager.
            var manager = GlobalSingleton.DataModel.GetPipesManager(true);
            if (haschild(manager, p))
                return;

            manager.AddChild(p, true);
        }
        /// <summary>
        /// Compares by reference over the direct children only, so an equal but distinct object
        /// counts as absent.
        /// </summary>
        private static bool haschild(ENMSelectable parent, ENMSelectable child)
        {
            foreach (var ch in parent.GetChildren<ENMSelectable>())
            {
                if (ch == child) return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a number formatted with the invariant culture, or NA when placePipeOnTopPoint is
        /// set. Example: 73.456 with F2 gives 73.46.
        /// </summary>
        private void WriteDataValueForDataGrid(List<string> temp, double PipeScore, string valueFormat)
        {
            if (CalculationSetup.placePipeOnTopPoint)
            {
                temp.Add("NA");
                return;
            }
            temp.Add(PipeScore.ToString(valueFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes a text block describing the setup into the scan pipe's creation info. The
        /// placement string comes from CircleFitType. Only the section for the current PipeFindType
        /// is written, so any other find type adds just the header line.
        /// </summary>
        private void appendProfileAnalyserSettings(List<string> v)
        {
            if (v == null) return;
            // Get method as string
            string methodStr = "";
            if ((CalculationSetup.CircleFitType == 0))
            {
                methodStr = "LSQ pipe diameter";
            }
            else if ((CalculationSetup.CircleFitType == 1))
            {
                methodStr = "LSQ estimated pipe diameter";
            }
            else
            {
                methodStr = "Highest pipe point";
            }

            v.Add("Profile Analyser");
            if (CalculationSetup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.LowHighLow)
            {
                v.Add(string.Format("Method: {0}", CalculationSetup.PipeFindType));
                // cm values become metres: a 25 cm minimum radius prints as 0.5 m. Numbers here
                // use the current culture, not the invariant one.
                v.Add(string.Format("Pipe diameter: {0}", (((CalculationSetup.minPipeRadius_cm * 2) * 0.01).ToString() + " m")));
                v.Add(string.Format("Number of sections: {0}", 3));
                v.Add(string.Format("Number of data points within a section: {0}", CalculationSetup.numberOfPoints));
                v.Add(string.Format("Pipe point zone width: {0}", ((CalculationSetup.SelectionZone).ToString() + " % of diameter")));
                v.Add(string.Format("Pipe point filter: {0}", (CalculationSetup.useBestEsitmatedCirclePoints)));
                v.Add(string.Format("Threshold: {0}", ((CalculationSetup.Pipepointadjoining * 0.01).ToString() + " m")));
                v.Add(string.Format("Thickness: {0}", ((CalculationSetup.PipeDiameterSelectionZone * 0.01).ToString() + " m")));
                v.Add(string.Format("Pipe placement: {0}", methodStr));
            }
            if (CalculationSetup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.Polynomial)
            {
                v.Add(string.Format("Method: {0}", CalculationSetup.PipeFindType));
                v.Add(string.Format("Pipe diameter: {0}", (((CalculationSetup.minPipeRadius_cm * 2) * 0.01).ToString() + " m")));
                v.Add(string.Format("Polynomial degree: {0}", CalculationSetup.polynomialDegree));
                v.Add(string.Format("Pipe point zone location: {0}", (CalculationSetup.placePipeOnTopPoint ? "Highest point on the polynomial" : "Lowest point on the polynomial")));
                v.Add(string.Format("Pipe point zone width: {0}", ((CalculationSetup.SelectionZone).ToString() + " % of diameter")));
                v.Add(string.Format("Pipe point filter: {0}", (CalculationSetup.useBestEsitmatedCirclePoints)));
                v.Add(string.Format("Threshold: {0}", ((CalculationSetup.Pipepointadjoining * 0.01).ToString() + " m")));
                v.Add(string.Format("Thickness: {0}", ((CalculationSetup.PipeDiameterSelectionZone * 0.01).ToString() + " m")));
                v.Add(string.Format("Pipe placement: {0}", methodStr));
            }
            if (CalculationSetup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.Point)
            {
                v.Add(string.Format("Method: {0}", CalculationSetup.PipeFindType));
                v.Add(string.Format("Pipe diameter: {0}", (((CalculationSetup.minPipeRadius_cm * 2) * 0.01).ToString() + " m")));
                // The zone location reads Highest data point only when usePolynomialExtremum is 0;
                // any other value gives Lowest data point.
                v.Add(string.Format("Pipe point zone location: {0}", (CalculationSetup.usePolynomialExtremum == 0 ? "Highest data point" : "Lowest data point")));
                v.Add(string.Format("Pipe point zone width: {0}", ((CalculationSetup.SelectionZone).ToString() + " % of diameter")));
                v.Add(string.Format("Pipe point filter: {0}", (CalculationSetup.useBestEsitmatedCirclePoints)));
                v.Add(string.Format("Threshold: {0}", ((CalculationSetup.Pipepointadjoining * 0.01).ToString() + " m")));
                v.Add(string.Format("Thickness: {0}", ((CalculationSetup.PipeDiameterSelectionZone * 0.01).ToString() + " m")));
                v.Add(string.Format("Pipe placement: {0}", methodStr));
            }
        }

        /// <summary>
        /// Appends the node counts and the form's filter settings in fixed sections, each with its
        /// on/off flag and thresholds. Nothing is added when the list is null.
        /// </summary>
        private static void appendPipeCreationInfo(AnalyzerListSelectForm lsw, List<string> v)
        {
            if (v == null) return;
            v.Add("Pipe Statistics");
            v.Add("Total: " + lsw.numberOfScans.ToString() + " nodes");
            v.Add("Accepted: " + lsw.numberOfAccpetedScans.ToString() + " nodes");
            v.Add("Rejected: " + lsw.numberOfRejectedScans.ToString() + " nodes");

            // Confidence
            v.Add("Pipe Confidence");
            v.Add("Filter: " + lsw.usePipeFitScore.ToString());
            v.Add("Threshold: " + lsw.minimumPipeFitScore.ToString() + " %");

            // Error
            v.Add("Pipe Error");
            v.Add("Filter: " + lsw.usePipeError.ToString());
            v.Add("Threshold: " + lsw.maximumPipeError.ToString() + " m");

            // Points
            v.Add("Pipe Points (Count)");
            v.Add("Filter: " + lsw.useNumberOfPoints.ToString());
            v.Add("Minimum: " + lsw.minimumNumberOfPoints.ToString() + " points");
            v.Add("Maximum: " + lsw.maximumNumberOfPoints.ToString() + " points");

            // Straightness
            v.Add("Pipe Points (R-squared)");
            v.Add("Filter: " + lsw.useStraightnessOffPoints.ToString());
            v.Add("Minimum: " + lsw.MinimumStraightness.ToString() + " %");
            v.Add("Maximum: " + lsw.MaxStraightness.ToString() + " %");

            // Distance across
            v.Add("Distance Across");
            v.Add("Filter: " + lsw.useDistanceToSmoothLine.ToString());
            v.Add("Threshold: " + lsw.maximumDistanceSMooth.ToString() + " m");

            // Distance along
            v.Add("Distance Along");
            v.Add("Filter: " + lsw.useDistanceToLastMarker.ToString());
            v.Add("Threshold: " + lsw.maximumDistanceToLastmarker.ToString() + " m");

            // Height change
            v.Add("Height Change");
            v.Add("Filter: " + lsw.useMaximumHeightChange.ToString());
            v.Add("Minimum: " + lsw.minimumHeightChange.ToString() + " m");
            v.Add("Maximum: " + lsw.maximumHeightChange.ToString() + " m");
        }

        /// <summary>
        /// Shared name that ties together the temporary line, its rebuilds and the final lookups.
        /// Every line search in PresentResults compares against it.
        /// </summary>
        private string getDigitizeLineName()
        {
            return "Profile Analyser Pipe";
        }
        /// <summary>
        /// Overlay for the results graph. It draws a green vertical line at the current KP when one
        /// is known, and a red one at the mouse-hover KP unless that value equals 1e300. Both lines
        /// run from -10000 to 10000 on the graph's vertical axis.
        /// </summary>
        private void drawPositionCursorsOnGraph(GraphicsWrapper g, Transform tr)
        {
            double kp = 0;
            if (GlobalSingleton.DataModel.getCurrentKP(ref kp, null))
            {
                var currentKPPen = g.CreatePen(Color.Green);
                EVector2D p1 = tr.transform(kp, -10000);
                EVector2D p2 = tr.transform(kp, 10000);
                g.DrawLine(currentKPPen, p1.x, p1.y, p2.x, p2.y);
            }

            double hoverKp = GlobalSingleton.DataModel.m_dMouseMoveKp;
            if (hoverKp != 1e300)
            {
                var mouseMovePen = g.CreatePen(Color.Red);
                EVector2D p12 = tr.transform(hoverKp, -10000);
                EVector2D p22 = tr.transform(hoverKp, 10000);
                g.DrawLine(mouseMovePen, p12.x, p12.y, p22.x, p22.y);
            }
        }

        /// <summary>
        /// Attaches marker flags and creation text to an existing pipe within the results' KP
        /// range, then adds the four marker lines from AnalyzeProfiles to the line manager.
        /// </summary>
        private void PlacePipeMarkers(CrossBeamCalculationSetup.CrossBeamModes mode)
        {
            // Needs a non-empty collection, which holds because PresentResults returns earlier for
            // empty Seabed and Trench results. The swap keeps startKP at or below endKP.
            double startKP = CalculationResult.CrossBeamDataCollection[0].KP;
            double endKP = CalculationResult.CrossBeamDataCollection.Last().KP;

            if (startKP > endKP)
            {
                double tmp = startKP;
                startKP = endKP;
                endKP = tmp;
            }

            // Picks the first pipe whose KP range lies inside the results' range widened by 0.1 at
            // each end. Example: results from 2.0 to 5.0 accept a pipe spanning 1.95 to 5.05 but
            // not one starting at 1.8. With no match, only the marker lines are added.
            EPipeLine closestSection = GlobalSingleton.DataModel.getSelectables<EPipeLine>().FirstOrDefault(x => x.minKP >= startKP - 0.1 && x.maxKP <= endKP + 0.1);

            // Add creation info before drawing
            if (closestSection != null)
            {
                // Seabed mode records the polynomial degree for each side, adds the four seabed
                // flags at the configured distances plus a cover flag at 0, and then refreshes.
                if (mode == CrossBeamCalculationSetup.CrossBeamModes.Seabed)
                {
                    closestSection.CreationInfoLO = new List<string>();
                    closestSection.CreationInfoLI = new List<string>();
                    closestSection.CreationInfoRI = new List<string>();
                    closestSection.CreationInfoRO = new List<string>();
                    closestSection.CreationInfoLO.Add("Polynomial degree: " + this.CalculationSetup.PipeLeftOuterPolynomialDegree.ToString());
                    closestSection.CreationInfoLI.Add("Polynomial degree: " + this.CalculationSetup.PipeLeftInnerPolynomialDegree.ToString());
                    closestSection.CreationInfoRI.Add("Polynomial degree: " + this.CalculationSetup.PipeRightInnerPolynomialDegree.ToString());
                    closestSection.CreationInfoRO.Add("Polynomial degree: " + this.CalculationSetup.PipeRightOuterPolynomialDegree.ToString());
                    closestSection.AddFlag(EDigitizedLine.Types.LeftSeabedOuter, CalculationSetup.PipeLeftOuterMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.LeftSeabedInner, CalculationSetup.PipeLeftInnerMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.RightSeabedInner, CalculationSetup.PipeRightInnerMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.RightSeabedOuter, CalculationSetup.PipeRightOuterMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.Cover, 0);
                    closestSection.Refresh();
                }

                // Trench mode reuses the same four distance settings for the trench flags and
                // writes no creation text.
                if (mode == CrossBeamCalculationSetup.CrossBeamModes.Trench)
                {
                    closestSection.AddFlag(EDigitizedLine.Types.LeftTrenchTop, CalculationSetup.PipeLeftOuterMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.LeftTrenchBottom, CalculationSetup.PipeLeftInnerMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.RightTrenchBottom, CalculationSetup.PipeRightInnerMarkerDistance);
                    closestSection.AddFlag(EDigitizedLine.Types.RightTrenchTop, CalculationSetup.PipeRightOuterMarkerDistance);
                    closestSection.Refresh();
                }
            }

            // Add marker points to project tree
            var ProjectTree = GlobalSingleton.DataModel.getSelectable<LinesManager>();
            // Each marker line passes through AddChild and is then taken straight out of
            // m_Children. All four fields must be set, which the Seabed and Trench analysis does.
            ProjectTree.AddChild(PipeLeftSidePoints);
            ProjectTree.AddChild(PipeRightSidePoints);
            ProjectTree.AddChild(SeabedLeftSideMarker);
            ProjectTree.AddChild(SeabedRightSideMarker);

            // Skip keeping the items in the list to prevent duplicates. Only have one instance of each pipe element.
            ProjectTree.m_Children.Remove(PipeLeftSidePoints);
            ProjectTree.m_Children.Remove(PipeRightSidePoints);
            ProjectTree.m_Children.Remove(SeabedLeftSideMarker);
            ProjectTree.m_Children.Remove(SeabedRightSideMarker);
        }

        /// <summary>
        /// Builds the text summary that follows base.GetStatisticSummary. It gives row counts split
        /// into interpolated and non-interpolated rows, and the mean ± standard deviation of fit
        /// score, circle-fit point count and Rsq, each with one decimal.
        /// </summary>
        public override string GetStatisticSummary()
        {
            string summary = "Pipe statistics \r\n";

            int usedFinds = 0;
            int discarded = 0;

            //Check number of interpolated results
            for (int i = 0; i < CalculationResult.CrossBeamDataCollection.Count; i++)
            {
                // Rows flagged interpolatedValue count as discarded; all others count as used.
                if (CalculationResult.CrossBeamDataCollection[i].interpolatedValue)
                {
                    discarded++;
                }
                else
                {
                    usedFinds++;
                }
            }

            //Nr of finds
            summary += "Number of scans " + CalculationResult.CrossBeamDataCollection.Count + " number of used pipe find results " + usedFinds + " number of discarded finds " + discarded + " \r\n";

            //Pipe fit score
            Alvetro.Common.MGeometry.EStatistics statPipeFit = new Alvetro.Common.MGeometry.EStatistics(false);
            Alvetro.Common.MGeometry.EStatistics statNumPointsForCircleFit = new Alvetro.Common.MGeometry.EStatistics(false);
            Alvetro.Common.MGeometry.EStatistics statCircleFitError = new Alvetro.Common.MGeometry.EStatistics(false);

            List<double> pipeFitScore = new List<double>();
            List<double> numPointsForCircleFit = new List<double>();
            List<double> circleFitError = new List<double>();

            for (int i = 0; i < CalculationResult.CrossBeamDataCollection.Count; i++)
            {
                pipeFitScore.Add(CalculationResult.CrossBeamDataCollection[i].PipeFitScore);
                numPointsForCircleFit.Add(CalculationResult.CrossBeamDataCollection[i].NumberOfPointsForCircleFit);
                circleFitError.Add(CalculationResult.CrossBeamDataCollection[i].Rsq);
            }

            statPipeFit.AddValue(pipeFitScore);
            double statPipeFitMean = statPipeFit.Mean();
            double statPipeFitstdDev = statPipeFit.Stddev();

            summary += "Pipe fit score: " + statPipeFitMean.ToString("F1") + " ± " + statPipeFitstdDev.ToString("F1") + " \r\n";

            statNumPointsForCircleFit.AddValue(numPointsForCircleFit);
            double statNumPointsForCircleFitMean = statNumPointsForCircleFit.Mean();
            double statNumPointsForCircleFitstdDev = statNumPointsForCircleFit.Stddev();

            summary += "Points for circle fit : " + statNumPointsForCircleFitMean.ToString("F1") + " ± " + statNumPointsForCircleFitstdDev.ToString("F1") + " \r\n";

            statCircleFitError.AddValue(circleFitError);
            double statCircleFitErrorMean = statCircleFitError.Mean();
            double statCircleFitErrorstdDev = statCircleFitError.Stddev();

            summary += "Circle fit error : " + statCircleFitErrorMean.ToString("F1") + " ± " + statCircleFitErrorstdDev.ToString("F1") + " \r\n";

            // This class's part is appended after the base summary text.
            return base.GetStatisticSummary() + summary;
        }

        /// <summary>
        /// Runs the chosen mode over the selected profiles, building a fresh CrossBeamAnalysis and
        /// then replacing CalculationResult's collection with its rows. Seabed and Trench also
        /// build the four marker lines. The profile set is kept for PresentResults. Progress is
        /// reported as the fraction of profiles done, counted against the set's Count.
        /// </summary>
        public override void AnalyzeProfiles(ProfileSet profileSet, SelroNor.AutoForm.Host settings, progressCallback progress)
        {
            if(profileSet == null)
            {
                ECrashLog.sLogMessage("Tried to use profileSet while it is null");
            }
            else if(CalculationSetup == null)
            {
                ECrashLog.sLogMessage("Tried to use CalculationSetup while it is null");
            }
            var profiles = profileSet.GetSelectedProfiles();
            int profileCount = profileSet.Count();

            _profileset = profileSet;

            switch (this.CalculationSetup.CalculationType)
            {
                // HighLowFilter skips profiles without a centre point. For the others it stamps
                // the centre point on the row just added by reading it, changing it and writing it
                // back by index.
                case CrossBeamCalculationSetup.CrossBeamModes.HighLowFilter:
                    {
                        CrossBeamAnalysis CrossBeamAnalysis = new CrossBeamAnalysis();
                        int counter = 0;
                        int count = profileSet.Count();
                        foreach (var profile in profiles)
                        {
                            // The centre point is read from the profile and stored on the row
                            // that AddCrossBeam adds.
                            var centerPoint = profile.GetProfileCenterPoint_cm();
                            if (centerPoint != null)
                            {
                                EPlane p = profile.GetProfileCenterPlane_cm();
                                CrossBeamAnalysis.AddCrossBeam(profile.GetSimpleProfilePoints_cm().ToList(), p, CalculationSetup, null, null);
                                var tmp = CrossBeamAnalysis.CrossBeamDataCollection[CrossBeamAnalysis.CrossBeamDataCollection.Count - 1];
                                tmp.ProfileCenterPointInCm = centerPoint;
                                CrossBeamAnalysis.CrossBeamDataCollection[CrossBeamAnalysis.CrossBeamDataCollection.Count - 1] = tmp;
                                AddStatistic(centerPoint, tmp.Rsq, ProfileAnalyzer.StatisticType.RSquare);
                            }
                            // Progress uses the counter before it is incremented, so the first
                            // call reports 0 and the last reports (n-1)/n.
                            double prog = (counter * 1.0) / (count);
                            progress(prog, " Calculating High Low filter (" + counter + "/" + count + ")");
                            counter++;
                        }

                        CalculationResult.CrossBeamDataCollection = CrossBeamAnalysis.CrossBeamDataCollection;
                        break;
                    }
                case CrossBeamCalculationSetup.CrossBeamModes.Polynomial:
                    {

                        CrossBeamAnalysis CrossBeamResults = new CrossBeamAnalysis();
                        int counter = 0;
                        int count = profileCount;
                        // AddCrossBeam, AddStatistic, counter++ and the "last element" read all
                        // run under one lock across threads. The result order is
                        // not the profile order, and PresentResults re-sorts by KP.
                        object resultLock = new object();
                        // Profile points and plane are read outside the lock, so only the adding
                        // and bookkeeping are serialised.
                        Parallel.ForEach(profiles, profile =>
                        {
                            var profilePoints = profile.GetSimpleProfilePoints_cm().ToList();
                            var profilePlane = profile.GetProfileCenterPlane_cm();
                            lock (resultLock)
                            {
                                CrossBeamResults.AddCrossBeam(profilePoints, profilePlane,
                                    CalculationSetup, null, null);
                                AddStatistic(profile.GetProfileCenterPoint_cm(), CrossBeamResults.CrossBeamDataCollection[CrossBeamResults.CrossBeamDataCollection.Count - 1].Rsq, ProfileAnalyzer.StatisticType.RSquare);

                                double prog = (counter * 1.0) / (count);
                                progress(prog, " Calculating Polynomials (" + counter + "/" + count + ")");
                                counter++;
                            }
                        });

                        CalculationResult.CrossBeamDataCollection = CrossBeamResults.CrossBeamDataCollection;
                        break;
                    }
                // Pipe mode skips profiles without a centre point and reports progress 0 for them.
                // Progress is reported through MF_Invoke in this mode.
                case CrossBeamCalculationSetup.CrossBeamModes.Pipe:
                    {
                        int counter = 0;
                        int count = profileCount;
                        CrossBeamAnalysis CrossBeamAnalysis = new CrossBeamAnalysis();

                        foreach (var profile in profiles)
                        {
                            double prog = 0;
                            EPlane vintagePlane = profile.GetProfileCenterPlane_cm();
                            EVector3D smileyPoint = profile.GetProfileCenterPoint_cm();

                            if (smileyPoint != null)
                            {
                                CrossBeamAnalysis.AddCrossBeam(profile.GetSimpleProfilePoints_cm().ToList(), vintagePlane, CalculationSetup, 
                                    null, null);
                                if (CrossBeamAnalysis.CrossBeamDataCollection.Count > 0)
                                {
                                    // The centre point is written back onto the last row only when
                                    // the collection is non-empty.
                                    var tmp = CrossBeamAnalysis.CrossBeamDataCollection[CrossBeamAnalysis.CrossBeamDataCollection.Count - 1];
                                    tmp.ProfileCenterPointInCm = profile.GetProfileCenterPoint_cm();
                                    CrossBeamAnalysis.CrossBeamDataCollection[CrossBeamAnalysis.CrossBeamDataCollection.Count - 1] = tmp;
                                }

                                prog = (counter * 1.0) / (count);
                            }

                            GlobalSingleton.MF_Invoke(() => progress(prog, " Calculating Pipe (" + counter + "/" + count + ")"));

                            counter++;
                        }

                        CalculationResult.CrossBeamDataCollection = CrossBeamAnalysis.CrossBeamDataCollection;
                        break;
                    }
                //Place markers on the seabed
                case CrossBeamCalculationSetup.CrossBeamModes.Seabed:
                    {
                        int counter = 0;
                        int count = profileCount;

                        CrossBeamAnalysis CrossBeamAnalysis = new CrossBeamAnalysis();
                        foreach (var profile in profiles)
                        {
                            double prog = 0;

                            // Seabed mode calls AddCrossBeam for every profile and, when the
                            // collection is non-empty, records RSquare from its last row.
                            CrossBeamAnalysis.AddCrossBeam(profile.GetSimpleProfilePoints_cm().ToList(), profile.GetProfileCenterPlane_cm(), CalculationSetup, null, null);

                            if (CrossBeamAnalysis.CrossBeamDataCollection.Count > 0)
                            {
                                AddStatistic(profile.GetProfileCenterPoint_cm(), CrossBeamAnalysis.CrossBeamDataCollection[CrossBeamAnalysis.CrossBeamDataCollection.Count - 1].Rsq, ProfileAnalyzer.StatisticType.RSquare);
                            }


                            prog = (counter * 1.0) / (count);
                            GlobalSingleton.MF_Invoke(() => progress(prog, "Calculating Seabed Markers (" + counter + "/" + count + ")"));
                            counter++;
                        }

                        CalculationResult.CrossBeamDataCollection = CrossBeamAnalysis.CrossBeamDataCollection;

                        // Add points to digitized lines for later drawing
                        List<EVector3D> pipeLeftSidePoints = new List<EVector3D>();
                        List<EVector3D> seabedLeftSidePoints = new List<EVector3D>();
                        List<EVector3D> pipeRightSidePoints = new List<EVector3D>();
                        List<EVector3D> seabedRightSidePoints = new List<EVector3D>();

                        // Only plot valid results
                        double prevDist = 0;

                        // Only rows whose four seabed markers are all non-null and differ from a
                        // new EVector3D are plotted.
                        for (int i = 0; i < CrossBeamAnalysis.CrossBeamDataCollection.Count; i++)
                        {
                            if ((CrossBeamAnalysis.CrossBeamDataCollection[i].InnerLeftSeabedMarker.DataPosition != new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].OuterLeftSeabedMarker.DataPosition != new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].InnerRightSeabedMarker.DataPosition != new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].OuterRightSeabedMarker.DataPosition != new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].InnerLeftSeabedMarker.DataPosition != null) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].OuterLeftSeabedMarker.DataPosition != null) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].InnerRightSeabedMarker.DataPosition != null) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].OuterRightSeabedMarker.DataPosition != null))
                            {
                                double dist1 = (CrossBeamAnalysis.CrossBeamDataCollection[i].InnerLeftSeabedMarker.DataPosition - CrossBeamAnalysis.CrossBeamDataCollection[i].OuterLeftSeabedMarker.DataPosition).len();
                                double dist2 = (CrossBeamAnalysis.CrossBeamDataCollection[i].InnerRightSeabedMarker.DataPosition - CrossBeamAnalysis.CrossBeamDataCollection[i].OuterRightSeabedMarker.DataPosition).len();

                                // prevDist is taken from the first valid row's left inner-to-outer
                                // distance and is not updated afterwards. Each later row is kept
                                // when both side distances are within 100000 of it, in the cm
                                // units of the profile points.
                                if (prevDist == 0)
                                {
                                    prevDist = dist1;
                                }

                                if ((Math.Abs(dist1 - prevDist) <= 1000*100) && (Math.Abs(dist2 - prevDist) <= 1000 * 100))
                                {
                                    pipeLeftSidePoints.Add(CrossBeamAnalysis.CrossBeamDataCollection[i].InnerLeftSeabedMarker.DataPosition);
                                    seabedLeftSidePoints.Add(CrossBeamAnalysis.CrossBeamDataCollection[i].OuterLeftSeabedMarker.DataPosition);
                                    pipeRightSidePoints.Add(CrossBeamAnalysis.CrossBeamDataCollection[i].InnerRightSeabedMarker.DataPosition);
                                    seabedRightSidePoints.Add(CrossBeamAnalysis.CrossBeamDataCollection[i].OuterRightSeabedMarker.DataPosition);
                                }
                            }
                        }

                        // Each point list becomes a typed line named after its side, with flag
                        // draping off. PlacePipeMarkers adds them to the tree later.
                        PipeLeftSidePoints = new EDigitizedLine(EDigitizedLine.Types.LeftSeabedInner, pipeLeftSidePoints);
                        PipeLeftSidePoints.EModel.Name = "FindSeabed_LeftSeabedInner";
                        PipeLeftSidePoints.EModel.drapeFlags = false;

                        SeabedLeftSideMarker = new EDigitizedLine(EDigitizedLine.Types.LeftSeabedOuter, seabedLeftSidePoints);
                        SeabedLeftSideMarker.EModel.Name = "FindSeabed_LeftSeabedOuter";
                        SeabedLeftSideMarker.EModel.drapeFlags = false;

                        PipeRightSidePoints = new EDigitizedLine(EDigitizedLine.Types.RightSeabedInner, pipeRightSidePoints);
                        PipeRightSidePoints.EModel.Name = "FindSeabed_RightSeabedInner";
                        PipeRightSidePoints.EModel.drapeFlags = false;

                        SeabedRightSideMarker = new EDigitizedLine(EDigitizedLine.Types.RightSeabedOuter, seabedRightSidePoints);
                        SeabedRightSideMarker.EModel.Name = "FindSeabed_RightSeabedOuter";
                        SeabedRightSideMarker.EModel.drapeFlags = false;

                        break;
                    }
                // Calculates trench marker instead of seabed marker
                case CrossBeamCalculationSetup.CrossBeamModes.Trench:
                    {
                        int counter = 0;
                        int count = profileCount;

                        CrossBeamAnalysis CrossBeamAnalysis = new CrossBeamAnalysis();
                        foreach (var profile in profiles)
                        {
                            CrossBeamAnalysis.AddCrossBeam(profile.GetSimpleProfilePoints_cm().ToList(), profile.GetProfileCenterPlane_cm(), CalculationSetup, null, null);
                            if (CrossBeamAnalysis.CrossBeamDataCollection.Count > 0)
                            {
                                AddStatistic(profile.GetProfileCenterPoint_cm(), CrossBeamAnalysis.CrossBeamDataCollection[CrossBeamAnalysis.CrossBeamDataCollection.Count - 1].Rsq, ProfileAnalyzer.StatisticType.RSquare);
                            }

                            double prog = (counter * 1.0) / (count);
                            progress(prog, "Calculating Trench (" + counter + "/" + count + ")");
                            counter++;
                        }

                        CalculationResult.CrossBeamDataCollection = CrossBeamAnalysis.CrossBeamDataCollection;

                        // Add points to digitized lines for later drawing
                        List<EVector3D> pipeLeftSidePoints = new List<EVector3D>();
                        List<EVector3D> seabedLeftSidePoints = new List<EVector3D>();
                        List<EVector3D> pipeRightSidePoints = new List<EVector3D>();
                        List<EVector3D> seabedRightSidePoints = new List<EVector3D>();

                        double prevDist = 0;

                        for (int i = 0; i < CrossBeamAnalysis.CrossBeamDataCollection.Count; i++)
                        {
                            // Only rows whose four trench markers are all non-null and differ from
                            // a new EVector3D are used.
                            if ((CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftBottomMarker.DataPosition != new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightBottomMarker.DataPosition !=
                                 new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftTopMarker.DataPosition !=
                                 new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightTopMarker.DataPosition !=
                                 new EVector3D()) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftBottomMarker.DataPosition !=
                                 null) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightBottomMarker.DataPosition !=
                                 null) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftTopMarker.DataPosition !=
                                 null) &&
                                (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightTopMarker.DataPosition != null)
                            )
                            {
                                //Trench bottom
                                if (i >= 1)
                                {
                                    // len1 and len2 are how far the left and right bottom markers
                                    // moved from the previous row, and len3 is the bottom width. A
                                    // jump over 1000 or a width over 10000 skips the row. The row
                                    // is also skipped when the right bottom position's length
                                    // differs from the last kept value by more than 100000.
                                    var len1 =
                                        (CrossBeamAnalysis.CrossBeamDataCollection[i - 1].TrenchLeftBottomMarker
                                             .DataPosition -
                                         CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftBottomMarker
                                             .DataPosition)
                                        .len();

                                    var len2 =
                                        (CrossBeamAnalysis.CrossBeamDataCollection[i - 1].TrenchRightBottomMarker
                                             .DataPosition -
                                         CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightBottomMarker
                                             .DataPosition)
                                        .len();

                                    var len3 =
                                        (CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightBottomMarker
                                             .DataPosition -
                                         CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftBottomMarker
                                             .DataPosition)
                                        .len();

                                    var pos =
                                        CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightBottomMarker
                                            .DataPosition
                                            .len();

                                    if (Math.Abs(len1) > 1000 || Math.Abs(len2) > 1000 || Math.Abs(len3) > 10000)
                                        continue;

                                    if (prevDist != 0 && Math.Abs(pos - prevDist) > 1000 * 100)
                                        continue;
                                    prevDist = pos;
                                }
                                else
                                {
                                    // Reference length of the right bottom marker's position
                                    // vector, taken from row 0 when row 0 is valid and updated
                                    // by each later kept row.
                                    prevDist = CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightBottomMarker
                                        .DataPosition.len();
                                }


                                {
                                    // The local list names come from the Seabed case. They hold
                                    // the left bottom, right bottom, left top and right top
                                    // markers in that order, and the lines built below assign each
                                    // list to the matching trench type.
                                    pipeLeftSidePoints.Add(
                                        CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftBottomMarker
                                            .DataPosition);
                                    seabedLeftSidePoints.Add(CrossBeamAnalysis.CrossBeamDataCollection[i]
                                        .TrenchRightBottomMarker.DataPosition);
                                    pipeRightSidePoints.Add(
                                        CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchLeftTopMarker
                                            .DataPosition);
                                    seabedRightSidePoints.Add(
                                        CrossBeamAnalysis.CrossBeamDataCollection[i].TrenchRightTopMarker
                                            .DataPosition);
                                }
                            }
                        }

                        PipeLeftSidePoints = new EDigitizedLine(EDigitizedLine.Types.LeftTrenchBottom, pipeLeftSidePoints);
                        PipeLeftSidePoints.EModel.Name = "FindTrench_LeftTrenchBottom";

                        SeabedLeftSideMarker = new EDigitizedLine(EDigitizedLine.Types.LeftTrenchTop, pipeRightSidePoints);
                        SeabedLeftSideMarker.EModel.Name = "FindTrench_LeftTrenchTop";

                        PipeRightSidePoints = new EDigitizedLine(EDigitizedLine.Types.RightTrenchBottom, seabedLeftSidePoints);
                        PipeRightSidePoints.EModel.Name = "FindTrench_RightTrenchBottom";

                        SeabedRightSideMarker = new EDigitizedLine(EDigitizedLine.Types.RightTrenchTop, seabedRightSidePoints);
                        SeabedRightSideMarker.EModel.Name = "FindTrench_RightTrenchTop";

                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Called through the timer registration. While the form is initialized, it copies the
        /// form's selected indices and hands them to the polling task when the count changes. Once
        /// per form, 250 ms after the polling task started, it checks all rows.
        /// </summary>
        public void onTick()
        {

            if (lswForClass != null && lswForClass.isInitialized)
            {
                SelectedFitsToUse = lswForClass.selectedIndices;

                dirtyc.begin();
                dirtyc.add(SelectedFitsToUse.Count);

                if (dirtyc.isDirty())
                {
                    m_SelectedIndeces = SelectedFitsToUse;
                }

                // isInitialized limits this to a single call per form; PresentResults clears it
                // before creating the next form.
                if (((DateTime.Now - StartTime).TotalMilliseconds > 250) && !isInitialized)
                {
                    isInitialized = true;
                    lswForClass.selectAllCheckBoxes();
                }
            }
        }
    }
}
