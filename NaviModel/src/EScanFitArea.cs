/*
 * A selectable project item that holds a polygon area, gathers the survey points inside it, runs a
 * cross-profile analysis over them and draws the results in the 3D view. Creating it with an area
 * and a name shows modal dialogs that pick a mode and its settings, and these write both the
 * object's fields and its CrossBeamCalculationSetup. updateSetup copies the fields into that setup
 * before each run. OnGetPoints reads the records from the DBSurvey, and
 * onTestCrossBeamPolynomialFitting groups them by scan index into profiles and passes each profile
 * to a CrossBeamAnalysis, whose result collection DrawCrossBeamData renders. Serialize stores the
 * fields and the area polygon, so the context menu or the first draw can rebuild the result after
 * a project is loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.Model;
using CaltaTec;
using EModel = Alvetro.Common.Model.Base;
using Alvetro.Utils;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.ProjectTree;



namespace NaviModel
{
    /// <summary>
    /// Two copies of the settings exist: the private fields, which Serialize saves and the property
    /// grid edits, and CalculationSetup, which the analysis reads. updateSetup copies the fields
    /// into the setup, and the dialog callbacks write both, so the two agree once a dialog is
    /// accepted.
    /// </summary>
    class EScanFitArea : ENMSelectable
    {
        /// <summary>
        /// Pipe radius bounds in centimetres. The defaults 10 and 50 equal the ones Serialize loads
        /// for missing keys, and the circle dialog replaces both with its own entries.
        /// </summary>
        int minPipeRadius_cm = 10;
        int maxPipeRadius_cm = 50;
        /// <summary>
        /// Number of points the circle fit uses; the circle dialog also starts at 6.
        /// </summary>
        int numberOfPointsToFitCircle = 6;
        /// <summary>
        /// Degree for the polynomial fit. The polynomial dialog opens with this value, because it
        /// reads it back from CalculationSetup after updateSetup has copied it there.
        /// </summary>
        int polynomialDegree = 10;
        /// <summary>
        /// Support point counts for the high-low and circle fits. The fields default to 15 and 20,
        /// but both dialogs start at 10 each, so accepting either dialog unedited sets both fields
        /// to 10.
        /// </summary>
        int numberOfSideSupportPoints = 15;
        int numberOfCenterPoints = 20;


        public List<EVector3D> pointsInArea_cm = new List<EVector3D>();
        /// <summary>
        /// Corners of the area polygon in centimetres. Only the area-and-name constructor and
        /// Serialize fill this list, and while it is empty DrawCrossBeamData never starts a
        /// recalculation.
        /// </summary>
        List<EVector3D> m_calculationArea_cm = new List<EVector3D>();

        /// <summary>
        /// Draw settings. The Even and Odd colours alternate per valid profile in
        /// DrawCrossBeamData, and the sizes are passed on as point and sphere sizes.
        /// </summary>
        public bool drawdata = true;
        public int datasize = 2;
        public Color DataEven = Color.LightBlue;
        public Color DataOdd = Color.LightGoldenrodYellow;

        public bool drawpoly = true;
        public int polysize = 2;
        public Color PolyEvenColor = Color.Red;
        public Color PolyOddColor = Color.Blue;

        public bool drawMinMax = true;
        public int MinMaxSize = 10;
        public Color MaksimumColor = Color.DarkRed;
        public Color MinimumColor = Color.RoyalBlue;

        public bool drawcircle = true;
        public int circleSize = 2;
        public Color CircleColor = Color.Teal;
        public int circlePointSize = 2;
        public Color CirclePointColor = Color.Yellow;

        /// <summary>
        /// Largest allowed move of the pipe centre from one profile to the next, handed to the
        /// analysis through CalculationSetup. The circle dialog replaces it with its distance
        /// entry, which starts at 35.
        /// </summary>
        double MaksimumPipeCenterDiagonalMovement=20;

        /// <summary>
        /// The area-and-name constructor fills this box from the area's corners; the other
        /// constructors leave it as newly built.
        /// </summary>
        public EBoundingBox boundingBox = new EBoundingBox();
        /// <summary>
        /// Passed to every AddCrossBeam call in a run, so all profiles of one run share the same
        /// settings.
        /// </summary>
        public CrossBeamCalculationSetup CalculationSetup = new CrossBeamCalculationSetup();
        /// <summary>
        /// A run replaces only CrossBeamDataCollection, and DrawCrossBeamData reads it on every
        /// draw.
        /// </summary>
        public CrossBeamAnalysis CalculationResult = new CrossBeamAnalysis();

        public List<List<List<EVector3D>>> CrossBeamDataStructure = new List<List<List<EVector3D>>>();

        /// <summary>
        /// Both are serialized and shown in the grid. updateSetup copies them into
        /// CalculationSetup.CalculationType and PipeFindType, so a change made in the grid applies
        /// at the next recalculation.
        /// </summary>
        CrossBeamCalculationSetup.CrossBeamModes CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Polynomial;
        CrossBeamCalculationSetup.PipeFindMethod _pipeFindMode = CrossBeamCalculationSetup.PipeFindMethod.LeastSquareMinimum;



        /// <summary>
        /// updateSetup mirrors these flags into CalculationSetup, and the dialogs that change them
        /// set the setup at the same time.
        /// </summary>
        bool usePrevious = false;
        bool useFixedPipeRadius = false;
        bool useSecondaryMaxMinCalculation = false;


        /// <summary>
        /// Leaves every field at its default and the area empty, so nothing is calculated or drawn
        /// until an area is loaded, for example through Serialize.
        /// </summary>
        public EScanFitArea()
        {
        }


        /// <summary>
        /// Returns a copy, so a caller changing it cannot change the stored box.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            // A null box gives a null result rather than an empty copy.
            if (boundingBox == null)
                return null;

            EBoundingBox temp = new EBoundingBox(boundingBox);

            // the scan fit areal only has polygon coordinates -> set z-coordinates to zero
            if (temp.IsValidXY && !temp.IsValid) temp.AddZ(0);
            return temp;
        }



        /// <summary>
        /// Copies every setting field into CalculationSetup. It leaves circleFindMode and
        /// CurrentCrossBeamMode untouched. It does not copy circlePointSize or CirclePointColor,
        /// which only DrawCrossBeamData reads. Calling it after a dialog keeps the dialog's values,
        /// because each dialog callback also writes the fields it sets.
        /// </summary>
        void updateSetup()
        {
            CalculationSetup.drawpoly = drawpoly;
            CalculationSetup.drawdata = drawdata;
            CalculationSetup.drawcircle = drawcircle;

            CalculationSetup.polynomialDegree = polynomialDegree;
            CalculationSetup.useSecondaryMaxMinCalculation = useSecondaryMaxMinCalculation;
            CalculationSetup.maxPipeRadius_cm = maxPipeRadius_cm;
            CalculationSetup.minPipeRadius_cm = minPipeRadius_cm;
            CalculationSetup.polysize = polysize;
            CalculationSetup.circleSize = circleSize;
            CalculationSetup.datasize = datasize;
            CalculationSetup.CircleColor = CircleColor;
            CalculationSetup.DataEven = DataEven;
            CalculationSetup.DataOdd = DataOdd;
            CalculationSetup.PolyEvenColor = PolyEvenColor;
            CalculationSetup.PolyOddColor = PolyOddColor;
            CalculationSetup.drawMinMax = drawMinMax;
            CalculationSetup.MinMaxSize = MinMaxSize;
            CalculationSetup.MaksimumColor = MaksimumColor;
            CalculationSetup.MinimumColor = MinimumColor;
            CalculationSetup.CalculationType = CalculationType;
            CalculationSetup.PipeFindType = _pipeFindMode;
            CalculationSetup.usePreviousResult = usePrevious;
            CalculationSetup.MaksimumPipeCenterDiagonalMovement = MaksimumPipeCenterDiagonalMovement;
            CalculationSetup.numberOfPointsToFitCircle = numberOfPointsToFitCircle;
            CalculationSetup.useFixedPipeRadius = useFixedPipeRadius;
            CalculationSetup.sideSupportumberOfPoints = numberOfSideSupportPoints;
            CalculationSetup.centerSupportNumberOfPoints = numberOfCenterPoints;

        }

        /// <summary>
        /// Recalculation runs from the saved area with the current field values, and no dialogs are
        /// shown.
        /// </summary>
        public void RecalculateScanFitArea()
        {
            // Must run before the calculation, because onTestCrossBeamPolynomialFitting reads the
            // mode and parameters from CalculationSetup rather than from the fields.
            updateSetup();
            // The polygon is rebuilt from the stored corners each time, and the points are read
            // from the survey again, so a recalculation sees the survey as it is now.
            EPolygon2D pl = new EPolygon2D(m_calculationArea_cm);
            var poly = OnGetPoints(pl);
            // When the run completes, the previous CrossBeamDataCollection is replaced rather than
            // extended.
            onTestCrossBeamPolynomialFitting(poly);
        }

        /// <summary>
        /// This constructor only collects the points for getDbRawPoints; it keeps no area and runs
        /// no analysis.
        /// </summary>
        public EScanFitArea(List<EVector3D> calculationArea_cm)
        {
            // The area list is used only here. m_calculationArea_cm stays empty, and the name and
            // bounding box keep their defaults.
            EPolygon2D polygon = new EPolygon2D(calculationArea_cm);
            DbRawPointList = OnGetPoints(polygon);
        }

        /// <summary>
        /// Returns null for objects built with any other constructor, because only the list
        /// constructor assigns DbRawPointList.
        /// </summary>
        public List<DatabaseRecord> getDbRawPoints()
        {
            return DbRawPointList;
        }

        private List<DatabaseRecord> DbRawPointList;



        /// <summary>
        /// Counts the recalculations started by DrawCrossBeamData. It is never reset, so an object
        /// starts at most one such recalculation in its lifetime.
        /// </summary>
        private int drawCounter = 0;
        /// <summary>
        /// Shows the mode dialog first and then the mode's own settings dialog; these are modal, so
        /// the calculation below runs only after the user closes them.
        /// </summary>
        public EScanFitArea(List<EVector3D> calculationArea_cm, string Name)
        {
            EModel.Name = Name;
            // Keeps the caller's list object itself, so later changes the caller makes to that
            // list show up in the next recalculation and in what Serialize saves.
            m_calculationArea_cm = calculationArea_cm;

            // Copies the field defaults into the setup before the dialogs run, so values the
            // dialogs leave alone keep those defaults.
            updateSetup();

            // The mode dialog writes CalculationSetup.CurrentCrossBeamMode only through its OK
            // callback, so the switch below reads either the chosen mode or the value the setup
            // already held.
            onCreateGeneratePointsInSurvey();
            // Each case also sets CalculationType, which onTestCrossBeamPolynomialFitting switches
            // on. There is no default case, so a mode not listed here leaves CalculationType as
            // updateSetup copied it from the field, which is Polynomial unless it was changed.
            switch (CalculationSetup.CurrentCrossBeamMode)
            {
                case CrossBeamCalculationSetup.CrossBeamModes.Polynomial:
                    {
                        CalculationSetup.CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Polynomial;
                        onCreateGeneratePolynomialTypeSurvey();
                        break;
                    }
                // The high-low and circle dialogs both set the support point counts, so those two
                // fields can change in either mode.
                case CrossBeamCalculationSetup.CrossBeamModes.HighLowFilter:
                    {
                        CalculationSetup.CalculationType = CrossBeamCalculationSetup.CrossBeamModes.HighLowFilter;
                        onCreateGenerateHighLowCalculationTypeSurvey();
                        break;
                    }
                case CrossBeamCalculationSetup.CrossBeamModes.Pipe:
                    {
                        CalculationSetup.CalculationType = CrossBeamCalculationSetup.CrossBeamModes.Pipe;
                        onCreateGenerateCircelCalculationTypeSurvey();

                        break;
                    }
                case CrossBeamCalculationSetup.CrossBeamModes.FindSeabedMarkers:
                    {
                        CalculationSetup.CalculationType = CrossBeamCalculationSetup.CrossBeamModes.FindSeabedMarkers;
                        // Marker search has no settings dialog; its fixed values are applied in
                        // onTestCrossBeamPolynomialFitting.
                        break;
                    }
            }



            // The area's own corner points, not the survey points, set the bounding box; with an
            // empty area the mins stay at double.MaxValue and the maxes at double.MinValue.
            double xMawsmimum = double.MaxValue;
            double yMawsmimum = double.MaxValue;
            double zMawsmimum = double.MaxValue;
            double xMawsmax = double.MinValue;
            double yMawsmax = double.MinValue;
            double zMawsmax = double.MinValue;
            for (int i = 0; i < calculationArea_cm.Count; i++)
            {
                if (calculationArea_cm[i].x < xMawsmimum)
                    xMawsmimum = calculationArea_cm[i].x;
                if (calculationArea_cm[i].y < yMawsmimum)
                    yMawsmimum = calculationArea_cm[i].y;
                if (calculationArea_cm[i].z < zMawsmimum)
                    zMawsmimum = calculationArea_cm[i].z;


                if (calculationArea_cm[i].x > xMawsmax)
                    xMawsmax = calculationArea_cm[i].x;
                if (calculationArea_cm[i].y > yMawsmax)
                    yMawsmax = calculationArea_cm[i].y;
                if (calculationArea_cm[i].z > zMawsmax)
                    zMawsmax = calculationArea_cm[i].z;
            }

            // For corners (0,0,0), (100,0,0) and (100,50,-5) this sets x from 0 to 100, y from 0
            // to 50 and z from -5 to 0.
            boundingBox.xmin = xMawsmimum;
            boundingBox.ymin = yMawsmimum;
            boundingBox.zmin = zMawsmimum;
            boundingBox.xmax = xMawsmax;
            boundingBox.ymax = yMawsmax;
            boundingBox.zmax = zMawsmax;

            // The analysis runs only after the dialogs have closed and the bounding box is set, so
            // the result uses the settings the user accepted.
            EPolygon2D pl = new EPolygon2D(calculationArea_cm);
            var poly = OnGetPoints(pl);
            onTestCrossBeamPolynomialFitting(poly);
        }


        /// <summary>
        /// Returns the survey points inside the polygon, or an empty list when the polygon is null
        /// or there is no DBSurvey.
        /// </summary>
        public List<DatabaseRecord> OnGetPoints(EPolygon2D poly)
        {
            // Every call returns a new list, so callers may keep or change it.
            List<DatabaseRecord> points = new List<DatabaseRecord>();
            if (poly == null) return points;

            // A survey of any other type gives null here, and the method then returns the empty
            // list.
            DBSurvey db = GetDataModel().GetSurvey() as DBSurvey;
            if (db != null)
            {
                // collect all points from overlapping chunks
                List<Tuple<DatabaseRecord, RawPointEater.fullData>> rawP = new List<Tuple<DatabaseRecord, RawPointEater.fullData>>();
                // for fast access always process whole chunks
                var y = db.tree.db.pointDB.iteratePointsInPolygon(poly, null).Where(xx => xx.Count != 0);
                // A chunk may reach beyond the polygon, so each of its points is tested on its own
                // below.
                foreach (var chunk in y)
                {
                    foreach (var pRec in chunk)
                    {
                        // The test uses E_cm and N_cm only; depth plays no part in the selection.
                        if (!poly.Contains(pRec.E_cm, pRec.N_cm))
                            continue;
                        RawPointEater.fullData fullData;
                        // The full data is built for every point inside the polygon, but only the
                        // database record is returned.
                        rawPointExporter.CreateFullData(pRec, db.tree.db, out fullData);
                        rawP.Add(new Tuple<DatabaseRecord, RawPointEater.fullData>(pRec, fullData));
                    }
                }
                // Copies the records out in the order the chunks and their points were read; with
                // no hits the list stays empty.
                if (rawP.Any())
                {
                    foreach (var p in rawP)
                    {
                        points.Add(p.Item1);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Turns the records into profiles, one per distinct scan index in ascending order, and
        /// runs the mode held in CalculationSetup.CalculationType on them. Each mode builds a new
        /// CrossBeamAnalysis and, unless it returns early, replaces
        /// CalculationResult.CrossBeamDataCollection with that analysis's collection. With no
        /// records the grid is empty and no profile reaches AddCrossBeam.
        /// </summary>
        public void onTestCrossBeamPolynomialFitting(List<DatabaseRecord> points)
        {

            List<double[]> myList = new List<double[]>();

            for (int i = 0; i < points.Count; i++)
            {
                // beamNumber holds the record's scanIndex and index holds its beamIndex; the
                // grouping below works on the scanIndex.
                int beamNumber = points[i].scanIndex;
                int index = points[i].beamIndex;
                // Slot layout is E, N, depth, scan index, filtered flag, deleted flag, beam index,
                // scan index again; the grouping below reads slots 3, 4 and 5 by position, so the
                // order must stay.
                double[] poss = new double[8];
                // Slots 0 to 2 later become the profile point coordinates, in centimetres as read
                // from the record.
                poss[0] = points[i].E_cm;
                poss[1] = points[i].N_cm;
                poss[2] = points[i].depth_cm;
                poss[3] = beamNumber;
                poss[4] = Convert.ToDouble(points[i].ne_filtered, System.Globalization.CultureInfo.InvariantCulture);
                poss[5] = Convert.ToDouble(points[i].deleted, System.Globalization.CultureInfo.InvariantCulture);
                poss[6] = index;
                poss[7] = beamNumber;

                myList.Add(poss);
            }

            // Holds one inner list per distinct scan index, in the same order as beamList.
            List<List<double[]>> crossBeamGrid = new List<List<double[]>>();


            var beamNumList = new List<double>();
            int k = 0;
            // Collects the distinct scan indices in first-seen order; the million cap only bounds
            // the list of distinct values, and the loop ends as soon as every point has been read.
            while (beamNumList.Count < 1000000)
            {
                // Ends the loop once k has passed the last point; with an empty list it ends at
                // once.
                if (myList.Count <= k)
                    break;
                // List.Contains scans the list, so the cost grows with the number of distinct
                // scans. For scan indices 7, 3, 7, 5 in read order, beamNumList becomes 7, 3, 5
                // and the sorted beamList becomes 3, 5, 7.
                if (!beamNumList.Contains(myList[k][3]))
                    beamNumList.Add(myList[k][3]);
                k++;
            }
            // Cross profiles are processed in ascending scan index, so a result's position in
            // CrossBeamDataCollection follows scan order, and the even/odd colouring in
            // DrawCrossBeamData alternates along the survey.
            var beamList = beamNumList.OrderBy(x => x).ToList();


            // Each scan rescans the whole point list, so this grouping costs scans times points;
            // for example 500 scans of 400 points each make 500 × 200000 comparisons.
            for (int i = 0; i < beamList.Count; i++)
            {
                // Built fresh for each scan, so every profile is its own list.
                var crossBeams = new List<double[]>();
                for (int j = 0; j < myList.Count; j++)
                {
                    // Points whose ne_filtered or deleted flag converted to 1 are left out of
                    // every cross profile; a scan whose points are all flagged still adds an empty
                    // profile to the grid.
                    if (myList[j][3] == beamList[i] && myList[j][4] != 1 &&
                        myList[j][5] != 1)
                    {
                        // Each kept point is copied into a new array, so the grid does not share
                        // arrays with myList.
                        double[] xyz = new double[8];
                        xyz[0] = myList[j][0];
                        xyz[1] = myList[j][1];
                        xyz[2] = myList[j][2];
                        xyz[3] = myList[j][3];
                        xyz[4] = myList[j][4];
                        xyz[5] = myList[j][5];
                        xyz[6] = myList[j][6];
                        xyz[7] = myList[j][7];
                        crossBeams.Add(xyz);
                    }
                }
                // Added even when empty, which keeps grid row i matched to beamList[i].
                crossBeamGrid.Add(crossBeams);
            }
            Histogram histogram = new Histogram();
            // Copies the mode back from CalculationSetup so that Serialize and the property grid
            // show the mode this run actually used.
            CalculationType = CalculationSetup.CalculationType;
            _pipeFindMode = CalculationSetup.PipeFindType;
            // The cases cover four modes; a setup mode outside them leaves CalculationResult
            // unchanged.
            switch (CalculationSetup.CalculationType)
            {
                case CrossBeamCalculationSetup.CrossBeamModes.HighLowFilter:
                    {
                        CrossBeamAnalysis analysis = new CrossBeamAnalysis();

                        // Only slots 0 to 2 are used to build the profile points; the flags and
                        // indices stay behind in the grid.
                        for (int i = 0; i < crossBeamGrid.Count; i++)
                        {
                            List<EVector3D> crossBeamVect = new List<EVector3D>();
                            for (int j = 0; j < crossBeamGrid[i].Count; j++)
                            {
                                EVector3D vect = new EVector3D(crossBeamGrid[i][j][0], crossBeamGrid[i][j][1],
                                    crossBeamGrid[i][j][2]);
                                crossBeamVect.Add(vect);
                            }
                            // Every row, empty ones included, goes to AddCrossBeam with a new
                            // default EPlane and the shared setup, so the analysis gets one entry
                            // per scan index.
                            analysis.AddCrossBeam(crossBeamVect, new EPlane(), CalculationSetup);
                        }

                        // The stored result takes the collection of this local analysis; the
                        // analysis object itself is not kept.
                        CalculationResult.CrossBeamDataCollection = analysis.CrossBeamDataCollection;

                        break;
                    }

                case CrossBeamCalculationSetup.CrossBeamModes.Polynomial:
                    {
                        CrossBeamAnalysis analysis = new CrossBeamAnalysis();


                        // Builds the profile points the same way as the high-low case.
                        for (int i = 0; i < crossBeamGrid.Count; i++)
                        {
                            List<EVector3D> crossBeamVect = new List<EVector3D>();
                            for (int j = 0; j < crossBeamGrid[i].Count; j++)
                            {
                                EVector3D vect = new EVector3D(crossBeamGrid[i][j][0], crossBeamGrid[i][j][1],
                                    crossBeamGrid[i][j][2]);
                                crossBeamVect.Add(vect);
                            }

                            //debug section
                            List<EVector3D> vectCrossBeam = Geometry.scale(crossBeamVect, 0.01);
                            string testFileName = "c:" + "\\" + "temp" + "\\" + "testTrenchDataPoints" + ".xyz";
                            EUtil.saveAsXyz(vectCrossBeam, testFileName, 1, 1);
                            //debug

                            analysis.AddCrossBeam(crossBeamVect, new EPlane(), CalculationSetup);
                        }

                        CalculationResult.CrossBeamDataCollection = analysis.CrossBeamDataCollection;

                        break;
                    }
                case CrossBeamCalculationSetup.CrossBeamModes.Pipe:
                    {
                        CrossBeamAnalysis analysis = new CrossBeamAnalysis();
                        // Two pipe methods stop here with a message before any profile is
                        // analysed, so CalculationResult keeps whatever it held from the previous
                        // run.
                        if (CalculationSetup.circleFindMode.Equals(CrossBeamCalculationSetup.PipeFindMethod.ConstantCurvature) ||
                            CalculationSetup.circleFindMode.Equals(CrossBeamCalculationSetup.PipeFindMethod.CircleFromStatistics))
                        {
                            EMessageBox.Show("Under construction", "Error");
                            return;
                        }



                        for (int i = 0; i < crossBeamGrid.Count; i++)
                        {
                            List<EVector3D> crossBeamVect = new List<EVector3D>();
                            for (int j = 0; j < crossBeamGrid[i].Count; j++)
                            {
                                EVector3D vect = new EVector3D(crossBeamGrid[i][j][0], crossBeamGrid[i][j][1],
                                    crossBeamGrid[i][j][2]);
                                crossBeamVect.Add(vect);
                            }
                            analysis.AddCrossBeam(crossBeamVect, new EPlane(), CalculationSetup);
                        }
                        // Stored before the pipe line is built, so drawing shows every analysed
                        // profile even when the line holds fewer points.
                        CalculationResult.CrossBeamDataCollection = analysis.CrossBeamDataCollection;



                        // Only profiles where both side polynomials have data points add a pipe
                        // centre, so the line can have fewer points than there are profiles.
                        List<EVector3D> forPointCreation = new List<EVector3D>();
                        // Runs over the results in ascending scan order, so the line's points keep
                        // that order.
                        for (int i = 0; i < analysis.CrossBeamDataCollection.Count; i++)
                        {
                            if (analysis.CrossBeamDataCollection[i].LeftSidePolynomial.DataPointList != null &&
                                analysis.CrossBeamDataCollection[i].RightSidePolynomial.DataPointList != null)
                            forPointCreation.Add(analysis.CrossBeamDataCollection[i].CenterOfSelectedPipePoints);
                        }

                        // Every pipe run adds a new line to the LinesManager; recalculating does
                        // not replace the earlier line.
                        var digLine = new EDigitizedLine(EDigitizedLine.Types.LeftSeabedInner, forPointCreation);
                        // Lines from repeated runs all carry this same name.
                        digLine.EModel.Name = "PipePoints_CircleFind";
                        var aa = GlobalSingleton.DataModel.getSelectable<LinesManager>();
                        aa.AddChild(digLine);
                        aa.Refresh(aa);

                        break;
                    }
                case CrossBeamCalculationSetup.CrossBeamModes.FindSeabedMarkers:
                    {


                        CrossBeamAnalysis analysis = new CrossBeamAnalysis();
                        // These marker search settings are written into the shared setup on every
                        // run in this mode, overriding whatever the setup held before.
                        CalculationSetup.numberOfPoints = 12;
                        CalculationSetup.pointSeparationToFindDeltaZ = 10;
                        CalculationSetup.offsetRightPipeMarkerPointNumber = 21;



                        for (int i = 0; i < crossBeamGrid.Count; i++)
                        {
                            List<EVector3D> crossBeamVect = new List<EVector3D>();
                            for (int j = 0; j < crossBeamGrid[i].Count; j++)
                            {
                                EVector3D vect = new EVector3D(crossBeamGrid[i][j][0], crossBeamGrid[i][j][1],
                                    crossBeamGrid[i][j][2]);
                                crossBeamVect.Add(vect);
                            }
                            // Marker search needs each profile sorted by northing; the other modes
                            // pass the points in database order.
                            List<EVector3D> bb = crossBeamVect.OrderBy(x => x.y).ToList();
                            // Sorting makes a new list, so the grid row itself keeps database
                            // order.
                            analysis.AddCrossBeam(bb, new EPlane(), CalculationSetup);
                        }
                        CalculationResult.CrossBeamDataCollection = analysis.CrossBeamDataCollection;
                        break;
                    }
            }
        }


        /// <summary>
        /// Runs no fit: it installs a new PointSelectTool as the data model's input listener,
        /// passing the tool for both listener arguments.
        /// </summary>
        public void onTestCrossBeamPolynomialFitting1()
        {
            PointSelectTool pst = new PointSelectTool();
            GlobalSingleton.DataModel.SetInputListener(pst, pst);
        }

        /// <summary>
        /// Settings edited here that updateSetup copies reach the analysis at the next
        /// recalculation. The draw settings take effect at the next draw, because DrawCrossBeamData
        /// reads the fields directly.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Setup For Cross Beam Analysis");
            dgc.addEnum("Calculation Type", "CalculationType", "The calculation type used when analyzing the cross beams.");

            dgc.addCategory("Polynomial fit");
            dgc.addInt("degree of polynomial", "polynomialDegree", "",
                1, "The degree of polynomial used when fitting the polynomial.");
            dgc.addBool("use secondary maksimum calculation", "useSecondaryMaxMinCalculation",
                "After making the polynomial fit preform for each maksimum an individual fitting to find a more precise value."
                );

            dgc.addCategory("High Low fit");
            dgc.addInt("number of side support points", "numberOfSideSupportPoints", "",
                1, "The number of side support point used when calculation high low values.");
            dgc.addInt("number of center support points", "numberOfCenterPoints", "",
                1, "The number of support point used in the center when calculation high low values.");

            dgc.addCategory("Circle fit");
            // Sets _pipeFindMode, which updateSetup copies into PipeFindType. circleFindMode,
            // which the pipe case also reads, is set only by the circle dialog.
            dgc.addEnum("Circle Find Type", "_pipeFindMode", "The method used to find circles in the data cross beams.");
            dgc.addInt("number of points", "numberOfPointsToFitCircle", "", 1, "Number of points used when fitting the circle.");
            dgc.addInt("minimum pipe radius", "minPipeRadius_cm", "cm", 1, "When searching for circles this radius is used as a lower bound.");
            dgc.addInt("maximum pipe radius", "maxPipeRadius_cm", "cm", 1, "When searching for circles this radius is used as a upper bound.");
            dgc.addBool("Use previous result", "usePrevious", 
                "Use the result from the previous crossbeam scan to estimate the next.");
            dgc.addBool("Use fixed pipe radius", "useFixedPipeRadius",
                "Only fit circles with the specified radius to the points.");
            // Edits the same value the circle dialog sets from its distance entry.
            dgc.addDouble("maximum translation of pipe center", "MaksimumPipeCenterDiagonalMovement", "cm", 1,
                "When finding the next pipe placement setup a maksimum translation distance.");

            dgc.addCategory("Point Size and Color");

            dgc.addCategory("Data Points");
            dgc.addBool("draw data", "drawdata",
                "Determines if the data points is drawn.");
            dgc.addInt("data point size", "datasize", "", 1,
                "The size of each data point for drawn in Cross Beam Analysis in NaviModel.");
            dgc.addColor("data color", "DataEven",
                "The color of the data points for every other scan.");
            dgc.addColor("data color", "DataOdd",
                "The color of the data points for every other scan.");


            dgc.addCategory("Polynomial Points");
            dgc.addBool("draw polynomial", "drawpoly",
                "Determines if the fitted polynomial points is drawn.");
            dgc.addInt("polynomial point size", "polysize", "", 1,
                "The size of each polynomial point for drawn in Cross Beam Analysis in NaviModel.");
            // Grid keys name serialized keys, not fields, where the two differ; they must match
            // whatever the grid binds to.
            dgc.addColor("polynomial color", "RightpolyColor", 
                "The color of the polynomial points for every other scan.");
            dgc.addColor("polynomial color", "LeftpolyColor",
                "The color of the polynomial points for every other scan.");

            dgc.addCategory("Minimum and Maximum Points");
            dgc.addBool("draw minimum and maximum", "drawMinMax",
                "Determines if the found minimum and maximum points is drawn.");
            dgc.addInt("extremum point size", "MinMaxSize", "", 1,
                "The size of minimum and maximum points drawn in the Cross Beam Analysis in NaviModel.");
            dgc.addColor("minimum color", "MaksimumColor",
                "The color of the maximum points.");
            dgc.addColor("maximum color", "MinimumColor", 
                "The color of the minimum points.");

            dgc.addCategory("Circle Points");
            dgc.addBool("draw circle points", "drawSelectedcircle",
                "Determines if the found circle points is drawn.");
            dgc.addInt("circle point size", "SelectedcircleSize", "",
                1, "The size of points creating the circle in the Cross Beam Analysis in NaviModel.");
            dgc.addColor("circle color", "SelectedCircleColor",
                "The color of the circle points for every other scan");

            dgc.addInt("points used for circle size", "circlePointSize", "",
                1, "The size of points used to make the calculation of the circle.");
            dgc.addColor("points for circle color", "CirclePointColor",
                "The color of the points used to fit the circle");
        }

        /// <summary>
        /// Some keys differ from the field names, such as RightpolyColor for PolyEvenColor and
        /// drawSelectedcircle for drawcircle; renaming a key loses the value in saved projects.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            // The name is read and written through lambdas, with NO NAME used when the key is
            // missing.
            ser.SerializeString(() => EModel.Name, n => EModel.Name = n, "NAME", "NO NAME");

            // The defaults given here are used for absent keys, and they match the field
            // initialisers except for MaksimumPipeCenterDiagonalMovement.
            ser.SerializeInt(ref minPipeRadius_cm, "minPipeRadius_cm", 10);
            ser.SerializeInt(ref maxPipeRadius_cm, "maxPipeRadius_cm", 50);
            ser.SerializeInt(ref numberOfPointsToFitCircle, "numberOfPointsToFitCircle", 6);
            ser.SerializeInt(ref polynomialDegree, "polynomialDegree", 10);
            ser.SerializeInt(ref numberOfSideSupportPoints, "numberOfSideSupportPoints", 15);
            ser.SerializeInt(ref numberOfCenterPoints, "numberOfCenterPoints", 20);
            // Only the field mode is saved. CalculationSetup.CurrentCrossBeamMode and
            // circleFindMode are not, so after loading the mode comes from this key through
            // updateSetup.
            ser.SerializeEnum(ref CalculationType, "CalculationType", CrossBeamCalculationSetup.CrossBeamModes.Polynomial);
            ser.SerializeBool(ref drawdata, "drawdata", true);
            ser.SerializeInt(ref datasize, "datasize", 2);
            ser.SerializeColor(ref DataEven, "DataEven", Color.LightBlue);
            ser.SerializeColor(ref DataOdd, "DataOdd", Color.LightGoldenrodYellow);
            ser.SerializeBool(ref drawpoly, "drawpoly", true);
            ser.SerializeInt(ref polysize, "polysize", 2);
            ser.SerializeColor(ref PolyEvenColor, "RightpolyColor", Color.Red);
            ser.SerializeColor(ref PolyOddColor, "LeftpolyColor", Color.Blue);
            ser.SerializeBool(ref drawMinMax, "drawMinMax", true);
            ser.SerializeInt(ref MinMaxSize, "MinMaxSize", 10);
            ser.SerializeColor(ref MaksimumColor, "MaksimumColor", Color.DarkRed);
            ser.SerializeColor(ref MinimumColor, "MinimumColor", Color.RoyalBlue);
            ser.SerializeBool(ref drawcircle, "drawSelectedcircle", true);
            ser.SerializeInt(ref circleSize, "SelectedcircleSize", 2);
            ser.SerializeColor(ref CircleColor, "SelectedCircleColor", Color.Teal);

            ser.SerializeInt(ref circlePointSize, "circlePointSize", 2);
            ser.SerializeColor(ref CirclePointColor, "CirclePointColor", Color.Yellow);

            // The default loaded here is 10, while the field starts at 20, so a project without
            // this key gets 10.
            ser.SerializeDouble(ref MaksimumPipeCenterDiagonalMovement, "MaksimumPipeCenterDiagonalMovement", 10);

            // The pipe method is saved as the enum value, not as the circle dialog's combo index.
            ser.SerializeEnum(ref _pipeFindMode, "_pipeFindMode",CrossBeamCalculationSetup.PipeFindMethod.LeastSquareMinimum);
            // The area polygon is saved so that RecalculateScanFitArea can rebuild the points
            // after the project is loaded.
            ser.SerializePoints(ref m_calculationArea_cm, "calculationArea");

        }

        /// <summary>
        /// new hides a static of the same name in the base type, and GetTypeName returns the same
        /// string from instances.
        /// </summary>
        public static new string s_GetTypeName() { return "ScanFitArea"; }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // Added after the base items, so OnContextMenuCommand counts its index from the end of
            // the base list.
            items.Add("Recalculate Fit for Area");
        }
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // Takes the first item after the base class items; the remaining index is returned so
            // later handlers can see it.
            if (nIndex-- == 0)
            {
                // If the base returns 0, the recalculation runs and -1 is returned; if it returns
                // 2, nothing runs here and 1 is returned.
                RecalculateScanFitArea();
            }
            return nIndex;
        }


        public override void DrawGL(GLParameters Glp)
        {
            // DrawCrossBeamData can run a full recalculation inside this draw call the first time
            // it finds no results.
            base.DrawGL(Glp);
            DrawCrossBeamData(Glp);
        }


        public void DrawCrossBeamData(GLParameters glp)
        {

            // n is the number of valid results drawn so far, and it picks the Even or Odd colour.
            int n = 0;
            // An empty result triggers a recalculation from the draw call, at most once per
            // object and only when an area is stored; this avoids retries when an area really
            // yields no results.
            if (CalculationResult.CrossBeamDataCollection.Count == 0 && m_calculationArea_cm.Count > 0)
            {
                if (drawCounter < 1)
                {
                    RecalculateScanFitArea();
                    drawCounter++;
                }
            }
            foreach (var ciftResult in CalculationResult.CrossBeamDataCollection)
            {
                CrossBeamAnalysis.CrossBeamInformation result = ciftResult;
                // n counts only valid results, so invalid profiles do not break the even/odd
                // colour alternation.
                if (result.validResult)
                {
                    if (drawdata)
                    {
                        // For results valid, invalid, valid, the first is drawn with n at 0 in the
                        // Even colour and the third with n at 1 in the Odd colour.
                        if (n % 2 == 0)
                        {
                            glp.DrawPointList(result.dataPoints,null, DataEven, datasize);
                        }
                        else
                        {
                            glp.DrawPointList(result.dataPoints,null, DataOdd, datasize);
                        }
                    }
                    if (drawpoly)
                    {
                        
                        if (n % 2 == 0)
                        {
                            glp.DrawPointList(result.allPolynomialPoints, null, PolyEvenColor, polysize);
                        }
                        else
                        {
                            glp.DrawPointList(result.allPolynomialPoints, null, PolyOddColor, polysize);

                        }
                        

                        // The side polynomial points use fixed colours and size 2 rather than the
                        // settings, and they are drawn only when drawpoly is set.
                        glp.DrawPointList(result.LeftSidePolynomial.DataPointList, null, Color.Chartreuse, 2);
                        glp.DrawPointList(result.RightSidePolynomial.DataPointList, null, Color.OrangeRed, 2);
                        
                        

                    }

                    // Only the maximum list is null-checked; the minimum list is expected to be
                    // set whenever the maximum list is.
                    if (drawMinMax && result.MaximumList.DataPointList!=null)
                    {
                        // One sphere per maximum point, then one per minimum point, all at
                        // MinMaxSize.
                        for (var i = 0; i < result.MaximumList.DataPointList.Count; i++)
                        {
                            glp.DrawSphere(result.MaximumList.DataPointList[i], glp.Camera.TargetENZ_cm, MaksimumColor, MinMaxSize);
                        }

                        for (var i = 0; i < result.MinumimList.DataPointList.Count; i++)
                        {
                            glp.DrawSphere(result.MinumimList.DataPointList[i], glp.Camera.TargetENZ_cm, MinimumColor, MinMaxSize);
                        }

                        if (result.CenterOfSelectedPipePoints != null)
                        {
                            // The pipe centre sphere is drawn only when min/max drawing is on, not
                            // with the circle points.
                            glp.DrawSphere(result.CenterOfSelectedPipePoints, glp.Camera.TargetENZ_cm, Color.Gold, 20);
                        }
                    }
                    if (drawcircle)
                    {
                        // cirkelPoints and PointsToFitCircleFrom are checked for null separately,
                        // so either can be drawn without the other.
                        if (result.cirkelPoints != null)
                        {
                            for (var i = 0; i < result.cirkelPoints.Count; i++)
                            {
                                glp.DrawSphere(result.cirkelPoints[i], glp.Camera.TargetENZ_cm, CircleColor, circleSize);
                            }
                        }
                        if (result.PointsToFitCircleFrom != null)
                        {
                            for (var i = 0; i < result.PointsToFitCircleFrom.Count; i++)
                            {
                                glp.DrawSphere(result.PointsToFitCircleFrom[i], glp.Camera.TargetENZ_cm, CirclePointColor, circlePointSize);
                            }
                        }
                    }
                    n++;
                }
            }
        }


        #region CreateGeneratePointsInSurvey
        /// <summary>
        /// Host for the mode dialog. Its combo lists every CrossBeamModes value in GetValues order
        /// and stores the chosen index in crossBeamMode, which starts at 0, the first listed value.
        /// </summary>
        class CreateGeneratePointsInSurvey : SelroNor.AutoForm.Host
        {

            public int crossBeamMode = 0;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                List<string> list = new List<string>();
                foreach (CrossBeamCalculationSetup.CrossBeamModes enumValue in Enum.GetValues(typeof(CrossBeamCalculationSetup.CrossBeamModes)))
                {
                    list.Add(enumValue.ToString());
                }
                v.Combo("Calculation Mode", ref crossBeamMode, list, true);


            }
        }
        /// <summary>
        /// The combo index is cast straight to CrossBeamModes, so the list order must match the
        /// enum value order.
        /// </summary>
        void CFinishedOK(object args)
        {
            // Called only from the lambda in onCreateGeneratePointsInSurvey with that method's own
            // host, so the cast target matches.
            CreateGeneratePointsInSurvey cgd = args as CreateGeneratePointsInSurvey;
            CalculationSetup.CurrentCrossBeamMode = (CrossBeamCalculationSetup.CrossBeamModes)(cgd.crossBeamMode);
        }
        void onCreateGeneratePointsInSurvey()
        {
            // A new host is made each time, so the combo always opens on the first mode rather
            // than the last choice.
            var cms = new CreateGeneratePointsInSurvey();

            AutoForm fm = new AutoForm(
                cms,
                "Single Cross Beam Analysis",
                300, true, null, null, 600);

            fm.onOkClick = (AutoForm.Host e) => CFinishedOK(cms);

            fm.ShowDialog(GlobalSingleton.MF);

        }
        #endregion


        /// <summary>
        /// Polynomial settings dialog. The degree starts at the setup's value, while the secondary
        /// calculation box always starts unchecked, whatever the field holds.
        /// </summary>
        class CreateGeneratePolynomialsInSurvey : SelroNor.AutoForm.Host
        {
            public int polynomialDegree = 0;
            public bool useSecondaryMaxMinCalculation = false;
            public CreateGeneratePolynomialsInSurvey(CrossBeamCalculationSetup CrossBeamParametersSetup)
            {
                polynomialDegree = CrossBeamParametersSetup.polynomialDegree;
            }

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // The validation message uses the degree as it was when the form was built.
                v.Int("Polynomial degree ", ref polynomialDegree, "",1, polynomialDegree > 0 ? null : "Value must be > 0");
                v.Check("Recalculate each maximum ", ref useSecondaryMaxMinCalculation, false,true,true);
            }
        }

        /// <summary>
        /// Writes the setup and the fields together, so the updateSetup call in a later
        /// recalculation keeps the accepted values.
        /// </summary>
        void CPolFinishedOK(object args)
        {
            CreateGeneratePolynomialsInSurvey cgd = args as CreateGeneratePolynomialsInSurvey;
            CalculationSetup.polynomialDegree = cgd.polynomialDegree;
            CalculationSetup.useSecondaryMaxMinCalculation = cgd.useSecondaryMaxMinCalculation;
            useSecondaryMaxMinCalculation = cgd.useSecondaryMaxMinCalculation;
            polynomialDegree = cgd.polynomialDegree;
        }

        void onCreateGeneratePolynomialTypeSurvey()
        {
            // Passing CalculationSetup lets the dialog show the degree that updateSetup just
            // copied from the field.
            var cms = new CreateGeneratePolynomialsInSurvey(CalculationSetup);

            AutoForm fm = new AutoForm(
                cms,
                "Polynomial Find",
                300, true, null, null, 600);

            fm.onOkClick = (AutoForm.Host e) => CPolFinishedOK(cms);

            fm.ShowDialog(GlobalSingleton.MF);
        }


        /// <summary>
        /// Circle dialog. Every value starts at a fixed default rather than at the current fields,
        /// so accepting without edits resets them; for example, maxPipeRadius_cm becomes 50 and
        /// MaksimumPipeCenterDiagonalMovement becomes 35.
        /// </summary>
        class CreateGenerateCircelModeInSurvey : SelroNor.AutoForm.Host
        {
            public int CalcMode = 0;
            public int maksRadius = 50;
            public int minRadius = 10;
            public int numberOfPoints = 6;
            public bool drawdata = true;
            public double distanceFromLastPoint = 35;
            public int datasize = 2;
            public bool usePrevious = false;
            public bool useFixedPipeRadius = false;
            public int CircleFindMode = 0;
            public int SideSupportPointNumber = 10;
            public int CenterSectionPointNumber = 10;
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                var list = new List<string>();

                var i = 0;
                foreach (CrossBeamCalculationSetup.PipeFindMethod enumValue in Enum.GetValues(typeof(CrossBeamCalculationSetup.PipeFindMethod)))
                {
                    // Offers only the first three PipeFindMethod values; CalFinishedOK maps the
                    // chosen index back by the same enum order.
                    if (i > 2)
                        break;
                    // After the third entry i is 3, so the next pass breaks; an enum with fewer
                    // values offers all of them.
                    i++;
                    list.Add(enumValue.ToString());
                }
                v.Combo("Circle find method ", ref CircleFindMode, list, true);
                
                v.Check("Use pipe result from previous scan ", ref usePrevious, false, true, true);
                v.Check("Use fixed pipe radius ", ref useFixedPipeRadius, false, true, true);

                v.Double("Distance from last pipe line", ref distanceFromLastPoint, "points",1, numberOfPoints > 0 ? null : "Value must be > 0");
                v.Int("Number of Points ", ref numberOfPoints, "points", 1, numberOfPoints > 0 ? null : "Value must be > 0");

                v.Int("Minimum radius ", ref minRadius, "cm", 1, minRadius > 0 ? null : "Value must be > 0");
                v.Int("Maksimum radius ", ref maksRadius,"cm", 1, maksRadius > 0 ? null : "Value must be > 0");

                v.Int("Side support ", ref SideSupportPointNumber, "points", 1, SideSupportPointNumber > 0 ? null : "Value must be > 0");
                v.Int("Center region ", ref CenterSectionPointNumber, "points", 1, CenterSectionPointNumber > 0 ? null : "Value must be > 0");



            }
        }

        /// <summary>
        /// Copies each dialog value into both the setup and the field, except circleFindMode, which
        /// exists only on the setup.
        /// </summary>
        void CalFinishedOK(object args)
        {
            CreateGenerateCircelModeInSurvey cgd = args as CreateGenerateCircelModeInSurvey;
            CalculationSetup.maxPipeRadius_cm = cgd.maksRadius;
            maxPipeRadius_cm = cgd.maksRadius;

            CalculationSetup.minPipeRadius_cm = cgd.minRadius;
            minPipeRadius_cm = cgd.minRadius;

            CalculationSetup.numberOfPointsToFitCircle = cgd.numberOfPoints;
            numberOfPointsToFitCircle = cgd.numberOfPoints;

            // The combo index is stored as circleFindMode, and the matching enum value goes into
            // PipeFindType in the loop below.
            CalculationSetup.circleFindMode = cgd.CircleFindMode;
            usePrevious = cgd.usePrevious;
            CalculationSetup.usePreviousResult = usePrevious;
            MaksimumPipeCenterDiagonalMovement = cgd.distanceFromLastPoint;
            CalculationSetup.MaksimumPipeCenterDiagonalMovement = MaksimumPipeCenterDiagonalMovement;
            useFixedPipeRadius = cgd.useFixedPipeRadius;

            CalculationSetup.useFixedPipeRadius = useFixedPipeRadius;

            CalculationSetup.sideSupportumberOfPoints = cgd.SideSupportPointNumber;
            CalculationSetup.centerSupportNumberOfPoints = cgd.CenterSectionPointNumber;
            numberOfSideSupportPoints = cgd.SideSupportPointNumber;
            numberOfCenterPoints = cgd.CenterSectionPointNumber;

            // Picks the enum value whose position equals the chosen index, and relies on GetValues
            // order matching the combo list.
            int i = 0;
            // With CircleFindMode 1, the second enum value becomes PipeFindType; an index that
            // matches no value leaves PipeFindType unchanged.
            foreach (CrossBeamCalculationSetup.PipeFindMethod enumValue in Enum.GetValues(typeof(CrossBeamCalculationSetup.PipeFindMethod)))
            {
                if (i==cgd.CircleFindMode)
                {
                    CalculationSetup.PipeFindType = enumValue;
                }
                i++;
            }
        }


        /// <summary>
        /// Reached only when the pipe mode is chosen in the mode dialog.
        /// </summary>
        void onCreateGenerateCircelCalculationTypeSurvey()
        {
            var cms = new CreateGenerateCircelModeInSurvey();

            AutoForm fm = new AutoForm(
                cms,
                "Single Cross Beam Analysis Circle Find",
                300, true, null, null, 600);

            fm.onOkClick = (AutoForm.Host e) => CalFinishedOK(cms);

            fm.ShowDialog(GlobalSingleton.MF);
        }



        /// <summary>
        /// High-low dialog; both counts start at 10 each time it opens, not at the current field
        /// values.
        /// </summary>
        class CreateGenerateHighLowModeInSurvey : SelroNor.AutoForm.Host
        {
            public int SideSupportPointNumber = 10;
            public int CenterSectionPointNumber = 10;
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Int("Side support ", ref SideSupportPointNumber, "points", 1, SideSupportPointNumber > 0 ? null : "Value must be > 0");
                v.Int("Center region ", ref CenterSectionPointNumber, "points", 1, CenterSectionPointNumber > 0 ? null : "Value must be > 0");

            }
        }

        /// <summary>
        /// Both the setup and the fields are updated, so updateSetup keeps these values.
        /// </summary>
        void CalHiFinishedOK(object args)
        {
            CreateGenerateHighLowModeInSurvey cgd = args as CreateGenerateHighLowModeInSurvey;
            CalculationSetup.sideSupportumberOfPoints = cgd.SideSupportPointNumber;
            CalculationSetup.centerSupportNumberOfPoints = cgd.CenterSectionPointNumber;
            numberOfSideSupportPoints = cgd.SideSupportPointNumber;
            numberOfCenterPoints = cgd.CenterSectionPointNumber;
        }


        void onCreateGenerateHighLowCalculationTypeSurvey()
        {
            var cms = new CreateGenerateHighLowModeInSurvey();

            AutoForm fm = new AutoForm(
                cms,
                "Single Cross Beam Analysis High Low find",
                300, true, null, null, 600);

            fm.onOkClick = (AutoForm.Host e) => CalHiFinishedOK(cms);

            fm.ShowDialog(GlobalSingleton.MF);

        }

        /// <summary>
        /// Reads the same name that Serialize saves under NAME.
        /// </summary>
        string duo()
        {
            return EModel.Name;
        }

        /// <summary>
        /// Sets that name; it is the counterpart of duo.
        /// </summary>
        void dup(string n)
        {
            EModel.Name = n;
        }
    }
}
