/*
 * Analyses single cross profiles of 3D survey points in a scan plane and turns each one into a
 * CrossBeamInformation result: polynomial fits, seabed marker positions, trench top and bottom
 * markers, or a fitted pipe circle. CalcCrossBeam picks the routine from the setup's
 * CalculationType. AddCrossBeam wraps it, attaches the KP from the global data model and appends
 * every result to CrossBeamDataCollection, handing the previous entry to the pipe routine. The
 * pipe path projects and orders the points, ranks circle candidates, narrows down the points on
 * the pipe, fits a circle in a 2D frame of the scan plane and converts it back to 3D.
 * LastPipePoint keeps state between calls and steers later profiles toward a nearby candidate, so
 * the order in which profiles are added matters. Some routines write fields of the shared setup
 * object, and a few restore them before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.GeneralObject;


namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// Contains the data structure and functions needed to calculate numbers from CrossBeamData
    /// </summary>
    public class CrossBeamAnalysis
    {
        /// <summary>
        /// Produces the list of pipe circle candidates that CalculatePipe starts from. One instance
        /// serves every call made on this analysis object.
        /// </summary>
        private CrossBeamCircleCalculation CircleCalculationIndexs = new CrossBeamCircleCalculation();
        /// <summary>
        /// Stores the result from each add cross profile data point calculation
        /// </summary>
        public List<CrossBeamInformation> CrossBeamDataCollection = new List<CrossBeamInformation>();

        /// <summary>
        /// Sends one profile to the routine that CalculationType names and returns that routine's
        /// result unchanged. LastCrossBeamInformation is only forwarded to CalculatePipe. When it
        /// is left out, it is the default struct, with numbers zero, flags false and references
        /// null.
        /// </summary>
        public CrossBeamInformation CalcCrossBeam(List<EVector3D> CrossBeamData, EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup, CrossBeamInformation LastCrossBeamInformation = new CrossBeamInformation())
        {

            switch (crossBeamCalculationSetup.CalculationType)
            {

                //Old modes
                case (CrossBeamCalculationSetup.CrossBeamModes.Polynomial):
                    // Polynomial mode fits one curve to the unprojected points and ignores the
                    // scan plane.
                    return CalculateOnlyPolynomial(CrossBeamData, crossBeamCalculationSetup);
                case (CrossBeamCalculationSetup.CrossBeamModes.Pipe):
                    // Only Pipe mode receives the previous result. It also reads and updates
                    // LastPipePoint, so results depend on which profiles came before.
                    return CalculatePipe(CrossBeamData, scanPlane, crossBeamCalculationSetup, LastCrossBeamInformation);
                case (CrossBeamCalculationSetup.CrossBeamModes.HighLowFilter):
                    // HighLowFilter turns the profile into V-shape scores and then fits a
                    // polynomial to those scores.
                    return CalculateHighLowFilter(CrossBeamData, crossBeamCalculationSetup);
                case (CrossBeamCalculationSetup.CrossBeamModes.FindSeabedMarkers):
                    return CalculateSeabedMarkers(CrossBeamData, crossBeamCalculationSetup);

                //New modes
                case CrossBeamCalculationSetup.CrossBeamModes.Seabed:
                    // Seabed mode uses the pipe-based marker search when useSeabedPolynomial is
                    // set. Otherwise it uses the same delta-z window search as the
                    // FindSeabedMarkers mode.
                    if(crossBeamCalculationSetup.useSeabedPolynomial)
                    {
                        return CalculateSeabedMarkersFromPipe(CrossBeamData, scanPlane, crossBeamCalculationSetup);
                    }
                    return CalculateSeabedMarkers(CrossBeamData, crossBeamCalculationSetup);
                case CrossBeamCalculationSetup.CrossBeamModes.Trench:
                    // CalculateTrenchFromPipe takes the plane before the data, unlike the other
                    // routines, so the arguments are reordered here.
                    return CalculateTrenchFromPipe(scanPlane, CrossBeamData, crossBeamCalculationSetup);

                default:
                    // An unrecognised mode returns a default result, whose validResult is false,
                    // so AddCrossBeam reports failure for it.
                    return new CrossBeamInformation();
            }


        }

        /// <summary>
        /// This function finds which mode to calculate the cross profile with from 
        /// crossBeamCalculationSetup. Then the function calls the actual calculation. 
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="scanPlane"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        public CrossBeamInformation CalculateCrossBeamInformation(List<EVector3D> CrossBeamData, EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            // Passes no previous result, so Pipe mode sees a default LastCrossBeamInformation.
            // Nothing is added to CrossBeamDataCollection.
            return CalcCrossBeam(CrossBeamData, scanPlane, crossBeamCalculationSetup);
        }
        /// <summary>
        /// Calculates a new dataPoint and adds it to the collection of dataPoints
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="scanPlane"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        public bool AddCrossBeam(List<EVector3D> CrossBeamData, EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup, List<EVector3D> PortData = null, List<EVector3D> StarboardData = null)
        {

            //Add data
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            // An empty profile returns false before anything is computed or stored, so the
            // collection only grows for non-empty input.
            if (CrossBeamData.Count == 0) return false;

            // Works on a local copy of the plane point, so the plane object itself is not rescaled
            // here.
            EVector3D scanPleanePoint = scanPlane.m_P;

            // If the plane point lies more than 100000 from the first data point, it is taken to
            // be on a scale 100 times smaller and is multiplied by 100. For example, a plane point
            // at 4000 with data near 400000 is 396000 away and becomes 400000.
            if ((scanPleanePoint - CrossBeamData[0]).len() > 10000 * 10)
            {
                scanPleanePoint = scanPleanePoint * 100;
            }

            // The KP lookup always receives the point scaled by 0.01, after the correction above
            // has brought it to the data's scale.
            double kp = GlobalSingleton.DataModel.GetKp(scanPleanePoint * 0.01);

            if(CrossBeamDataCollection.Count > 0)
            {
                // The last stored result goes to Pipe mode as the previous profile. The first
                // profile falls through to the default.
                CrossBeamInfo = CalcCrossBeam(CrossBeamData, scanPlane, crossBeamCalculationSetup, CrossBeamDataCollection[CrossBeamDataCollection.Count - 1]);
            }
            else
            {
                CrossBeamInfo = CalcCrossBeam(CrossBeamData, scanPlane, crossBeamCalculationSetup);
            }




            // The raw input list is stored by reference. This replaces whatever dataPoints the
            // chosen routine set, including the copy that CalculatePipe makes.
            CrossBeamInfo.dataPoints = CrossBeamData;

            #region Dual scan test
            // Port and starboard lists are attached as given and may be null.
            CrossBeamInfo.PortData = PortData;
            CrossBeamInfo.StarBoardData = StarboardData;
            #endregion


            // The KP is attached after the calculation, so no mode routine can see it.
            CrossBeamInfo.KP = kp;



            // The result is appended whether or not it is valid. The collection therefore has one
            // entry per non-empty call, in call order, and the next call's previous result is this
            // one even if it failed.
            CrossBeamDataCollection.Add(CrossBeamInfo);

            // Returns the routine's validResult flag. This is false for the default result of an
            // unknown mode.
            if(CrossBeamInfo.validResult == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fits a single polynomial to the cross profile and returns its statistics, extremes and inclinations
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        private CrossBeamInformation CalculateOnlyPolynomial(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            // Builds a fresh result, so only the fields set below carry data and the marker fields
            // keep their defaults.
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            // The result is marked valid before fitting, so it counts as valid whatever the fit
            // produces.
            CrossBeamInfo.validResult = true;

            // Polynom receives the setup's degree and secondary max/min flag along with fixed
            // further arguments. Everything the result needs is then read from its fields.
            Polynom polynomial = new Polynom(CrossBeamData, crossBeamCalculationSetup.polynomialDegree, 42, crossBeamCalculationSetup.useSecondaryMaxMinCalculation, .5);

            // Copies the goodness-of-fit figures of this one fit into the general Rsq, AdjRsq, BIC
            // and AIC fields.
            CrossBeamInfo.Rsq = polynomial.m_Rsqr;
            CrossBeamInfo.AdjRsq = polynomial.m_RadjSqr;
            CrossBeamInfo.BIC = polynomial.m_BIC;
            CrossBeamInfo.AIC = polynomial.m_AIC;

            // The sampled curve, its maxima, minima and 45-degree inclination points go into the
            // series that CrossBeamInformation exposes. The lists are shared with the Polynom
            // object, not copied.
            CrossBeamInfo.allPolynomialPoints = polynomial.m_polynomialValues;
            CrossBeamInfo.MaximumList.DataPointList = polynomial.m_maksimumPoints;
            CrossBeamInfo.MinumimList.DataPointList = polynomial.m_mimimumPoints;
            CrossBeamInfo.Inclination45degList.DataPointList = polynomial.m_inclination;

            return CrossBeamInfo;
        }

        #region Variables 
        //Stores the founded pipes in Pipe mode
        private List<PipeFindInformation> LastCrossBeamFinds = new List<PipeFindInformation>();
        //Stores the founded placement of the pipe in Pipe mode
        private EVector3D LastPipePoint = new EVector3D();
        //Stores the founded placements of the pipes in Trench mode
        private EVector3D SecondToLast = new EVector3D();

        #endregion Variables 


        private List<EVector3D> pipePoints = new List<EVector3D>();









        #region Old calculation function
        /// <summary>
        /// A supporting function to complete the CalculateCrossBeamInformation function. 
        /// It finds the shortest length to a given point
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="Point"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        private int FindShortestDistanceIndex(List<EVector3D> CrossBeamData, EVector3D Point, double distance = 0)
        {
            // Checks every point and keeps the index with the smallest horizontal (XY) distance to
            // Point. With the default distance of 0 this is a plain nearest-point search, and ties
            // keep the first index because the test is strict. An empty list returns -1.
            int index = -1;
            double shortestDistance = double.MaxValue;
            for (int i = 0; i < CrossBeamData.Count; i++)
            {
                // Height is ignored, so two points straight above each other count as the same
                // distance.
                double realDistance = (Point - CrossBeamData[i]).lenXY();
                if (realDistance - distance < shortestDistance)
                {
                    shortestDistance = realDistance;
                    index = i;
                }
            }
            return index;
        }
        /// <summary>
        /// Supporting function to calculate the trench in profile
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        private CrossBeamInformation CalculateTrench(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {

            // Sorts by descending y into a new list, so the slope walk below runs in one lateral
            // order and the caller's list keeps its order.
            CrossBeamData = CrossBeamData.OrderByDescending(x => x.y).ToList();
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            // Each slope is taken between points seven indexes apart, which spreads it over
            // several samples instead of neighbours.
            int numberOfSlope = 7;


            // The result is marked valid and shows a trench even if no slope run is found, in
            // which case all four markers stay at the zero vector.
            CrossBeamInfo.validResult = true;

            CrossBeamInfo.showtrench = true;


            bool incline = false;
            bool decline = false;

            EVector3D top = new EVector3D();
            EVector3D highestLow = new EVector3D();
            EVector3D lowestHigh = new EVector3D();
            EVector3D bottom = new EVector3D();

            int countInclineSlopes = 0;
            int countDeclineSlopes = 0;

            bool inclineTrue = false;
            bool declineTrue = false;

            // A run of steep steps must be longer than this count to be confirmed when the slope
            // flattens.
            int numberOfCalmRequired = 3;

            // SlopeCoeff is the threshold on the absolute height change per horizontal distance
            // that makes a step count as steep.
            double SlopeCoeff = crossBeamCalculationSetup.SlopeCoeff;

            //Smoothing of data


            List<EVector3D> SmoothingEvaluated = new List<EVector3D>(CrossBeamData);


            // Each z is replaced with the mean of the z values read at indexes i-2 to i+2 that lie
            // inside the list, so the first and last two points average only three or four values.
            for (int i = 0; i < SmoothingEvaluated.Count; i++)
            {
                int maxData = SmoothingEvaluated.Count;
                int count = 0;
                double data = 0;

                for (int j = 0; j < 5; j++)
                {
                    // For i = 0 the window covers indexes -2 to 2, and only 0, 1 and 2 pass the
                    // range check, giving count 3.
                    int index = i - 2 + j;

                    if (index >= 0 && index < maxData)
                    {
                        data += CrossBeamData[index].z;
                        count++;
                    }
                }

                // count is at least 1 here because index i itself is always in range, so the else
                // branch does not run for a non-empty list.
                if (count > 0)
                {
                    SmoothingEvaluated[i].z = data / count;
                }
                else
                {
                    SmoothingEvaluated[i].z = CrossBeamData[i].z;
                }
            }




            // The loop stops seven short of the end so that i + numberOfSlope stays in range. A
            // profile of seven points or fewer skips it and keeps all four markers at zero.
            for (int i = 0; i < CrossBeamData.Count - numberOfSlope; i++)
            {
                EVector3D presentP = SmoothingEvaluated[i];
                EVector3D nextP = SmoothingEvaluated[i + numberOfSlope];

                // coeff is the height drop from presentP to nextP divided by their XY distance.
                // For z 10 and 4 that lie 20 apart horizontally, coeff is 0.3, and it is negative
                // when nextP is higher.
                double coeff = (presentP.z - nextP.z) / (presentP - nextP).lenXY();

                // Only steps steeper than SlopeCoeff in either direction count. A negative coeff
                // feeds the decline run and a positive coeff feeds the incline run.
                if (Math.Abs(coeff) > SlopeCoeff)
                {
                    //checks if it is higher or lower

                    if (coeff < 0)
                    {
                        // The start of a decline run becomes lowestHigh, but only when no run is
                        // open and no decline run has been confirmed yet. Later runs therefore
                        // cannot move a confirmed marker.
                        if (decline == false)
                        {
                            if (declineTrue == false)
                            {
                                lowestHigh = presentP;
                                decline = true;
                            }

                        }
                        countDeclineSlopes++;
                    }

                    if (coeff > 0)
                    {
                        // The start of an incline run becomes top, under the same rule as for
                        // declines.
                        if (incline == false)
                        {
                            if (inclineTrue == false)
                            {
                                top = presentP;
                                incline = true;
                            }

                        }
                        countInclineSlopes++;
                    }
                }
                else
                {


                    // A flat step closes any open run. The far point of the pair becomes
                    // highestLow for an incline or bottom for a decline, unless that direction is
                    // already confirmed.
                    if (incline == true)
                    {
                        if (inclineTrue == false)
                        {
                            highestLow = nextP;
                            incline = false;
                        }
                    }

                    if (decline == true)
                    {
                        if (declineTrue == false)
                        {
                            bottom = nextP;
                            decline = false;
                        }
                    }

                    // More than numberOfCalmRequired steep steps in a row confirm a direction and
                    // freeze its markers. For example, five consecutive steep inclines followed by
                    // a flat step set inclineTrue.
                    if (countInclineSlopes > numberOfCalmRequired)
                    {
                        inclineTrue = true;
                    }

                    if (countDeclineSlopes > numberOfCalmRequired)
                    {
                        declineTrue = true;
                    }

                    // The counters reset on every flat step, so only uninterrupted steep steps add
                    // up toward confirmation.
                    countInclineSlopes = 0;
                    countDeclineSlopes = 0;
                }




            }

            // The incline start and the decline end become the bottom markers, and the incline end
            // and the decline start become the top markers.
            CrossBeamInfo.TrenchLeftBottomMarker.DataPosition = top;
            CrossBeamInfo.TrenchRightBottomMarker.DataPosition = bottom;

            CrossBeamInfo.TrenchLeftTopMarker.DataPosition = highestLow;
            CrossBeamInfo.TrenchRightTopMarker.DataPosition = lowestHigh;
            return CrossBeamInfo;
        }
        /// <summary>
        /// Supporting function to calculate the seaabed from profile
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        private CrossBeamInformation CalculateSeabed(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {

            // Starts a valid result. Each early return below gives back this result with
            // validResult true but without marker positions.
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            CrossBeamInfo.validResult = true;

            List<EVector3D> seabedMarkerPoints = new List<EVector3D>();

            // seabedMarkerPoints refers to the list as passed in, before any narrowing below, and
            // the extracted side points and markers are read from it.
            seabedMarkerPoints = CrossBeamData;



            List<EVector3D> allFilteredPipePoints = new List<EVector3D>();
            List<double> leftRightPipeDeltaZ = new List<double>();

            #region identifyUsedPipePoints
            // When a previous pipe point exists and usePreviousResult is set, keeps only the
            // points within MaksimumPipeCenterDiagonalMovement (XY) of the data point nearest that
            // previous point.
            if (LastPipePoint.len() != 0 && crossBeamCalculationSetup.usePreviousResult)
            {
                int index_before_filter = FindShortestDistanceIndex(CrossBeamData, LastPipePoint);

                for (int i = 0; i < CrossBeamData.Count; i++)
                {

                    if ((CrossBeamData[i] - CrossBeamData[index_before_filter]).lenXY() < crossBeamCalculationSetup.MaksimumPipeCenterDiagonalMovement)
                    {
                        allFilteredPipePoints.Add(CrossBeamData[i]);
                    }
                }
            }

            // The narrowed list replaces the profile only when it has more than ten points, so a
            // sparse neighbourhood falls back to the full profile.
            if (allFilteredPipePoints.Count > 10)
            {
                CrossBeamData = allFilteredPipePoints;
            }
            #endregion identifyUsedPipePoints


            // SecondToLast takes a copy of LastPipePoint before this call can move it.
            SecondToLast = new EVector3D(LastPipePoint);
            // The inner markers come from the delta-z window search and are then mapped back to
            // indexes in CrossBeamData by nearest XY distance.
            CrossBeamInformation markerInfo = CalculateSeabedMarkers(CrossBeamData, crossBeamCalculationSetup);

            DataPoint InnerLeftSeabedMarker = markerInfo.InnerLeftSeabedMarker;
            DataPoint InnerRightSeabedMarker = markerInfo.InnerRightSeabedMarker;


            int index_Left = FindShortestDistanceIndex(CrossBeamData, InnerLeftSeabedMarker.DataPosition);
            int index_Right = FindShortestDistanceIndex(CrossBeamData, InnerRightSeabedMarker.DataPosition);

            // Swaps the indexes so that index_Left is never greater than index_Right, whichever
            // side the window search labelled left.
            if (index_Left > index_Right)
            {
                int saveValue = index_Left;

                index_Left = index_Right;
                index_Right = saveValue;
            }

            // An index of -1 comes only from an empty list, and the method then returns without
            // markers.
            if (index_Right == -1 || index_Left == -1)
            {
                return CrossBeamInfo;
            }

            // Integer division gives the midpoint of the two indexes, for example 20 and 31 give
            // 25.
            int searchCenterIndex = (int)((index_Left + index_Right) / 2);

            // LastPipePoint moves before the edge check below, so a profile rejected for markers
            // near its ends still updates the stored point.
            LastPipePoint = CrossBeamData[searchCenterIndex];

            // Requires at least five points before index_Left and five after index_Right. For 50
            // points, index_Right may be at most 44.
            if (index_Left < 5 || index_Right > CrossBeamData.Count - 6)
            {
                return CrossBeamInfo;
            }


            List<EVector3D> pipeSideLeftPoints = new List<EVector3D>();
            List<EVector3D> pipeSideRightPoints = new List<EVector3D>();

            CrossBeamInfo.showSeabedMarkers = true;

            // The outer markers are first set to the inner positions and are replaced further down
            // once the side curves are fitted.
            CrossBeamInfo.OuterLeftSeabedMarker.DataPosition = new EVector3D(seabedMarkerPoints[index_Left].x, seabedMarkerPoints[index_Left].y, seabedMarkerPoints[index_Left].z);
            CrossBeamInfo.OuterRightSeabedMarker.DataPosition = new EVector3D(seabedMarkerPoints[index_Right].x, seabedMarkerPoints[index_Right].y, seabedMarkerPoints[index_Right].z);





            #region Extract the points before Left Marker for polynomial
            // Copies the points with indexes 0 to index_Left - 1 as new vectors, so the fits
            // cannot change the profile's points.
            for (int i = 0; i < index_Left; i++)
            {

                EVector3D seabedPointAdded = new EVector3D(seabedMarkerPoints[i].x, seabedMarkerPoints[i].y, seabedMarkerPoints[i].z);

                pipeSideLeftPoints.Add(seabedPointAdded);

            }
            #endregion //Extract the points before Left Marker for polynomial


            #region Extract the selected inner markerpoints

            // The inner markers are copies of the profile points at the two indexes.
            EVector3D leftMarkerPoint = new EVector3D(seabedMarkerPoints[index_Left].x, seabedMarkerPoints[index_Left].y, seabedMarkerPoints[index_Left].z);
            EVector3D rightMarkerPoint = new EVector3D(seabedMarkerPoints[index_Right].x, seabedMarkerPoints[index_Right].y, seabedMarkerPoints[index_Right].z);


            CrossBeamInfo.InnerLeftSeabedMarker.DataPosition = leftMarkerPoint;
            CrossBeamInfo.InnerRightSeabedMarker.DataPosition = rightMarkerPoint;

            #endregion //Extract the selected inner markerpoints



            #region Extract the points after Right Marker for polynomial
            // Copies the points after index_Right. The guard skips the loop when index_Right is
            // the last index.
            if (index_Right < seabedMarkerPoints.Count - 1)
            {
                for (int i = index_Right + 1; i < seabedMarkerPoints.Count; i++)
                {

                    EVector3D seabedPointAdded = new EVector3D(seabedMarkerPoints[i].x, seabedMarkerPoints[i].y, seabedMarkerPoints[i].z);

                    pipeSideRightPoints.Add(seabedPointAdded);

                }
            }
            #endregion //Extract the points after Right Marker for polynomial



            // Both sides need points for their fits, otherwise the result keeps only the inner and
            // provisional outer markers.
            if (pipeSideLeftPoints.Count == 0 || pipeSideRightPoints.Count == 0)
            {
                return CrossBeamInfo;
            }


            #region Create polynomial
            Polynom polynomialLeftSide;
            Polynom polynomialRightSide;
            // Each side gets its own curve of the setup's degree. These first fits are used only
            // to place the outer markers.
            polynomialLeftSide = new Polynom(pipeSideLeftPoints, crossBeamCalculationSetup.polynomialDegree, 1.0f, false, .5);
            polynomialRightSide = new Polynom(pipeSideRightPoints, crossBeamCalculationSetup.polynomialDegree, 1.0f, false, .5);



            List<EVector3D> PolynomPointsLeft = polynomialLeftSide.m_polynomialValues;
            List<EVector3D> PolynomPointsRight = polynomialRightSide.m_polynomialValues;
            #endregion //Create polynomial




            #region Find outer markers
            // Picks the left curve point whose XY distance from the inner marker is closest to
            // PipeMarkerSideDistance.
            double sizeValue = double.MaxValue;
            EVector3D LeftPos = new EVector3D();
            for (int i = 0; i < PolynomPointsLeft.Count; i++)
            {
                if (Math.Abs((leftMarkerPoint - PolynomPointsLeft[i]).lenXY() - crossBeamCalculationSetup.PipeMarkerSideDistance) < sizeValue)
                {
                    sizeValue = Math.Abs((leftMarkerPoint - PolynomPointsLeft[i]).lenXY() - crossBeamCalculationSetup.PipeMarkerSideDistance);
                    LeftPos = PolynomPointsLeft[i];
                }
            }
            // If the best match still overshoots the target by more than 10, the marker becomes
            // the zero vector. For a target of 50, a best distance of 63 is reset, while 40 is
            // kept because only overshoot is checked.
            if (((LeftPos - leftMarkerPoint)).lenXY() - crossBeamCalculationSetup.PipeMarkerSideDistance > 10)
            {
                LeftPos = new EVector3D();
            }
            sizeValue = double.MaxValue;
            EVector3D RightPos = new EVector3D();
            // Same search on the right curve around the right inner marker.
            for (int i = 0; i < PolynomPointsRight.Count; i++)
            {

                if (Math.Abs((rightMarkerPoint - PolynomPointsRight[i]).lenXY() - crossBeamCalculationSetup.PipeMarkerSideDistance) < sizeValue)
                {
                    sizeValue = Math.Abs((rightMarkerPoint - PolynomPointsRight[i]).lenXY() - crossBeamCalculationSetup.PipeMarkerSideDistance);
                    RightPos = PolynomPointsRight[i];
                }
            }

            if (((RightPos - rightMarkerPoint)).lenXY() - crossBeamCalculationSetup.PipeMarkerSideDistance > 10)
            {
                RightPos = new EVector3D();
            }

            // These replace the provisional outer markers set earlier. A zero vector here means no
            // curve point came close enough.
            CrossBeamInfo.OuterLeftSeabedMarker.DataPosition = LeftPos;
            CrossBeamInfo.OuterRightSeabedMarker.DataPosition = RightPos;
            #endregion//Find outer markers



            List<EVector3D> ProjectedLeftPoints = new List<EVector3D>();
            List<EVector3D> ProjectedRightPoints = new List<EVector3D>();

            // Fits a least-squares plane (SVD) through each side's points and projects the side
            // points onto it, flattening them before the second pair of fits.
            EPlane scanplaneLeft = new EPlane(pipeSideLeftPoints, EPlane.FitMethod.LeastSquareSVD);
            for (int i = 0; i < pipeSideLeftPoints.Count; i++)
            {
                ProjectedLeftPoints.Add(scanplaneLeft.OrtogonalProjectionOntoPlane(pipeSideLeftPoints[i]));
            }
            EPlane scanplaneRight = new EPlane(pipeSideRightPoints, EPlane.FitMethod.LeastSquareSVD);
            for (int i = 0; i < pipeSideRightPoints.Count; i++)
            {
                ProjectedRightPoints.Add(scanplaneRight.OrtogonalProjectionOntoPlane(pipeSideRightPoints[i]));
            }

            // The second pair of fits runs on the projected points. These curves, not the first
            // pair, are the ones returned for display and extremes.
            Polynom polynomialLeftHighLow = new Polynom(ProjectedLeftPoints, crossBeamCalculationSetup.polynomialDegree, 1.0f, false, .5); ;
            Polynom polynomialRightHighLow = new Polynom(ProjectedRightPoints, crossBeamCalculationSetup.polynomialDegree, 1.0f, false, .5);
            List<EVector3D> PolynomPointsLeftPolynom = polynomialLeftHighLow.m_polynomialValues;
            List<EVector3D> PolynomPointsRightPolynom = polynomialRightHighLow.m_polynomialValues;



            CrossBeamInfo.LeftSidePolynomial.DataPointList = polynomialLeftHighLow.m_polynomialValues;
            CrossBeamInfo.RightSidePolynomial.DataPointList = polynomialRightHighLow.m_polynomialValues;


            List<EVector3D> allPolyPoints = new List<EVector3D>();

            // The combined curve lists the left side's samples first, then the right side's.
            allPolyPoints.AddRange(PolynomPointsLeftPolynom);
            allPolyPoints.AddRange(PolynomPointsRightPolynom);

            CrossBeamInfo.allPolynomialPoints = allPolyPoints;


            List<EVector3D> maxPoints1 = polynomialLeftHighLow.m_maksimumPoints;
            List<EVector3D> maxPointsPoints2 = polynomialRightHighLow.m_maksimumPoints;

            // AddRange appends the right maxima to the list taken from the left polynomial, so
            // that list holds both sides, left first.
            maxPoints1.AddRange(maxPointsPoints2);
            CrossBeamInfo.MaximumList.DataPointList = maxPoints1;

            List<EVector3D> minPointsPoints1 = polynomialLeftHighLow.m_mimimumPoints;
            List<EVector3D> minPointsPoints2 = polynomialRightHighLow.m_mimimumPoints;

            // Minima are combined in the same way, left side first.
            minPointsPoints1.AddRange(minPointsPoints2);
            CrossBeamInfo.MinumimList.DataPointList = minPointsPoints1;

            return CrossBeamInfo;
        }
        #endregion

        #region NewCalculationfunction

        //helperfunction for seabed pipe calculation
        public CrossBeamInformation CalculateSeabedMarkersFromPipe(List<EVector3D> CrossBeamData, EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            // Places inner and outer seabed markers around the model pipe closest to the scan
            // plane. It gathers points near the expected marker positions on each side, fits one
            // curve per zone and takes the curve point nearest each expected position, falling
            // back to the nearest data point. The result is valid unless no pipe point is found.
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();
            CrossBeamInfo.validResult = true;
            CrossBeamInfo.scanPlane = scanPlane;
         
            EVector3D nP = new EVector3D();
            // nP receives the normal that the data model returns for the plane point, scaled by
            // 0.01. Its unit vector is the reference direction for the checks below.
            GlobalSingleton.DataModel.GetKpAndNormal(scanPlane.m_P * 0.01, ref nP);
            EVector3D swapDirection = nP.hat();

            List<EVector3D> allPoints = new List<EVector3D>(CrossBeamData);

            // Reverses the copy when its first-to-last direction is more than 90 degrees from nP,
            // so the points run a consistent way. The caller's list keeps its order.
            SwapScanDirection(ref allPoints, nP);
            //if the normale point the wrong way, set it right
            if(scanPlane.m_N.Angle(swapDirection) > 90)
            {
                // Negating the normal also flips ortogonalVector below, which decides which side
                // counts as left and right.
                scanPlane.m_N = scanPlane.m_N * -1;
            }

            CrossBeamCalculationSetup CrossBeamAnalysisSetup = crossBeamCalculationSetup;

            // Marker display is switched on before the pipe search, so an invalid result returned
            // below still has this flag set.
            CrossBeamInfo.showSeabedMarkers = true;

            EVector3D closestPoint = new EVector3D();
            double pipeDiameter = 0;
            //Finds the closest point to the pipe surfaces, finds closest point from datmodel (this can suffer from confusion, that a point ON the pipe is sent)
            closestPoint = FindClosestPipeIntersectionPoint(scanPlane, allPoints, closestPoint, ref pipeDiameter);
            EVector3D tempClosePoint = new EVector3D(closestPoint);

            //Just a fallback in case we dont find ANY pipes, returns in case
            if (closestPoint.Length == 0)
            {
                // A zero-length point is what FindClosestPipeIntersectionPoint returns when the
                // model has no usable pipes, so the result is marked invalid.
                CrossBeamInfo.validResult = false;
                return CrossBeamInfo;
            }

            //finds the index in the data from the found closest point
            EVector3D closestdataPoint = new EVector3D();
            // index splits the profile into the two sides in later steps. It is the data point
            // nearest the projected pipe point in XY.
            int index = FindClosestDataPoint(allPoints, closestPoint, ref closestdataPoint);

            List<EVector3D> projleftOuterPoints = new List<EVector3D>();
            List<EVector3D> projrightOuterPoints = new List<EVector3D>();
            List<EVector3D> projleftInnerPoints = new List<EVector3D>();
            List<EVector3D> projrightInnerPoints = new List<EVector3D>();

            //Find the side points around the pipe
            List<EVector3D> Seabedpoints = FindLeftRightCenterPoints(crossBeamCalculationSetup, allPoints,
                closestPoint, index, CrossBeamAnalysisSetup, pipeDiameter, projleftOuterPoints, projrightOuterPoints,
                projleftInnerPoints, projrightInnerPoints, scanPlane);

            // The points rejected as lying on the pipe are returned for display under this field.
            CrossBeamInfo.rejectedPointsFromSeabedMarkers = Seabedpoints;


            // Each of the four zones gets its own curve with its own degree from the setup. The
            // same fixed further arguments are used for all four.
            Polynom polynomialLeftOuterSide = new Polynom(projleftOuterPoints, crossBeamCalculationSetup.PipeLeftOuterPolynomialDegree, 0.1, false, .5);
            Polynom polynomialRightOuterSide = new Polynom(projrightOuterPoints, crossBeamCalculationSetup.PipeRightOuterPolynomialDegree, 0.1, false, .5);
            Polynom polynomialLeftInnerSide = new Polynom(projleftInnerPoints, crossBeamCalculationSetup.PipeLeftInnerPolynomialDegree, 0.1, false, .5);
            Polynom polynomialRightInnerSide = new Polynom(projrightInnerPoints, crossBeamCalculationSetup.PipeRightInnerPolynomialDegree, 0.1, false, .5);

            EVector3D LeftPosOuter = new EVector3D();
            EVector3D RightPosOuter = new EVector3D();
            // ortogonalVector turns the plane normal 90 degrees in the horizontal plane, from (nx,
            // ny) to (ny, -nx), giving the lateral direction within the scan plane. A normal of
            // (1,0,0) gives (0,-1,0).
            EVector3D ortogonalVector = new EVector3D(scanPlane.m_N.y, -scanPlane.m_N.x, 0.0f);
            // Outer expected positions are the pipe point moved sideways by the outer marker
            // distances times 100, and a negative distance moves to the other side. A distance of
            // -1.5 with lateral (0,-1,0) moves by +150 in y.
            EVector3D expectedOuterMarkerLeftPos = closestPoint + ortogonalVector * crossBeamCalculationSetup.PipeLeftOuterMarkerDistance * 100;
            EVector3D expectedOuterMarkerRightPos = closestPoint + ortogonalVector * crossBeamCalculationSetup.PipeRightOuterMarkerDistance * 100;

            // The right expected position goes in the RightMarkerPos slot and the left in
            // LeftMarkerPos, matching the parameter order of FindSeabedMarkersPosition.
            FindSeabedMarkersPosition(polynomialLeftOuterSide, polynomialRightOuterSide, expectedOuterMarkerRightPos, expectedOuterMarkerLeftPos, out LeftPosOuter, out RightPosOuter);

            // A marker whose curve gave no point falls back to the data point nearest the expected
            // position.
            SetTrenchPositionValue(ref CrossBeamInfo.OuterLeftSeabedMarker, scanPlane, LeftPosOuter, allPoints, expectedOuterMarkerLeftPos);
            SetTrenchPositionValue(ref CrossBeamInfo.OuterRightSeabedMarker, scanPlane, RightPosOuter, allPoints, expectedOuterMarkerRightPos);


            // Inner expected positions scale the inner marker distance by half the model pipe
            // diameter, so they are measured in pipe radii. A distance of 1.2 with diameter 50
            // gives 30.
            double leftInnerDistance = (crossBeamCalculationSetup.PipeLeftInnerMarkerDistance)
                    * pipeDiameter * 0.5;
            EVector3D expectedInnerMarkerLeftPos = closestPoint + ortogonalVector * leftInnerDistance;
            double rightInnerDistance = (crossBeamCalculationSetup.PipeRightInnerMarkerDistance)
                    * pipeDiameter * 0.5;
            EVector3D expectedInnerMarkerRightPos = closestPoint + ortogonalVector * rightInnerDistance;

            EVector3D LeftPos = new EVector3D();
            EVector3D RightPos = new EVector3D();
            // The inner curves are searched around the inner expected positions, using the same
            // nearest-point rule as the outer ones.
            FindSeabedMarkersPosition(polynomialLeftInnerSide, polynomialRightInnerSide, expectedInnerMarkerRightPos, expectedInnerMarkerLeftPos, out LeftPos, out RightPos);

            SetTrenchPositionValue(ref CrossBeamInfo.InnerLeftSeabedMarker, scanPlane, LeftPos, allPoints, expectedInnerMarkerLeftPos);
            SetTrenchPositionValue(ref CrossBeamInfo.InnerRightSeabedMarker, scanPlane, RightPos, allPoints, expectedInnerMarkerRightPos);

            // All four zone curves are returned, so the side fits can be checked against the
            // markers they produced.
            CrossBeamInfo.LeftSidePolynomial.DataPointList = polynomialLeftOuterSide.m_polynomialValues;
            CrossBeamInfo.RightSidePolynomial.DataPointList = polynomialRightOuterSide.m_polynomialValues;
            CrossBeamInfo.LeftSideInnerPolynomial.DataPointList = polynomialLeftInnerSide.m_polynomialValues;
            CrossBeamInfo.RightSideInnerPolynomial.DataPointList = polynomialRightInnerSide.m_polynomialValues;

            return CrossBeamInfo;
        }
        /// <summary>
        /// Sets the marker position, falling back to the data point closest to the calculated position
        /// when no position was found
        /// </summary>
        /// <param name="dataForMarker"></param>
        /// <param name="ScanPlane"></param>
        /// <param name="FlagPosition"></param>
        /// <param name="PointList3D"></param>
        /// <param name="CalculatedFlagPositionFromDistance"></param>
        private void SetTrenchPositionValue(ref DataPoint dataForMarker, EPlane ScanPlane, EVector3D FlagPosition, List<EVector3D> PointList3D, EVector3D CalculatedFlagPositionFromDistance)
        {

            // Uses FlagPosition unless it lies within 0.1 of the origin, which is how the finders
            // here signal that nothing was found. Writes through ref because DataPoint is a struct
            // held inside CrossBeamInformation.
            dataForMarker.DataPosition = FlagPosition;

            if ((FlagPosition - new EVector3D()).len() < 0.1)
            {
                // The fallback is the data point nearest the expected position in XY, projected
                // onto the scan plane.
                dataForMarker.DataPosition = FromPositionFindClosestDataPoint(ScanPlane, PointList3D, CalculatedFlagPositionFromDistance);
            }


        }
        /// <summary>
        /// Supporting function for finding the points that is closest to a previous position. 
        /// </summary>
        /// <param name="scanPlane"></param>
        /// <param name="dataPoints"></param>
        /// <param name="Position"></param>
        /// <returns></returns>
        private EVector3D FromPositionFindClosestDataPoint(EPlane scanPlane, List<EVector3D> dataPoints, EVector3D Position)
        {
            // Starts from the zero vector, so an empty list returns the origin projected onto the
            // plane.
            EVector3D flag = new EVector3D();
            double sizeValue = double.MaxValue;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                // Only horizontal distance counts, and ties keep the first point because the test
                // is strict.
                double distance = (dataPoints[i] - Position).lenXY();

                if (distance < sizeValue)
                {
                    flag = dataPoints[i];
                    sizeValue = (dataPoints[i] - Position).lenXY();

                }
            }
            // The chosen point is projected onto the plane so that the marker lies in the
            // profile's plane like the fitted curves.
            return scanPlane.OrtogonalProjectionOntoPlane(flag);
        }
        /// <summary>
        /// This swaps the datapoint if the scan direction is a different one than the pipe intersection calculation will use. 
        /// </summary>
        /// <param name="projleftPoints"></param>
        /// <param name="Direction"></param>
        /// <returns></returns>
        private bool SwapScanDirection(ref List<EVector3D> projleftPoints, EVector3D Direction)
        {
            // Returns whether the list was reversed. The list must hold at least one point,
            // because its first and last entries are read.
            bool swap = false;

            // For Direction (1,0,0), a first point at x 0 and a last point at x 10 give a
            // first-minus-last vector at 180 degrees, so the list is reversed. Afterwards first
            // minus last points along Direction. A null Direction leaves the list as it is.
            if(!ReferenceEquals(Direction, null) && Direction.Angle(projleftPoints[0] - projleftPoints[projleftPoints.Count - 1]) > 90)
            {
                
                // Reverse works in place on the list that the ref refers to, so the caller's
                // variable sees the new order.
                projleftPoints.Reverse();
                swap = true;
            }
            return swap;

        }
        /// <summary>
        /// For close up pipelines, this function finds the inner seabed markers
        /// </summary>
        /// <param name="centerPolynom"></param>
        /// <param name="closestPoint"></param>
        /// <param name="pipeDiameter"></param>
        /// <param name="crossBeamCalcSetup"></param>
        /// <param name="CrossBeamInfo"></param>
        /// <param name="swap"></param>
        /// <returns></returns>
        private static CrossBeamInformation FindInnerSeabedMarkers(Polynom centerPolynom, EVector3D closestPoint, double pipeDiameter, CrossBeamCalculationSetup crossBeamCalcSetup,
                            CrossBeamInformation CrossBeamInfo, bool swap)
        {
            // First finds the curve index nearest the pipe point in XY. Candidates for the left
            // marker must come after it and those for the right marker before it.
            double sizeValue = double.MaxValue;
            int Index = -1;
            for (int i = 0; i < centerPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY()) < sizeValue)
                {
                    Index = i;
                    sizeValue = Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY());
                }
            }

            int LeftIndexFound = -1;
            int RightIndexFound = -1;
            double sizeValueLeft = double.MaxValue;
            double sizeValueRigth = double.MaxValue;


            for (int i = 0; i < centerPolynom.m_polynomialValues.Count; i++)
            {

                // testValue is how far a curve point's XY distance from the pipe point lies from
                // half the diameter times the left inner distance. For diameter 40 and distance 1,
                // a point 23 away scores 3.
                double testValue = Math.Abs(Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY())
                    - pipeDiameter * 0.5 * Math.Abs(crossBeamCalcSetup.PipeLeftInnerMarkerDistance));

                // This is for the left side of the pipeline
                bool firstCheckLeft = testValue < sizeValueLeft;
                bool secondCheckLeft = i > Index;

                if (firstCheckLeft && secondCheckLeft)
                {
                    sizeValueLeft = testValue;
                    LeftIndexFound = i;
                }

                //For the right side of the pipelines
                double testValue2 = Math.Abs(Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY())
                - pipeDiameter * 0.5 * Math.Abs(crossBeamCalcSetup.PipeRightInnerMarkerDistance));


                // The right side uses the right inner distance in the same way, and the smallest
                // score on each side wins.
                bool firstCheckRight = testValue2 < sizeValueRigth;
                bool secondCheckRight = i < Index;

                if (firstCheckRight && secondCheckRight)
                {
                    sizeValueRigth = testValue2;
                    RightIndexFound = i;
                }

            }
            // Both indexes must be above 0, so a match at index 0 counts as none. The higher index
            // becomes the right marker and the lower the left, whatever side produced it.
            if (centerPolynom.m_polynomialValues.Count > 0 && RightIndexFound > 0 && LeftIndexFound > 0)
            {
                CrossBeamInfo.InnerRightSeabedMarker.DataPosition = centerPolynom.m_polynomialValues[Math.Max(LeftIndexFound, RightIndexFound)];
                CrossBeamInfo.InnerLeftSeabedMarker.DataPosition = centerPolynom.m_polynomialValues[Math.Min(LeftIndexFound, RightIndexFound)];
            }

            return CrossBeamInfo;
        }
        /// <summary>
        /// finds the position of the seabed markers
        /// </summary>
        /// <param name="leftPolynom"></param>
        /// <param name="rightPolynom"></param>
        /// <param name="RightMarkerPos"></param>
        /// <param name="LeftMarkerPos"></param>
        /// <param name="LeftPosition"></param>
        /// <param name="RightPosition"></param>
        private static void FindSeabedMarkersPosition(Polynom leftPolynom, Polynom rightPolynom, EVector3D RightMarkerPos,
            EVector3D LeftMarkerPos, out EVector3D LeftPosition, out EVector3D RightPosition)
        {
            // For each curve keeps the sample nearest its expected position in XY. Ties keep the
            // earlier sample.
            double sizeValueLeft = double.MaxValue;
            int LeftIndexFound = -1;
            LeftPosition = new EVector3D();
            RightPosition = new EVector3D();

            for (int i = 0; i < leftPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((leftPolynom.m_polynomialValues[i] - LeftMarkerPos).lenXY()) < sizeValueLeft)
                {
                    LeftIndexFound = i;
                    sizeValueLeft = Math.Abs((leftPolynom.m_polynomialValues[i] - LeftMarkerPos).lenXY());
                }
            }

            // An empty curve leaves the zero vector, which SetTrenchPositionValue then treats as
            // not found.
            if (leftPolynom.m_polynomialValues.Count > 0)
            {
                LeftPosition = leftPolynom.m_polynomialValues[LeftIndexFound];
            }

            double sizeValueRigth = double.MaxValue;
            int RightIndexFound = -1;

            for (int i = 0; i < rightPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((rightPolynom.m_polynomialValues[i] - RightMarkerPos).lenXY()) < sizeValueRigth)
                {
                    RightIndexFound = i;
                    sizeValueRigth = Math.Abs((rightPolynom.m_polynomialValues[i] - RightMarkerPos).lenXY());
                }
            }

            // The right curve is handled the same way around RightMarkerPos.
            if (rightPolynom.m_polynomialValues.Count > 0)
            {
                RightPosition = rightPolynom.m_polynomialValues[RightIndexFound];
            }
        }

        /// <summary>
        /// Collects the inner points on each side of the index and projects them onto the scan plane
        /// </summary>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <param name="PointList3D"></param>
        /// <param name="closestPoint"></param>
        /// <param name="index"></param>
        /// <param name="crossBeamCalcSetup"></param>
        /// <param name="pipeDiameter"></param>
        /// <param name="projleftPoints"></param>
        /// <param name="projrightPoints"></param>
        /// <param name="scanPlane"></param>
        private static void FindLeftRightInnerPoints(CrossBeamCalculationSetup crossBeamCalculationSetup, List<EVector3D> PointList3D, EVector3D closestPoint,
                                    int index, CrossBeamCalculationSetup crossBeamCalcSetup, double pipeDiameter
            , List<EVector3D> projleftPoints, List<EVector3D> projrightPoints, EPlane scanPlane)
        {
            // Splits the points by index: those after index go left and those at or before it go
            // right.
            List<EVector3D> innerLeftSidePoints = new List<EVector3D>();
            List<EVector3D> innerRightSidePoints = new List<EVector3D>();


            for (int i = 0; i < PointList3D.Count; i++)
            {
                double lenxy = (PointList3D[i] - closestPoint).lenXY();

                if (i > index)
                {
                    // With UseSidePolynomialsForInnerMarkers, keeps only points whose XY distance
                    // from the pipe point lies within the inner interval times 100 of the inner
                    // distance times 100. For distance 0.5 and interval 0.2, that is 30 to 70 from
                    // the pipe point.
                    if (crossBeamCalcSetup.UseSidePolynomialsForInnerMarkers)
                    {
                        if (Math.Abs(lenxy - Math.Abs(crossBeamCalculationSetup.PipeLeftInnerMarkerDistance * 100))
                            < crossBeamCalculationSetup.PipeLeftInnerInterval * 100)
                        {
                            innerLeftSidePoints.Add(PointList3D[i]);
                        }
                    }
                    else
                    {
                        // Without side polynomials, every point on this side is kept.
                        innerLeftSidePoints.Add(PointList3D[i]);
                    }
                }
                else
                {
                    if (crossBeamCalcSetup.UseSidePolynomialsForInnerMarkers)
                    {
                        if (Math.Abs(lenxy - Math.Abs(crossBeamCalculationSetup.PipeRightInnerMarkerDistance * 100))
                            < crossBeamCalculationSetup.PipeRightInnerInterval * 100)
                        {
                            innerRightSidePoints.Add(PointList3D[i]);
                        }
                    }
                    else
                    {
                        innerRightSidePoints.Add(PointList3D[i]);
                    }
                }
            }

            // Appends the projected points to the caller's lists, so those lists should arrive
            // empty to hold only this call's points.
            for (int i = 0; i < innerLeftSidePoints.Count; i++)
            {
                projleftPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(innerLeftSidePoints[i]));
            }

            for (int i = 0; i < innerRightSidePoints.Count; i++)
            {
                projrightPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(innerRightSidePoints[i]));
            }
        }
        /// <summary>
        /// Collects the outer and inner side points around the pipe and projects them onto the scan plane.
        /// Returns the projected points that were rejected as lying on the pipe.
        /// </summary>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <param name="PointList3D"></param>
        /// <param name="closestPoint"></param>
        /// <param name="index"></param>
        /// <param name="crossBeamCalcSetup"></param>
        /// <param name="pipeDiameter"></param>
        /// <param name="projleftOuterPoints"></param>
        /// <param name="projrightOuterPoints"></param>
        /// <param name="projleftInnerPoints"></param>
        /// <param name="projrightInnerPoints"></param>
        /// <param name="scanPlane"></param>
        /// <returns></returns>
        private static List<EVector3D> FindLeftRightCenterPoints(CrossBeamCalculationSetup crossBeamCalculationSetup, List<EVector3D> PointList3D, EVector3D closestPoint,
                                    int index, CrossBeamCalculationSetup crossBeamCalcSetup, double pipeDiameter
            , List<EVector3D> projleftOuterPoints, List<EVector3D> projrightOuterPoints,
            List<EVector3D> projleftInnerPoints, List<EVector3D> projrightInnerPoints, EPlane scanPlane, EVector3D LeftOuterPointPlace = null
            , EVector3D RightOuterPointPlace = null)
        {
            // Sorts the points into four zones around the pipe point (left and right, outer and
            // inner) and rejects points that sit on the pipe. All results are projected onto the
            // scan plane. The four zone lists are filled through the caller's lists, and the
            // projected rejected points are returned.
            List<EVector3D> leftOuterSidePoints = new List<EVector3D>();
            List<EVector3D> rightOuterSidePoints = new List<EVector3D>();
            List<EVector3D> leftInnerSidePoints = new List<EVector3D>();
            List<EVector3D> rightInnerSidePoints = new List<EVector3D>();


            // Lateral direction in the scan plane, built the same way as in the calling routines.
            EVector3D ortogonalVector = new EVector3D(scanPlane.m_N.y, -scanPlane.m_N.x, 0.0f);


            // Outer positions given by the caller override the computed ones. The trench
            // polynomial mode passes the lowest point found on each side.
            if (ReferenceEquals(LeftOuterPointPlace, null))
            {
                LeftOuterPointPlace = closestPoint + ortogonalVector * crossBeamCalculationSetup.PipeLeftOuterMarkerDistance * 100;
            }


            // Inner positions use PipeRadiusFromProject rather than the measured diameter. They
            // sit at the inner distance times the project radius times 100 from the pipe point, so
            // 0.5 with radius 0.3 gives 15.
            EVector3D LeftInnerPointPlace = closestPoint + ortogonalVector * (crossBeamCalculationSetup.PipeLeftInnerMarkerDistance)
                    * crossBeamCalculationSetup.PipeRadiusFromProject * 100;

            if (ReferenceEquals(RightOuterPointPlace, null))
            {
                RightOuterPointPlace = closestPoint + ortogonalVector * crossBeamCalculationSetup.PipeRightOuterMarkerDistance * 100;
            }


            EVector3D RightInnerPointPlace = closestPoint + ortogonalVector * (crossBeamCalculationSetup.PipeRightInnerMarkerDistance)
                    * crossBeamCalculationSetup.PipeRadiusFromProject * 100;

            List<EVector3D> filterList = new List<EVector3D>();

            for (int i = 0; i < PointList3D.Count; i++)
            {
                // dist is measured from a centre half a diameter above the pipe point in z. A pipe
                // point at z 0 with diameter 40 puts that centre at z 20.
                double dist = new EVector3D(PointList3D[i].x - closestPoint.x, PointList3D[i].y - closestPoint.y,
                    PointList3D[i].z - closestPoint.z - (0.5 * pipeDiameter)).len();
                // The rejection radius is the diameter scaled by PipeDiameterTreshhold. A
                // threshold of 0.6 on diameter 40 gives 24.
                double diameter = pipeDiameter * crossBeamCalcSetup.PipeDiameterTreshhold;

                // A point is rejected only when it is inside that radius and also below the pipe
                // point's z. Every other point counts as aboveCenterLineAndNotTheSame.
                bool aboveCenterLineAndNotTheSame = !(dist < diameter) || !(PointList3D[i].z < closestPoint.z);
                //Filter
                if (!aboveCenterLineAndNotTheSame)
                {
                    filterList.Add(PointList3D[i]);
                }

                // With UseSidePolynomialsForInnerMarkers, each zone is an XY disc of half its
                // interval times 100 around its expected position, rejected points are skipped,
                // and overlapping zones can share a point. Without it, every point goes into both
                // outer lists and the inner lists stay empty.
                if (crossBeamCalcSetup.UseSidePolynomialsForInnerMarkers)
                {
                    if (aboveCenterLineAndNotTheSame && (PointList3D[i] - LeftOuterPointPlace).lenXY() < crossBeamCalculationSetup.PipeLeftOuterInterval * 100 * 0.5)
                    {
                        leftOuterSidePoints.Add(PointList3D[i]);
                    }

                    if (aboveCenterLineAndNotTheSame && (PointList3D[i] - LeftInnerPointPlace).lenXY() < crossBeamCalculationSetup.PipeLeftInnerInterval * 100 * 0.5)
                    {
                        leftInnerSidePoints.Add(PointList3D[i]);
                    }
                }
                else
                {
                    leftOuterSidePoints.Add(PointList3D[i]);
                }

                if (crossBeamCalcSetup.UseSidePolynomialsForInnerMarkers)
                {
                    if (aboveCenterLineAndNotTheSame && (PointList3D[i] - RightOuterPointPlace).lenXY() < crossBeamCalculationSetup.PipeRightOuterInterval * 100 * 0.5)
                    {
                        rightOuterSidePoints.Add(PointList3D[i]);
                    }

                    if (aboveCenterLineAndNotTheSame && (PointList3D[i] - RightInnerPointPlace).lenXY() < crossBeamCalculationSetup.PipeRightInnerInterval * 100 * 0.5)
                    {
                        rightInnerSidePoints.Add(PointList3D[i]);
                    }
                }
                else
                {
                    rightOuterSidePoints.Add(PointList3D[i]);
                }
            }
            // The rejected points are reported whatever the side mode is.
            List<EVector3D> rejectedInside = filterList;

            // All four zone lists are appended to the caller's lists after projection, in profile
            // order.
            for (int i = 0; i < leftOuterSidePoints.Count; i++)
            {
                projleftOuterPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(leftOuterSidePoints[i]));
            }

            for (int i = 0; i < rightOuterSidePoints.Count; i++)
            {
                projrightOuterPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(rightOuterSidePoints[i]));
            }

            for (int i = 0; i < leftInnerSidePoints.Count; i++)
            {
                projleftInnerPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(leftInnerSidePoints[i]));
            }

            for (int i = 0; i < rightInnerSidePoints.Count; i++)
            {
                projrightInnerPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(rightInnerSidePoints[i]));
            }

            // Rejected points are projected like the others before being returned.
            List<EVector3D> projectedFilterSideProints = new List<EVector3D>();
            for (int i = 0; i < rejectedInside.Count; i++)
            {
                projectedFilterSideProints.Add(scanPlane.OrtogonalProjectionOntoPlane(rejectedInside[i]));
            }

            return projectedFilterSideProints;
        }
        /// <summary>
        /// finds the closest point in 3D to one of the pipe surfaces 
        /// or estimated pipesurface
        /// </summary>
        /// <param name="PointList3D"></param>
        /// <param name="closestPoint"></param>
        /// <param name="closestdataPoint"></param>
        private static int FindClosestDataPoint(List<EVector3D> PointList3D, EVector3D closestPoint, ref EVector3D closestdataPoint)
        {
            // Returns the index of the nearest point in XY and writes that point to
            // closestdataPoint, ignoring z. An empty list returns -1 and leaves closestdataPoint
            // as passed.
            double sizeValue = double.MaxValue;
            int Index = -1;
            for (int i = 0; i < PointList3D.Count; i++)
            {
                if ((PointList3D[i] - closestPoint).lenXY() < sizeValue)
                {
                    sizeValue = (PointList3D[i] - closestPoint).lenXY();
                    closestdataPoint = PointList3D[i];
                    Index = i;
                }
            }
            return Index;
        }
        /// <summary>
        /// Find the closest PIPE point based on the pipes closeness to the scan plane. 
        /// </summary>
        /// <param name="scanPlane"></param>
        /// <param name="PointList3D"></param>
        /// <param name="closestPoint"></param>
        /// <param name="pipeDiameter"></param>
        /// <returns></returns>
        private static EVector3D FindClosestPipeIntersectionPoint(EPlane scanPlane, List<EVector3D> PointList3D, EVector3D closestPoint, ref double pipeDiameter)
        {

            // Starts as an empty list, so if the lookup inside the delegate does not fill it, the
            // no-pipes branch below returns closestPoint.
            List<EPipeLine> pipes = new List<EPipeLine>();

            //We put it in invoke, if not it will run this seperate. 
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
            {

                pipes = GlobalSingleton.DataModel.getSelectables<EPipeLine>();
            }));



            // A null pipe list returns the zero vector, which callers treat as no pipe found.
            if (pipes == null)
            {
                return new EVector3D();
            }

            // Every vertex of every pipe is checked for the smallest perpendicular distance to the
            // scan plane, that is the vertex minus its own projection. Ties keep the first vertex
            // found.
            double closesIntersectionDist = double.MaxValue;

            int pipeIndex = 0;
            int pointIndex = 0;

            // With no pipes the passed closestPoint comes back, which callers pass in as the zero
            // vector.
            if (pipes.Count == 0) return closestPoint;

            for (int k = 0; k < pipes.Count; k++)
            {
                for (int i = 0; i < pipes[k].m_vPoints_cm.Count; i++)
                {

                    #region ImplementationForPhysicalScanPlane
                    
                    double dist = (scanPlane.OrtogonalProjectionOntoPlane(pipes[k].m_vPoints_cm[i]) - pipes[k].m_vPoints_cm[i]).len();

                    #endregion ImplementationForPhysicalScanPlane



                    if (dist < closesIntersectionDist)
                    {
                        pipeIndex = k;
                        pointIndex = i;
                        closesIntersectionDist = dist;

                    }
                }
            }

            // A chosen pipe without vertices only happens when no vertex was examined and
            // pipeIndex stayed 0, and then the zero vector is returned.
            if (pipes[pipeIndex].m_vPoints_cm.Count == 0)
                return new EVector3D();

           

            // The result is the chosen vertex projected onto the plane. pipeDiameter is set only
            // here, from the same pipe at that vertex index, and keeps its value on every early
            // return.
            closestPoint = scanPlane.OrtogonalProjectionOntoPlane(pipes[pipeIndex].m_vPoints_cm[pointIndex]);
            pipeDiameter = pipes[pipeIndex].getPipeDiameterAt_cm(pointIndex);

            return closestPoint;
        }
        /// <summary>
        /// Thins the list out to about the given number of points by taking every n-th point
        /// </summary>
        /// <param name="points"></param>
        /// <param name="numberOfPoints"></param>
        /// <returns></returns>
        private List<EVector3D> ThinOutList(List<EVector3D> points, int numberOfPoints)
        {
            // Lists shorter than twice the target come back as the same list object.
            if (points.Count < 2 * numberOfPoints) return points;

            // Integer division sets the stride. 1000 points with a target of 200 keep every 5th
            // point, giving 200, while 450 points keep every 2nd, giving 225.
            int steps = points.Count / numberOfPoints;


            List<EVector3D> newList = new List<EVector3D>();

            for (int i = 0; i < points.Count;)
            {
                newList.Add(points[i]);
                i += steps;
            }

            return newList;

        }

        //Trenchmethod for finding based on pipe
        public CrossBeamInformation CalculateTrenchFromPipe(EPlane scanPlane, List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            // Places trench top and bottom markers around a centre chosen by TrenchCenterType.
            // UsePipe uses the model pipe nearest the plane, UseDataPoints and UsePolynomial use
            // the data point with the largest z, and UseLargePolynomial hands the whole job to
            // CalculateTrenchFromCenterPolynomial. Trench and seabed-marker display are both
            // switched on.
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();
            CrossBeamInfo.showtrench = true;
            CrossBeamInfo.validResult = true;
            CrossBeamInfo.scanPlane = scanPlane;


            List<EVector3D> dataPoints = new List<EVector3D>(CrossBeamData);
            EVector3D nP = new EVector3D();
            // As in the seabed routine, the data-model normal at the scaled plane point fixes the
            // scan direction and the side of the normal.
            GlobalSingleton.DataModel.GetKpAndNormal(scanPlane.m_P * 0.01, ref nP);
            EVector3D swapDirection = nP.hat();
            // Here the unit normal is passed, which gives the same angle test as passing the raw
            // normal.
            SwapScanDirection(ref dataPoints, swapDirection);

            //if the normale point the wrong way, set it right
            if (scanPlane.m_N.Angle(swapDirection) > 90)
            {
                // Negating the normal also flips the lateral vector below, which decides the left
                // and right sides.
                scanPlane.m_N = scanPlane.m_N * -1;
            }

            CrossBeamCalculationSetup CrossBeamAnalysisSetup = crossBeamCalculationSetup;

            CrossBeamInfo.showSeabedMarkers = true;


            EVector3D closestPoint = new EVector3D();
            double pipeDiameter = 0;
            // Starts at Double.MinValue so that any data point's z beats it in the largest-z
            // search.
            double tmpdepth = Double.MinValue;
            //Finds the closest point to the pipe surfaces, finds closest point from datmodel (this can suffer from confusion, that a point ON the pipe is sent)
            if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePipe)
            {
                // UsePipe takes the plane-nearest vertex of the model pipes and its diameter.
                closestPoint = FindClosestPipeIntersectionPoint(scanPlane, dataPoints, closestPoint, ref pipeDiameter);
            }
            else if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UseDataPoints || crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePolynomial)
            {
                // UseDataPoints and UsePolynomial take the data point with the largest z as the
                // centre, and pipeDiameter stays 0.
                closestPoint = FindLowestPoint(dataPoints, tmpdepth, closestPoint);
            }
            else if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UseLargePolynomial)
            {
                // UseLargePolynomial hands over the whole calculation and returns straight away,
                // so none of the steps below run for it.
                CrossBeamInfo = CalculateTrenchFromCenterPolynomial(scanPlane, crossBeamCalculationSetup, dataPoints, tmpdepth, closestPoint, CrossBeamAnalysisSetup, CrossBeamInfo);
                return CrossBeamInfo;
            }

            List<EVector3D> data = new List<EVector3D>();

            // data keeps the points within half of TrenchInterval times 100 of the centre in XY.
            // An interval of 4 keeps points within 200.
            for (int i = 0; i < dataPoints.Count; i++)
            {
                if ((dataPoints[i] - closestPoint).lenXY() < crossBeamCalculationSetup.TrenchInterval * 100 * 0.5)
                {
                    data.Add(dataPoints[i]);
                }
            }
            // pipeDiameter is cleared before the side-point search, so no point falls inside that
            // search's rejection radius.
            pipeDiameter = 0;
            //Just a fallback in case we dont find ANY pipes, returns in case
            if (closestPoint.Length == 0)
            {
                // A zero-length centre means no pipe, or no data point, was found, so the result
                // is marked invalid.
                CrossBeamInfo.validResult = false;
                return CrossBeamInfo;
            }

            //finds the index in the data from the found closest point
            EVector3D closestdataPoint = new EVector3D();
            // index is the centre's position in the full profile and is used to split sides in the
            // side-point search.
            int index = FindClosestDataPoint(dataPoints, closestPoint, ref closestdataPoint);


            EVector3D smallestRight = new EVector3D();
            EVector3D smallestLeft = new EVector3D();
            EVector3D intersectionPoint = new EVector3D();

            // centerOfLowest is the position within data, the narrowed list, that lies nearest the
            // centre.
            int centerOfLowest = FindClosestDataPoint(data, closestPoint, ref intersectionPoint);


            if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UseDataPoints || crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePolynomial)
            {
                #region SmallestRightLeft
                // Scans the part of data up to and including the centre for its lowest z, stored
                // as smallestRight.
                double minbetLeft = double.MaxValue;
                for (int i = 0; i <= centerOfLowest; i++)
                {
                    if (data[i].z < minbetLeft)
                    {
                        minbetLeft = data[i].z;
                        smallestRight = new EVector3D(data[i].x, data[i].y, data[i].z);
                    }
                }

                minbetLeft = double.MaxValue;
                // Scans from the centre onward for its lowest z, stored as smallestLeft. The
                // centre point belongs to both halves.
                for (int i = centerOfLowest; i < data.Count; i++)
                {
                    if (data[i].z < minbetLeft)
                    {
                        minbetLeft = data[i].z;
                        smallestLeft = new EVector3D(data[i].x, data[i].y, data[i].z);
                    }
                }
                #endregion
            }


            List<EVector3D> pointTakenInLeftans_v3d_proj = new List<EVector3D>();
            List<EVector3D> pointTakenRightans_v3d_proj = new List<EVector3D>();
            List<EVector3D> pointTakenInLeftansInner_v3d_proj = new List<EVector3D>();
            List<EVector3D> pointTakenRightansInner_v3d_proj = new List<EVector3D>();
            var savedLeftInnerMarkerDistance = crossBeamCalculationSetup.PipeLeftInnerMarkerDistance;
            var savedRightInnerMarkerDistance = crossBeamCalculationSetup.PipeRightInnerMarkerDistance;
            if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePolynomial)
            {
                // In polynomial mode the inner marker distances are set to zero. The original
                // values are restored once the bottom marker distances are computed.
                crossBeamCalculationSetup.PipeLeftInnerMarkerDistance = 0;
                crossBeamCalculationSetup.PipeRightInnerMarkerDistance = 0;
            }

            // UsePipe searches the side zones at the default expected positions.
            if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePipe)
            {
                FindLeftRightCenterPoints(crossBeamCalculationSetup, dataPoints, closestPoint,
                index, CrossBeamAnalysisSetup, pipeDiameter, pointTakenInLeftans_v3d_proj, pointTakenRightans_v3d_proj,
                pointTakenInLeftansInner_v3d_proj, pointTakenRightansInner_v3d_proj, scanPlane);
            }
            else if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePolynomial)
            {
                // UsePolynomial centres the outer zones on the two side minima found above. In
                // UseDataPoints mode neither call runs, so all four point lists reach the fits
                // empty.
                FindLeftRightCenterPoints(crossBeamCalculationSetup, dataPoints, closestPoint,
                index, CrossBeamAnalysisSetup, pipeDiameter, pointTakenInLeftans_v3d_proj, pointTakenRightans_v3d_proj,
                pointTakenInLeftansInner_v3d_proj, pointTakenRightansInner_v3d_proj, scanPlane, LeftOuterPointPlace: smallestLeft,
                RightOuterPointPlace: smallestRight);
            }

            // Each zone gets its own curve with the degree the setup gives for that zone.
            Polynom polynomialLeftOuterSide = new Polynom(pointTakenInLeftans_v3d_proj, crossBeamCalculationSetup.PipeLeftOuterPolynomialDegree, 0.1, false, .5);
            Polynom polynomialRightOuterSide = new Polynom(pointTakenRightans_v3d_proj, crossBeamCalculationSetup.PipeRightOuterPolynomialDegree, 0.1, false, .5);
            Polynom polynomialLeftInnerSide = new Polynom(pointTakenInLeftansInner_v3d_proj, crossBeamCalculationSetup.PipeLeftInnerPolynomialDegree, 0.1, false, .5);
            Polynom polynomialRightInnerSide = new Polynom(pointTakenRightansInner_v3d_proj, crossBeamCalculationSetup.PipeRightInnerPolynomialDegree, 0.1, false, .5);



            #region TopMarkerCalculation
            EVector3D LeftPosOuter = new EVector3D();
            EVector3D RightPosOuter = new EVector3D();
            EVector3D ortogonalVector = new EVector3D(scanPlane.m_N.y, -scanPlane.m_N.x, 0.0f);
            // Expected top positions are the centre moved by the outer marker distances times 100
            // along the lateral vector. A negative distance moves to the other side.
            EVector3D expectedOuterMarkerLeftPos = closestPoint + ortogonalVector * crossBeamCalculationSetup.PipeLeftOuterMarkerDistance * 100;
            EVector3D expectedOuterMarkerRightPos = closestPoint + ortogonalVector * crossBeamCalculationSetup.PipeRightOuterMarkerDistance * 100;

            // Top markers come from the curve points nearest the expected positions, falling back
            // to the nearest data point.
            FindSeabedMarkersPosition(polynomialLeftOuterSide, polynomialRightOuterSide, expectedOuterMarkerRightPos, expectedOuterMarkerLeftPos, out LeftPosOuter, out RightPosOuter);
            SetTrenchPositionValue(ref CrossBeamInfo.TrenchLeftTopMarker, scanPlane, LeftPosOuter, dataPoints, expectedOuterMarkerLeftPos);
            SetTrenchPositionValue(ref CrossBeamInfo.TrenchRightTopMarker, scanPlane, RightPosOuter, dataPoints, expectedOuterMarkerRightPos);



            if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UseDataPoints)
            {
                // UseDataPoints overrides the top markers with the side minima projected onto the
                // plane: smallestLeft for the left marker and smallestRight for the right.
                CrossBeamInfo.TrenchLeftTopMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(smallestLeft);
                CrossBeamInfo.TrenchRightTopMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(smallestRight);
            }
            else if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePolynomial)
            {
                // UsePolynomial overrides the top markers with the lowest sample of each outer
                // curve. An empty curve gives the zero vector projected onto the plane.
                EVector3D lowestP = new EVector3D();
                double dep = Double.MaxValue;
                for (int i = 0; i < polynomialLeftOuterSide.m_polynomialValues.Count; i++)
                {
                    if (polynomialLeftOuterSide.m_polynomialValues[i].z < dep)
                    {
                        dep = polynomialLeftOuterSide.m_polynomialValues[i].z;
                        lowestP = polynomialLeftOuterSide.m_polynomialValues[i];
                    }
                }
                EVector3D secLowestP = new EVector3D();
                dep = Double.MaxValue;
                for (int i = 0; i < polynomialRightOuterSide.m_polynomialValues.Count; i++)
                {
                    if (polynomialRightOuterSide.m_polynomialValues[i].z < dep)
                    {
                        dep = polynomialRightOuterSide.m_polynomialValues[i].z;
                        secLowestP = polynomialRightOuterSide.m_polynomialValues[i];
                    }
                }
                CrossBeamInfo.TrenchLeftTopMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(lowestP);
                CrossBeamInfo.TrenchRightTopMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(secLowestP);
            }
            #endregion TopMarkerCalculation

            

            #region BottomMarkerCalculation
            // In UsePolynomial mode the distances are still zero here, so both expected inner
            // positions fall on the centre. In UsePipe mode they lie at the inner distance times
            // PipeRadiusFromProject from the centre, and the left distance feeds innerRightPer.
            double innerRightPer = (crossBeamCalculationSetup.PipeLeftInnerMarkerDistance)
                    * crossBeamCalculationSetup.PipeRadiusFromProject;
            double innerLeftPer = (crossBeamCalculationSetup.PipeRightInnerMarkerDistance)
                    * crossBeamCalculationSetup.PipeRadiusFromProject;
            // The saved distances are restored straight after use, so the shared setup leaves this
            // method with its original values.
            crossBeamCalculationSetup.PipeLeftInnerMarkerDistance = savedLeftInnerMarkerDistance;
            crossBeamCalculationSetup.PipeRightInnerMarkerDistance = savedRightInnerMarkerDistance;

            // Scaled by 100, so 0.5 times a project radius of 0.3 gives 15.
            EVector3D expectedInnerMarkerRightPos = closestPoint + ortogonalVector * innerRightPer * 100;
            EVector3D expectedInnerMarkerLeftPos = closestPoint + ortogonalVector * innerLeftPer * 100;


            EVector3D LeftPos = new EVector3D();
            EVector3D RightPos = new EVector3D();
            // expectedInnerMarkerLeftPos goes into the RightMarkerPos slot and
            // expectedInnerMarkerRightPos into LeftMarkerPos, so each inner curve is searched near
            // the position built from the other side's distance.
            FindSeabedMarkersPosition(polynomialLeftInnerSide, polynomialRightInnerSide, expectedInnerMarkerLeftPos, expectedInnerMarkerRightPos, out LeftPos, out RightPos);

            // The fallback for each bottom marker uses the same expected position that its curve
            // was searched around.
            SetTrenchPositionValue(ref CrossBeamInfo.TrenchLeftBottomMarker, scanPlane, LeftPos, dataPoints, expectedInnerMarkerRightPos);
            SetTrenchPositionValue(ref CrossBeamInfo.TrenchRightBottomMarker, scanPlane, RightPos, dataPoints, expectedInnerMarkerLeftPos);


            if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UseDataPoints)
            {
                // UseDataPoints puts both bottom markers on the centre point, projected onto the
                // plane.
                CrossBeamInfo.TrenchLeftBottomMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(closestPoint);
                CrossBeamInfo.TrenchRightBottomMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(closestPoint);
            }

            else if (crossBeamCalculationSetup.TrenchCenterType == CrossBeamCalculationSetup.TrenchFind.UsePolynomial)
            {
                // UsePolynomial takes the highest sample of each inner curve as the bottom marker.
                EVector3D highestP = new EVector3D();
                double hgt = Double.MinValue;
                for (int i = 0; i < polynomialLeftInnerSide.m_polynomialValues.Count; i++)
                {
                    if (polynomialLeftInnerSide.m_polynomialValues[i].z > hgt)
                    {
                        hgt = polynomialLeftInnerSide.m_polynomialValues[i].z;
                        highestP = polynomialLeftInnerSide.m_polynomialValues[i];
                    }
                }

                EVector3D secHighestP = new EVector3D();
                hgt = Double.MinValue;
                for (int i = 0; i < polynomialRightInnerSide.m_polynomialValues.Count; i++)
                {
                    if (polynomialRightInnerSide.m_polynomialValues[i].z > hgt)
                    {
                        hgt = polynomialRightInnerSide.m_polynomialValues[i].z;
                        secHighestP = polynomialRightInnerSide.m_polynomialValues[i];
                    }
                }

                CrossBeamInfo.TrenchLeftBottomMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(highestP);
                CrossBeamInfo.TrenchRightBottomMarker.DataPosition = scanPlane.OrtogonalProjectionOntoPlane(secHighestP);
            }
            #endregion BottomMarkerCalculation

            
            
            #region LeftRightPolynomial
            // All four zone curves are returned with the markers.
            CrossBeamInfo.LeftSidePolynomial.DataPointList = polynomialLeftOuterSide.m_polynomialValues;
            CrossBeamInfo.RightSidePolynomial.DataPointList = polynomialRightOuterSide.m_polynomialValues;
            CrossBeamInfo.LeftSideInnerPolynomial.DataPointList = polynomialLeftInnerSide.m_polynomialValues;
            CrossBeamInfo.RightSideInnerPolynomial.DataPointList = polynomialRightInnerSide.m_polynomialValues;
            #endregion LeftRightPolynomial

            return CrossBeamInfo;
        }

        /// <summary>
        /// finds the Trench markers based on a center polynomial 
        /// </summary>
        /// <param name="scanPlane"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <param name="PointList3D"></param>
        /// <param name="maximumDepth"></param>
        /// <param name="closestPoint"></param>
        /// <param name="crossBeamCalcSetup"></param>
        /// <param name="CrossBeamInfo"></param>
        /// <returns></returns>
        private CrossBeamInformation CalculateTrenchFromCenterPolynomial(EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup,
            List<EVector3D> PointList3D, double maximumDepth, EVector3D closestPoint, CrossBeamCalculationSetup crossBeamCalcSetup,
            CrossBeamInformation CrossBeamInfo)
        {

            // Keeps a projected copy of every point for the curve fit, while the centre search
            // below uses the unprojected points.
            List<EVector3D> centerProjPointList = new List<EVector3D>();
            for (int i = 0; i < PointList3D.Count; i++)
            {

                centerProjPointList.Add(scanPlane.OrtogonalProjectionOntoPlane(PointList3D[i]));

            }
            // The centre is the unprojected point with the largest z above maximumDepth, which the
            // caller passes as Double.MinValue.
            for (int i = 0; i < PointList3D.Count; i++)
            {
                if (PointList3D[i].z > maximumDepth)
                {
                    closestPoint = PointList3D[i];
                    maximumDepth = PointList3D[i].z;
                }

            }

            EVector3D closestdataPoint = new EVector3D();
            // index is the centre's position in the profile. It decides which minima count as left
            // and which as right.
            int index = FindClosestDataPoint(PointList3D, closestPoint, ref closestdataPoint);

            List<EVector3D> data = new List<EVector3D>();


            // Keeps projected points within TrenchInterval times 100 of the centre in XY. This is
            // the full interval, not the half used in CalculateTrenchFromPipe.
            for (int i = 0; i < centerProjPointList.Count; i++)
            {
                if ((centerProjPointList[i] - closestPoint).lenXY() < crossBeamCalcSetup.TrenchInterval * 100)
                {
                    data.Add(centerProjPointList[i]);
                }
            }

            EVector3D ortogonalVector = new EVector3D(scanPlane.m_N.y, -scanPlane.m_N.x, 0.0f);
            // tmpP is the centre moved 100 along the lateral vector.
            EVector3D tmpP = closestPoint + ortogonalVector * 100f;
            EVector3D GradientA = new EVector3D();
            if (data.Count > 0)
                GradientA = (data[data.Count - 1] - data[0]);
            // Reverses data when the angle between tmpP and the first-to-last span of data is
            // under 45 degrees. With empty data the span stays the zero vector.
            if (Math.Abs(tmpP.Angle(GradientA)) < 45) data.Reverse();
            // One curve of TrenchPolynomialDegree is fitted over the whole trench.
            Polynom centerPolynom = new Polynom(data, crossBeamCalculationSetup.TrenchPolynomialDegree, 1, false, .5);

            // Only the displayed copy is thinned to about 200 samples. The marker search uses the
            // full curve.
            CrossBeamInfo.CenterPolynomial.DataPointList = ThinOutList(centerPolynom.m_polynomialValues, 200);

            List<EVector3D> leftSidePoints = new List<EVector3D>();
            List<EVector3D> rightSidePoints = new List<EVector3D>();
            EVector3D leftTopMarker = new EVector3D();
            EVector3D rightTopMarker = new EVector3D();
            // Top markers are taken from the curve's minima on either side of the centre index.
            FindTrenchMarkersFromMinMax(centerPolynom, centerProjPointList, index, closestPoint, crossBeamCalculationSetup.PipeLeftOuterInterval, crossBeamCalculationSetup.PipeRightOuterInterval, ref leftSidePoints, ref rightSidePoints, ref leftTopMarker, ref rightTopMarker);

            CrossBeamInfo.TrenchLeftTopMarker.DataPosition = leftTopMarker;

            CrossBeamInfo.TrenchRightTopMarker.DataPosition = rightTopMarker;

            EVector3D lowestP = new EVector3D();

            if (centerPolynom.m_polynomialValues.Count > 0)
            {

                // Both bottom markers take the middle sample of the centre curve, for example
                // index 50 of 101 samples.
                lowestP = centerPolynom.m_polynomialValues[(int)(centerPolynom.m_polynomialValues.Count * 0.5)];
            }
            CrossBeamInfo.TrenchLeftBottomMarker.DataPosition = lowestP;
            CrossBeamInfo.TrenchRightBottomMarker.DataPosition = lowestP;
            return CrossBeamInfo;
        }




        /// <summary>
        /// Returns the point with the largest z above maximumDepth, or closestPoint unchanged if
        /// none exceeds it. Ties keep the earlier point.
        /// </summary>
        private static EVector3D FindLowestPoint(List<EVector3D> PointList3D, double maximumDepth, EVector3D closestPoint)
        {
            for (int i = 0; i < PointList3D.Count; i++)
            {
                if (PointList3D[i].z > maximumDepth)
                {
                    closestPoint = PointList3D[i];
                    maximumDepth = PointList3D[i].z;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Finds the curve index nearest the centre. Then, for each side, it finds the curve point
        /// whose XY distance from the centre best matches the absolute inner distance times 100.
        /// The sign of PipeLeftInnerMarkerDistance alone decides which side of the centre index
        /// each search uses, for both searches.
        /// </summary>
        private static void TrenchLeftRightInnerPolynomial(ref CrossBeamInformation CrossBeamInfo, Polynom centerPolynom, EVector3D closestPoint, CrossBeamCalculationSetup crossBeamCalcSetup)
        {
            double sizeValue = double.MaxValue;
            int Index = -1;
            for (int i = 0; i < centerPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY()) < sizeValue)
                {
                    Index = i;
                    sizeValue = Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY());
                }
            }

            int LeftIndexFound = -1;
            int RightIndexFound = -1;
            double sizeValueLeft = double.MaxValue;
            double sizeValueRigth = double.MaxValue;


            for (int i = 0; i < centerPolynom.m_polynomialValues.Count; i++)
            {
                double testValue = Math.Abs(Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY()) - Math.Abs(crossBeamCalcSetup.PipeLeftInnerMarkerDistance * 100));
                bool firstCheckLeft = testValue < sizeValueLeft;
                bool secondCheckLeft = false;
                if (crossBeamCalcSetup.PipeLeftInnerMarkerDistance > 0)
                {
                    secondCheckLeft = i > Index;
                }
                else
                {
                    secondCheckLeft = i < Index;
                }

                if (firstCheckLeft && secondCheckLeft)
                {
                    sizeValueLeft = testValue;
                    // The match for the left distance is stored in RightIndexFound and later
                    // becomes the right bottom marker.
                    RightIndexFound = i;
                }


                double testValue2 = Math.Abs((Math.Abs((centerPolynom.m_polynomialValues[i] - closestPoint).lenXY()) - Math.Abs(crossBeamCalcSetup.PipeRightInnerMarkerDistance * 100)));
                bool firstCheckRight = testValue2 < sizeValueRigth;
                bool secondCheckRight = false;
                if (crossBeamCalcSetup.PipeLeftInnerMarkerDistance > 0)
                {
                    secondCheckRight = i < Index;
                }
                else
                {
                    secondCheckRight = i > Index;
                }
                if (firstCheckRight && secondCheckRight)
                {
                    sizeValueRigth = testValue2;
                    LeftIndexFound = i;
                }
            }
            // Writes both markers only when both indexes are above 0, so a match at index 0 leaves
            // the markers unchanged.
            if (centerPolynom.m_polynomialValues.Count > 0 && LeftIndexFound > 0 && RightIndexFound > 0)
            {
                CrossBeamInfo.TrenchRightBottomMarker.DataPosition = centerPolynom.m_polynomialValues[RightIndexFound];
                CrossBeamInfo.TrenchLeftBottomMarker.DataPosition = centerPolynom.m_polynomialValues[LeftIndexFound];
            }


        }

        /// <summary>
        /// Sets the top markers to the curve points whose XY distance from intersectionPoint is
        /// nearest the absolute outer distances times 100. For distance 2 the target is 200, so
        /// samples at 180 and 230 score 20 and 30 and the first wins.
        /// </summary>
        private static void TrenchLeftRight(ref CrossBeamInformation CrossBeamInfo, CrossBeamCalculationSetup crossBeamCalculationSetup, Polynom leftPolynom, EVector3D intersectionPoint, Polynom rightPolynom)
        {
            double sizeValueLeft = double.MaxValue;
            int LeftIndexFound = -1;
            for (int i = 0; i < leftPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((leftPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeLeftOuterMarkerDistance * 100)) < sizeValueLeft)
                {
                    LeftIndexFound = i;
                    sizeValueLeft = Math.Abs((leftPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeLeftOuterMarkerDistance * 100));
                }
            }

            // An empty curve leaves its marker unchanged.
            if (leftPolynom.m_polynomialValues.Count > 0)
            {
                CrossBeamInfo.TrenchLeftTopMarker.DataPosition = leftPolynom.m_polynomialValues[LeftIndexFound];
            }

            double sizeValueRigth = double.MaxValue;
            int rightIndex = -1;
            for (int i = 0; i < rightPolynom.m_polynomialValues.Count; i++)
            {

                if (Math.Abs(((rightPolynom.m_polynomialValues[i] - intersectionPoint).lenXY()) - Math.Abs(crossBeamCalculationSetup.PipeRightOuterMarkerDistance * 100)) < sizeValueRigth)
                {
                    rightIndex = i;
                    sizeValueRigth = Math.Abs((rightPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeRightOuterMarkerDistance * 100));
                }
            }

            if (rightPolynom.m_polynomialValues.Count > 0)
            {
                CrossBeamInfo.TrenchRightTopMarker.DataPosition = rightPolynom.m_polynomialValues[rightIndex];
            }
        }

        /// <summary>
        /// Same nearest-distance rule as for the top markers, but with the inner distances and
        /// writing the bottom markers.
        /// </summary>
        private static void TrenchInnerLeftRight(ref CrossBeamInformation CrossBeamInfo, CrossBeamCalculationSetup crossBeamCalculationSetup, Polynom leftPolynom, EVector3D intersectionPoint, Polynom rightPolynom)
        {
            double sizeValueLeft = double.MaxValue;
            int LeftIndexFound = -1;
            for (int i = 0; i < leftPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((leftPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeLeftInnerMarkerDistance * 100)) < sizeValueLeft)
                {
                    LeftIndexFound = i;
                    sizeValueLeft = Math.Abs((leftPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeLeftInnerMarkerDistance * 100));
                }
            }

            if (leftPolynom.m_polynomialValues.Count > 0)
            {
                CrossBeamInfo.TrenchLeftBottomMarker.DataPosition = leftPolynom.m_polynomialValues[LeftIndexFound];
            }

            double sizeValueRigth = double.MaxValue;
            int rightIndex = -1;
            for (int i = 0; i < rightPolynom.m_polynomialValues.Count; i++)
            {
                if (Math.Abs((rightPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeRightInnerMarkerDistance * 100)) < sizeValueRigth)
                {
                    rightIndex = i;
                    sizeValueRigth = Math.Abs((rightPolynom.m_polynomialValues[i] - intersectionPoint).lenXY() - Math.Abs(crossBeamCalculationSetup.PipeRightInnerMarkerDistance * 100));
                }
            }

            if (rightPolynom.m_polynomialValues.Count > 0)
            {
                CrossBeamInfo.TrenchRightBottomMarker.DataPosition = rightPolynom.m_polynomialValues[rightIndex];
            }


        }


        /// <summary>
        /// Picks the top markers from the centre curve's minima. Each minimum is mapped to the
        /// index of its nearest data point. Minima above index compete for leftOuter and minima
        /// below it for rightOuter, and the one nearest the centre in XY wins. Finally it collects
        /// the points within each side's interval times 100 of its marker.
        /// </summary>
        private static void FindTrenchMarkersFromMinMax(Polynom centerPolynom, List<EVector3D> PointList3D, int index, EVector3D closestPoint, double leftSideInterval,
            double rightSideInterval, ref List<EVector3D> leftOuterList, ref List<EVector3D> rightOuterList, ref EVector3D leftOuter, ref EVector3D rightOuter)
        {
            double distance1 = double.MaxValue;
            double distance2 = double.MaxValue;
            // Sorting by ascending z only matters for ties: with equal distance to the centre, the
            // lower minimum wins because the test is strict.
            List<EVector3D> minima = new List<EVector3D>(centerPolynom.m_mimimumPoints.OrderBy(x => x.z).ToList());

            for (int i = 0; i < minima.Count; i++)
            {

                EVector3D newEvector = new EVector3D();

                int indexFound = FindClosestDataPoint(PointList3D, minima[i], ref newEvector);

                // A minimum mapping exactly to the centre index is skipped for both sides.
                if (indexFound <= index)
                {
                    continue;
                }
                if ((minima[i] - closestPoint).lenXY() < distance1)
                {
                    leftOuter = minima[i];
                    distance1 = (minima[i] - closestPoint).lenXY();
                }
            }

            // A left marker still at the origin, whether passed in that way or with no candidate,
            // falls back to the last curve sample.
            if ((leftOuter - new EVector3D()).len() < 0.001 && centerPolynom.m_polynomialValues.Count > 0)
            {
                leftOuter = centerPolynom.m_polynomialValues[centerPolynom.m_polynomialValues.Count - 1];
            }

            for (int i = 0; i < minima.Count; i++)
            {
                EVector3D newEvector = new EVector3D();

                int indexFound = FindClosestDataPoint(PointList3D, minima[i], ref newEvector);
                // Right candidates must map to indexes below the centre.
                if (indexFound >= index)
                {
                    continue;
                }


                if ((minima[i] - closestPoint).lenXY() < distance2)
                {
                    rightOuter = minima[i];
                    distance2 = (minima[i] - closestPoint).lenXY();
                }
            }


            // A right marker still at the origin falls back to the first curve sample.
            if ((rightOuter - new EVector3D()).len() < 0.001 && centerPolynom.m_polynomialValues.Count > 0)
            {
                rightOuter = centerPolynom.m_polynomialValues[0];
            }

            // A point can enter both lists when the two zones overlap. The lists are appended to,
            // not cleared.
            for (int i = 0; i < PointList3D.Count; i++)
            {
                if ((leftOuter - PointList3D[i]).lenXY() < (leftSideInterval) * 100)
                {
                    leftOuterList.Add(PointList3D[i]);
                }
                if ((rightOuter - PointList3D[i]).lenXY() < (rightSideInterval) * 100)
                {
                    rightOuterList.Add(PointList3D[i]);
                }
            }


        }




        /// <summary>
        /// Finds a pipe-like feature as the window of height differences with the largest spread,
        /// marks the window ends as inner markers and walks outward for the outer markers. Results
        /// go into the seabed marker fields and the window indexes.
        /// </summary>
        public CrossBeamInformation CalculateSeabedMarkers(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            CrossBeamInfo.validResult = true;


            CrossBeamCalculationSetup CrossBeamAnalysisSetup = crossBeamCalculationSetup;

            CrossBeamInfo.showSeabedMarkers = true;


            // pointSeparationToFindDeltaZ is the index gap for the differences, defaulting to 10
            // when it is zero.
            int numberOfPoints = CrossBeamAnalysisSetup.pointSeparationToFindDeltaZ;
            if (numberOfPoints == 0)
            {
                numberOfPoints = 10;
            }
            List<double> leftRightPipeDeltaZ = new List<double>();


            //Calculates the difference between points
            if (CrossBeamData.Count < 10)
            {
                // Fewer than 10 points returns a valid result whose marker positions keep their
                // defaults.
                return CrossBeamInfo;
            }

            // Each entry is z[i] - z[i+n]. With n 10 and 100 points, i runs from 0 to 88, giving
            // 89 differences.
            for (int i = 0; i < CrossBeamData.Count - numberOfPoints - 1; i++)
            {
                leftRightPipeDeltaZ.Add(CrossBeamData[i].z - CrossBeamData[i + numberOfPoints].z);
            }
            List<double> testDeltaZ = leftRightPipeDeltaZ;

            double highestValue = double.MinValue;
            int startIndex = 0, endIndex = 0;
            EVector3D leftMarkerPoint = new EVector3D(), rightMarkerPoint = new EVector3D();

            List<EVector3D> inLeftMarkerPlacementSeabedPoint = new List<EVector3D>();
            List<EVector3D> inRightMarkerPlacementSeabedPoint = new List<EVector3D>();

            EVector3D leftOuterMarkerPoint = new EVector3D(), rightOuterMarkerPoint = new EVector3D();

            CrossBeamAnalysisSetup = crossBeamCalculationSetup;


            for (int i = 0; i < CrossBeamData.Count - numberOfPoints - 1; i++)
            {
                //Sharpness filter
                int startIndexDataPoints = i;
                // A window spans 2n plus the setup's numberOfPoints differences. With n 10 and
                // numberOfPoints 5 it covers 25, and the loop stops once a window would reach the
                // end of the list.
                int endIndexDataPoints = startIndexDataPoints + 2 * numberOfPoints + CrossBeamAnalysisSetup.numberOfPoints;
                if (endIndexDataPoints >= testDeltaZ.Count)
                {
                    break;
                }

                double Media = 0;
                int totalPoints = 0;
                for (int ii = startIndexDataPoints; ii < endIndexDataPoints; ii++)
                {
                    // Differences larger in magnitude than twice minPipeRadius_cm are left out of
                    // the mean and the spread, so single jumps do not dominate.
                    if (!(Math.Abs(testDeltaZ[ii]) > 2 * (crossBeamCalculationSetup.minPipeRadius_cm)))
                    {
                        Media += testDeltaZ[ii];
                        totalPoints++;
                    }
                }

                Media = Media * 1f / totalPoints;

                double summation = 0;
                for (int ii = startIndexDataPoints; ii < endIndexDataPoints; ii++)
                {
                    if (!(Math.Abs(testDeltaZ[ii]) > 2 * (crossBeamCalculationSetup.minPipeRadius_cm)))
                    {
                        summation += ((testDeltaZ[ii] - Media) * (testDeltaZ[ii] - Media));
                    }
                }

                //Find the largest change in height (Signed)
                double sumSignedFirst = 0;
                for (int ii = startIndexDataPoints; ii < (int)(startIndexDataPoints + 0.5 * (endIndexDataPoints - startIndexDataPoints)); ii++)
                {
                    sumSignedFirst += (testDeltaZ[ii] - Media);
                }

                //Find the largest change in the other direction (Signed)
                double sumSignedLastHalf = 0;
                for (int ii = (int)(startIndexDataPoints + 0.5 * (endIndexDataPoints - startIndexDataPoints)); ii < endIndexDataPoints; ii++)
                {
                    sumSignedLastHalf += (testDeltaZ[ii] - Media);
                }

                // newValue divides the summed squared deviations by the window length minus one,
                // for example 24 for a window of 25, and takes the square root.
                double newValue = Math.Sqrt(1 / (double)((endIndexDataPoints - startIndexDataPoints) - 1) * summation);




                //See if the differences signal is higher than anything we have seen before.
                if (newValue > highestValue)
                {
                    //Set new record of highest value
                    highestValue = newValue;

                    //Set new indexes for where selected marker point should be
                    startIndex = startIndexDataPoints;
                    // Because the comparison is strict, the first window with the top spread is
                    // kept.
                    endIndex = endIndexDataPoints;
                }
            }

            // Windows starting before index 5 or ending within 5 of the end of the difference list
            // are rejected with a default result, whose validResult is false. This includes the
            // case where no window was scored and startIndex stayed 0.
            if (startIndex < 5 || testDeltaZ.Count - endIndex < 5)
            {
                return new CrossBeamInformation();
            }



            #region Extract the points and other relevant data

            // The window ends, counted in the difference list, are used directly as indexes into
            // the profile. This stays in range because the difference list is shorter than the
            // profile.
            leftMarkerPoint = CrossBeamData[startIndex];
            rightMarkerPoint = CrossBeamData[endIndex];
            inLeftMarkerPlacementSeabedPoint.Add(leftMarkerPoint);
            inRightMarkerPlacementSeabedPoint.Add(rightMarkerPoint);

            CrossBeamInfo.InnerLeftSeabedMarker.DataPosition = leftMarkerPoint;
            CrossBeamInfo.InnerRightSeabedMarker.DataPosition = rightMarkerPoint;


            #region CenterOfSelectedPipePoints
            // This index is the midpoint of the selected window.
            CrossBeamInfo.CenterOfSelectedPipePoints = CrossBeamData[(startIndex + endIndex) / 2];
            #endregion //CenterOfSelectedPipePoints

            #region FindOuterMarkers
            //Left side
            for (int i = startIndex; i >= 0; i--)
            {
                // Walks left from the inner marker to the first point more than
                // PipeMarkerSideDistance away in XY. If none is that far, the outer marker stays
                // the zero vector.
                double distToMarker = (leftMarkerPoint - CrossBeamData[i]).lenXY();
                if (distToMarker > crossBeamCalculationSetup.PipeMarkerSideDistance)
                {
                    leftOuterMarkerPoint = CrossBeamData[i];
                    break;
                }
            }

            //Right side
            for (int i = endIndex; i < CrossBeamData.Count; i++)
            {

                // Walks right from the right inner marker in the same way.
                double distToMarker = (rightMarkerPoint - CrossBeamData[i]).lenXY();
                if (distToMarker > crossBeamCalculationSetup.PipeMarkerSideDistance)
                {
                    rightOuterMarkerPoint = CrossBeamData[i];
                    break;
                }

            }

            CrossBeamInfo.OuterLeftSeabedMarker.DataPosition = leftOuterMarkerPoint;
            CrossBeamInfo.OuterRightSeabedMarker.DataPosition = rightOuterMarkerPoint;
            #endregion





            List<EVector3D> DataPointLeft_v3D = new List<EVector3D>();
            List<EVector3D> DataPointRight_v3D = new List<EVector3D>();
            DataPointLeft_v3D.Add(leftOuterMarkerPoint);
            DataPointRight_v3D.Add(rightOuterMarkerPoint);
            // The outer marker points are also stored in PointsToFitCircleFrom and cirkelPoints,
            // and the window ends in startIndexForObject and endIndexForObject.
            CrossBeamInfo.PointsToFitCircleFrom = DataPointLeft_v3D;
            CrossBeamInfo.cirkelPoints = DataPointRight_v3D;
            CrossBeamInfo.startIndexForObject = startIndex;
            CrossBeamInfo.endIndexForObject = endIndex;
            #endregion Extract the points and other relevant data
            return CrossBeamInfo;
        }
        #endregion NewCalculationfunction

        /// <summary>
        /// A supporting function to complete the CalculateCrossBeamInformation function. It filter the points using a ramp function, that emphasize very high and very low data points, this strategy returns good results on clean , almost flat cross-beams. The function returns a list, with one value for every 
        /// point in the given input. 
        /// </summary>
        /// <param name="CrossBeamData1"></param>
        private CrossBeamInformation CalculateHighLowFilter(List<EVector3D> CrossBeamData1, CrossBeamCalculationSetup crossBeamCalculationSetup1)
        {

            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            CrossBeamInfo.validResult = true;


            CrossBeamCalculationSetup CrossBeamAnalysisSetup = crossBeamCalculationSetup1;
            List<EVector3D> CrossBeamData = CrossBeamData1;


            List<double> highLowSignalStrength = new List<double>();

            // With side windows of s points and a centre window of c points, the profile must have
            // at least 2s + c + 6 points. For s 5 and c 10 that is 26.
            if (CrossBeamData.Count - ((2 * CrossBeamAnalysisSetup.sideSupportumberOfPoints) + (CrossBeamAnalysisSetup.centerSupportNumberOfPoints)) - 1 < 5)
            {
                CrossBeamInfo.validResult = false;
                return CrossBeamInfo;
            }

            List<EVector3D> averageMedianValueNumberOfPoints = new List<EVector3D>();


            // The mean z of the whole profile is the base that each score is added to.
            double totalZ = 0;
            for (int i = 0; i < CrossBeamData.Count; i++)
            {
                totalZ += CrossBeamData[i].z;
            }
            totalZ = totalZ / CrossBeamData.Count;

            for (int i = 0; i < CrossBeamData.Count - ((2 * CrossBeamAnalysisSetup.sideSupportumberOfPoints) + (CrossBeamAnalysisSetup.centerSupportNumberOfPoints)) - 1; i++)
            {

                double leftsideMedian = 0;
                double rightsideMedian = 0;
                double centerMedian = 0;
                int medianCounter = 0;

                // The left window covers indexes i to i + s - 1.
                for (int ii = i; ii < i + CrossBeamAnalysisSetup.sideSupportumberOfPoints; ii++)
                {
                    leftsideMedian += CrossBeamData[ii].z;
                    medianCounter++;
                }

                leftsideMedian = leftsideMedian / medianCounter;


                double squ = 0;
                for (int ii = i; ii < i + CrossBeamAnalysisSetup.sideSupportumberOfPoints; ii++)
                {
                    squ += Math.Pow(CrossBeamData[ii].z - leftsideMedian, 2);
                    medianCounter++;
                }

                medianCounter = 0;
                // The centre window starts on the last left-window point, so those two windows
                // share one point. The right window starts right after the centre window ends.
                for (int ii = i + CrossBeamAnalysisSetup.sideSupportumberOfPoints - 1; ii < i + CrossBeamAnalysisSetup.sideSupportumberOfPoints + CrossBeamAnalysisSetup.centerSupportNumberOfPoints - 1; ii++)
                {
                    centerMedian += CrossBeamData[ii].z;
                    medianCounter++;
                }
                centerMedian = centerMedian / medianCounter;

                medianCounter = 0;
                for (int ii = i + CrossBeamAnalysisSetup.sideSupportumberOfPoints + CrossBeamAnalysisSetup.centerSupportNumberOfPoints - 1;
                    ii < i + 2 * CrossBeamAnalysisSetup.sideSupportumberOfPoints + CrossBeamAnalysisSetup.centerSupportNumberOfPoints - 1; ii++)
                {
                    rightsideMedian += CrossBeamData[ii].z;
                    medianCounter++;
                }
                rightsideMedian = rightsideMedian / medianCounter;


                //This calculates the halfway between peck and valleys
                double result = (centerMedian - leftsideMedian) + (centerMedian - rightsideMedian);
                // result is 2 × centre - left - right. Centre 12, left 10 and right 11 give 3.
                highLowSignalStrength.Add(result);


                // Each score is placed at index i + s + c/2. For i 0, s 5 and c 10 that is index
                // 10.
                int indexForCenter = (int)((double)i + (double)CrossBeamAnalysisSetup.sideSupportumberOfPoints + ((double)CrossBeamAnalysisSetup.centerSupportNumberOfPoints * 0.5f));
                EVector3D newCenterValueWithAddedZ2 = new EVector3D(CrossBeamData[indexForCenter]);
                // The placed point keeps its x and y, but its z becomes the profile mean plus the
                // score. These points are what gets fitted.
                newCenterValueWithAddedZ2.z = totalZ + result;



                averageMedianValueNumberOfPoints.Add(newCenterValueWithAddedZ2);
            }

            // The returned result comes entirely from the fit of the score points, so it is marked
            // valid and carries no markers.
            CrossBeamInfo = CalculateOnlyPolynomial(averageMedianValueNumberOfPoints, crossBeamCalculationSetup1);
            return CrossBeamInfo;
        }
        public EVector2D CalculateHighLowFilterNew(List<EVector3D> CrossBeamData1, CrossBeamCalculationSetup crossBeamCalculationSetup1)
        {
            // CrossBeamInfo is local only. Failure is reported to the caller through the (-1, -1)
            // return.
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();

            CrossBeamInfo.validResult = true;


            CrossBeamCalculationSetup CrossBeamAnalysisSetup = crossBeamCalculationSetup1;
            List<EVector3D> CrossBeamData = CrossBeamData1;

            // Both the side and centre windows use numberOfPoints, each defaulting to 10 when
            // zero.
            int supportPoints = CrossBeamAnalysisSetup.numberOfPoints;
            int centerPoints = CrossBeamAnalysisSetup.numberOfPoints;

            if (supportPoints == 0)
            {
                supportPoints = 10;
            }

            if (centerPoints == 0)
            {
                centerPoints = 10;
            }


            // With n points per window, the profile needs at least 3n + 6 points. For n 10 that is
            // 36, and shorter profiles return (-1, -1).
            if ((CrossBeamData.Count - ((2 * supportPoints) + (centerPoints)) - 1) < 5)
            {
                CrossBeamInfo.validResult = false;
                return new EVector2D(-1, -1);
            }



            int centerPointsTrench = centerPoints;
            List<EVector2D> results = new List<EVector2D>();
            List<EVector3D> CrossBeamDataPoints = new List<EVector3D>(CrossBeamData);

            for (int i = 0; i < CrossBeamDataPoints.Count - ((2 * supportPoints) + (centerPoints)) - 1; i++)
            {
                List<double> valueFromSupportPoints1 = new List<double>();
                List<double> valueFromSupportPoints2 = new List<double>();
                List<double> valueFromCenterPoints = new List<double>();

                // Fills three back-to-back windows of n points: left from i, centre from i + n and
                // right from i + 2n.
                for (int ii = 0; ii < supportPoints; ii++)
                {
                    valueFromSupportPoints1.Add(CrossBeamDataPoints[i + ii].z);
                    valueFromCenterPoints.Add(CrossBeamDataPoints[i + ii + supportPoints].z);
                    valueFromSupportPoints2.Add(CrossBeamDataPoints[i + ii + supportPoints + centerPoints].z);
                }

                double foundHigh_Low = findHighLow(valueFromSupportPoints1, valueFromCenterPoints, valueFromSupportPoints2);
                // x is the index of the window centre, for example i 0 and n 10 give 15, and y is
                // the V score.
                EVector2D resultForPoint = new EVector2D((int)(i + supportPoints + centerPoints * 0.5), foundHigh_Low);


                results.Add(resultForPoint);
            }

            // OrderByDescending is stable, so among equal scores the lowest index comes first and
            // is returned.
            List<EVector2D> newSortedList = results.OrderByDescending(x => x.y).ToList();

            if (newSortedList.Count == 0)
            {
                CrossBeamInfo.validResult = false;
                return new EVector2D(-1, -1);
            }
            return newSortedList[0];
        }

        private double findHighLow(List<double> leftsidePoints, List<double> centerPoints, List<double> rightsidePoints)
        {
            // Scores a V shape: positive only when the centre mean is below both side means. The
            // score is the two drops divided by 1 plus both side standard deviations. Means 10, 6
            // and 9 with deviations 1 and 1 score (4 + 3) / 3 ≈ 2.33.
            EStatistics leftAnalyzer = new EStatistics(false);

            leftAnalyzer.AddValue(leftsidePoints);

            double left_Mean = leftAnalyzer.Mean();
            double left_Stdev = leftAnalyzer.Stddev();

            EStatistics centerPointAnalysis = new EStatistics(false);

            centerPointAnalysis.AddValue(centerPoints);

            double center_Mean = centerPointAnalysis.Mean();

            double center_Stdev = centerPointAnalysis.Stddev();

            EStatistics rightPointAnalysis = new EStatistics(false);

            rightPointAnalysis.AddValue(rightsidePoints);

            double right_Mean = rightPointAnalysis.Mean();
            double right_Stdev = rightPointAnalysis.Stddev();

            // A centre mean of exactly 0 or a left deviation of exactly 0 scores 0.
            if (center_Mean == 0 || left_Stdev == 0)
            {
                return 0;
            }

            //Find a V - pattern in the cross beam data

            if (center_Mean < left_Mean && center_Mean < right_Mean)
            {
                double leftDifference = left_Mean - center_Mean;
                double leftSidePucker = right_Mean - center_Mean;

                double met = (leftDifference + leftSidePucker) / (1 + left_Stdev + right_Stdev);

                return met;

            }
            else
            {
                return 0;
            }


        }



        private List<EVector3D> CirclePoints(List<EVector3D> points, double radius)
        {
            // A new Random is made on each call, so repeated calls give different samples.
            var random = new Random();
            List<EVector3D> newPoints = new List<EVector3D>();
            for (int i = 0; i < 300; i++)
            {
                // Picks three indexes at random for each of 300 tries.
                int index1 = random.Next(0, points.Count - 1);
                int index2 = random.Next(0, points.Count - 1);
                int index3 = random.Next(0, points.Count - 1);

                EVector3D A = points[index1];
                EVector3D B = points[index2];
                EVector3D C = points[index3];


                #region ForumulaCircle
                double a = (B - C).len();
                double b = (A - C).len();
                double c = (B - A).len();

                // The circumradius of the triangle is a·b·c / sqrt((a+b+c)(b+c−a)(c+a−b)(a+b−c)).
                // The triple is kept when it lies within 4 of radius. An equilateral triangle with
                // side 10 has circumradius about 5.77.
                if (Math.Abs(((a * b * c) / Math.Sqrt((a + b + c) * (b + c - a) * (c + a - b) * (a + b - c))) - radius) < 4)
                {
                    newPoints.Add(A);
                    newPoints.Add(B);
                    newPoints.Add(C);
                }
                #endregion ForumulaCircle

            }

            // Distinct removes repeated entries as EVector3D equality defines them, because the
            // same point can be drawn in several triples.
            return newPoints.Distinct().ToList();
        }

        #region Calculation Function

        /// <summary>
        /// Finds the largest group of points that lie on a circle with the pipe radius resting on one of the points
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        public List<EVector3D> EstimatePointsOnPipe(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            // A null list or a zero radius returns an empty list.
            if (CrossBeamData == null || crossBeamCalculationSetup.minPipeRadius_cm == 0)
            {
                return new List<EVector3D>();
            }

            double radius = crossBeamCalculationSetup.minPipeRadius_cm;
            List<EVector3D> candidatePoints = CrossBeamData;
            List<EVector3D> bestPoints = new List<EVector3D>();

            // Each point in turn gets a circle of minPipeRadius_cm centred straight above it.
            // Every point whose 3D distance from that centre is within PipeDiameterSelectionZone
            // of the radius is counted. For radius 20 and zone 2, points 18 to 22 away count, and
            // the point itself always does.
            for (int i = 0; i < CrossBeamData.Count; i++)
            {
                List<EVector3D> pointsOnCircle = new List<EVector3D>();
                EVector3D point = CrossBeamData[i];
                EVector3D circleCenter = new EVector3D(point.x, point.y, point.z + radius);

                for (int j = 0; j < candidatePoints.Count; j++)
                {
                    if (Math.Abs((circleCenter - candidatePoints[j]).len() - radius) < crossBeamCalculationSetup.PipeDiameterSelectionZone)
                    {
                        pointsOnCircle.Add(candidatePoints[j]);
                    }
                }

                // The largest set wins, and on equal counts the earlier point's set is kept.
                if (pointsOnCircle.Count > bestPoints.Count)
                {
                    bestPoints = pointsOnCircle;
                }
            }

            return bestPoints;
        }

        /// <summary>
        /// Estimates the pipe points for a small pipe lying in a trench, using the high low filter to find the pipe
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        private List<EVector3D> EstimatePointsSmallPipeInTrench(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            List<EVector3D> pointsAroundPipe = new List<EVector3D>();

            int savedNumberOfPoints = crossBeamCalculationSetup.numberOfPoints;
            // numberOfPoints is swapped for numberOfPointsSmallPipe only for the high-low call and
            // restored right after, so the shared setup comes back unchanged.
            crossBeamCalculationSetup.numberOfPoints = crossBeamCalculationSetup.numberOfPointsSmallPipe;
            EVector2D highLowResult = CalculateHighLowFilterNew(CrossBeamData, crossBeamCalculationSetup);
            crossBeamCalculationSetup.numberOfPoints = savedNumberOfPoints;

            // A negative index means the profile was too short for the filter, so the whole input
            // is returned without circle filtering.
            if ((int)highLowResult.x < 0)
            {
                return CrossBeamData;
            }

            for (int i = 0; i < CrossBeamData.Count; i++)
            {
                // Keeps the points within 1.25 pipe radii in XY of the point with the best V
                // score. Radius 20 gives 25.
                if ((CrossBeamData[i] - CrossBeamData[(int)highLowResult.x]).lenXY() < crossBeamCalculationSetup.minPipeRadius_cm * 1.25)
                {
                    pointsAroundPipe.Add(CrossBeamData[i]);
                }
            }

            return EstimatePointsOnPipe(pointsAroundPipe, crossBeamCalculationSetup);
        }

        /// <summary>
        /// Estimates the pipe points for a large pipe by grouping the points that adjoin each other in depth
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <returns></returns>
        private List<EVector3D> EstimatePointsLargePipe(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            List<EVector3D> allPoints = new List<EVector3D>(CrossBeamData);
            List<List<EVector3D>> groups = new List<List<EVector3D>>();
            // Sorted by ascending z, the points are grouped greedily. A group starts at the lowest
            // remaining z and takes the next point while its z is within Pipepointadjoining of any
            // member, and the first gap ends the group. For z values 0, 1, 2, 10, 11 with 3, the
            // groups are {0, 1, 2} and {10, 11}.
            List<EVector3D> sortedPoints = allPoints.OrderBy(x => x.z).ToList();

            while (sortedPoints.Count > 0)
            {
                List<EVector3D> group = new List<EVector3D>();
                group.Add(sortedPoints[0]);
                sortedPoints.RemoveAt(0);

                bool addedPoint = true;
                while (addedPoint)
                {
                    addedPoint = false;
                    if (sortedPoints.Count == 0)
                    {
                        break;
                    }

                    bool adjoining = false;
                    for (int i = 0; i < group.Count; i++)
                    {
                        if (Math.Abs(group[i].z - sortedPoints[0].z) < crossBeamCalculationSetup.Pipepointadjoining)
                        {
                            adjoining = true;
                            break;
                        }
                    }

                    if (adjoining)
                    {
                        group.Add(sortedPoints[0]);
                        sortedPoints.RemoveAt(0);
                        addedPoint = true;
                    }
                }

                groups.Add(group);
            }

            List<EVector3D> selectedGroup = new List<EVector3D>();
            // placePipeOnTopPoint takes the group with the lowest z values, which is null for
            // empty input. Otherwise the first group with more than two points is taken, or an
            // empty list if there is none. Either case ends in an empty estimate.
            if (crossBeamCalculationSetup.placePipeOnTopPoint)
            {
                selectedGroup = groups.FirstOrDefault();
            }
            else
            {
                foreach (List<EVector3D> group in groups)
                {
                    if (group.Count > 2)
                    {
                        selectedGroup = group;
                        break;
                    }
                }
            }

            return EstimatePointsOnPipe(selectedGroup, crossBeamCalculationSetup);
        }

        /// <summary>
        /// Finds the pipe in the cross profile by selecting a circle candidate and fitting a circle to its points
        /// </summary>
        /// <param name="CrossBeamData"></param>
        /// <param name="scanPlane"></param>
        /// <param name="crossBeamCalculationSetup"></param>
        /// <param name="LastCrossBeamInformation"></param>
        /// <returns></returns>
        private CrossBeamInformation CalculatePipe(List<EVector3D> CrossBeamData, EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup, CrossBeamInformation LastCrossBeamInformation)
        {
            // Fits a pipe circle to the profile. It projects and orders the points, ranks circle
            // candidates with the previous pipe first, narrows them to the points likely on the
            // pipe, fits a circle in a 2D frame and fills the circle, top point and selection zone
            // fields. LastPipePoint is updated whenever a circle is placed.
            CrossBeamInformation CrossBeamInfo = new CrossBeamInformation();
            CrossBeamInfo.validResult = true;
            CrossBeamInfo.scanPlane = scanPlane;

            // If multiplying the plane point by 100 brings it closer to the first data point, the
            // plane point is scaled by 100 for the rest of this call. A plane point at 40 with
            // data near 4000 becomes 4000.
            if (CrossBeamData.Count > 0 && (scanPlane.m_P * 100 - CrossBeamData[0]).len() < (scanPlane.m_P - CrossBeamData[0]).len())
            {
                scanPlane.m_P = scanPlane.m_P * 100;
            }

            #region PointProjection
            List<EVector3D> dataPoints = new List<EVector3D>();

            for (int i = 0; i < CrossBeamData.Count; i++)
            {
                // Every point is projected onto the scan plane before any searching, so all later
                // distances are measured within the plane.
                dataPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(CrossBeamData[i]));
            }
            // Keeps an unprojected copy, although AddCrossBeam replaces this field with the raw
            // input list.
            CrossBeamInfo.dataPoints = new List<EVector3D>(CrossBeamData);
            #endregion PointProjection

            List<EVector3D> projectedPoints = new List<EVector3D>(dataPoints);

            //Orders the points along the lateral scan direction
            EVector3D dir = new EVector3D(-scanPlane.m_N.y, scanPlane.m_N.x, 0.0f);
            // The sort key is the dot product of each point with the lateral direction (-ny, nx),
            // so points run from one side of the profile to the other.
            CrossBeamData = projectedPoints.OrderBy(x => dir.x * x.x + dir.y * x.y).ToList();

            List<PipeFindInformation> PotentialCirclePoints = CircleCalculationIndexs.CalculatePotentialCirclePoints(CrossBeamData, crossBeamCalculationSetup);

            if (PotentialCirclePoints.Count > 0)
            {
                // The first candidate's curve is stored before the reordering below, so it may
                // belong to a candidate other than the one finally selected.
                CrossBeamInfo.CenterPolynomial.DataPointList = PotentialCirclePoints[0].PolynomialPoints;
            }

            // Moves the candidate nearest the previous pipe to the front, which SelectedPipeFind
            // then takes.
            UseLastPipeResult(crossBeamCalculationSetup, PotentialCirclePoints);

            PipeFindInformation selectedPipeFind = new PipeFindInformation();
            selectedPipeFind = SelectedPipeFind(crossBeamCalculationSetup, PotentialCirclePoints, selectedPipeFind);
            selectedPipeFind = projectOntoScanPlane(scanPlane, selectedPipeFind);

            // No candidate gives a null point list, and the result is marked invalid.
            if (selectedPipeFind.DataPointList == null)
            {
                CrossBeamInfo.validResult = false;
                return CrossBeamInfo;
            }

            List<EVector3D> pipeDataPoints = new List<EVector3D>();

            // A missing top point is only logged, and the next step still reads it.
            if (ReferenceEquals(selectedPipeFind.TopPoint, null))
                ECrashLog.sLogMessage("Tried to use selectedPipeFind.TopPoint which is null");

            CrossBeamInfo.CenterOfSelectedPipePoints = scanPlane.OrtogonalProjectionOntoPlane(selectedPipeFind.TopPoint);

            #region CollectionPointsForCircleFit
            // The estimation method is written into the shared setup and stays set after this
            // call.
            if (crossBeamCalculationSetup.PipeInTrenchFilter && crossBeamCalculationSetup.PipeFindType != CrossBeamCalculationSetup.PipeFindMethod.Point)
            {
                crossBeamCalculationSetup.PipeEstimationMethod = CrossBeamCalculationSetup.EstimationMethod.SmallDiameterPipeInTrench;
            }
            else
            {
                crossBeamCalculationSetup.PipeEstimationMethod = CrossBeamCalculationSetup.EstimationMethod.LargeDiameterPipe;
            }
            // Receives an empty list and returns it unchanged unless the estimation finds at least
            // three points.
            pipeDataPoints = estimatedPipeDataPoints(crossBeamCalculationSetup, selectedPipeFind, pipeDataPoints);
            #endregion CollectionPointsForCircleFit

            List<EVector3D> projPipeDataPoints = new List<EVector3D>();

            // The field holds a reference to the list that is filled further down, so it ends up
            // holding the projected circle points.
            CrossBeamInfo.PointsToFitCircleFrom = projPipeDataPoints;

            // If estimation gave nothing, every point of the selected candidate is used.
            if (pipeDataPoints.Count == 0)
            {
                pipeDataPoints = selectedPipeFind.DataPointList;
            }

            CrossBeamInfo.NumberOfPointsForCircleFit = pipeDataPoints.Count;

            projectPipePointsIntoScanPlane(scanPlane, pipeDataPoints, ref projPipeDataPoints);

            // The mean z of the projected points is later used to decide whether the fitted centre
            // lies above or below the data.
            double avgZValue = 0;
            for (int i = 0; i < projPipeDataPoints.Count; i++)
            {
                avgZValue += projPipeDataPoints[i].z;
            }
            avgZValue /= projPipeDataPoints.Count;

            #region 2D Circle Conversion
            List<EVector2D> circlePoints2D = new List<EVector2D>();
            // The 2D frame uses the lateral direction as x and normal × x as y, which points up
            // for a horizontal normal.
            EVector3D x_corCir = new EVector3D(-1.0 * scanPlane.m_N.y, scanPlane.m_N.x, 0.0);
            EVector3D y_corCir = scanPlane.m_N.cross(x_corCir);
            // Converts to 2D coordinates relative to the first projected point and returns the
            // mean z.
            double averageDepthValue = projectInto2DPlane(pipeDataPoints, projPipeDataPoints, circlePoints2D, ref x_corCir, ref y_corCir);
            #endregion 2D Circle Conversion

            #region FitCircle
            double sigma = 0;
            EVector3D fittedCircleParameters = new EVector3D();
            // CircleFitType 0 fits with the radius fixed at minPipeRadius_cm, and type 1 lets the
            // radius vary from that start. Any other value leaves a zero centre and radius with
            // sigma 0.
            if (crossBeamCalculationSetup.CircleFitType == 0)
            {
                //fits with fixed radius
                fittedCircleParameters = ECircle.GetCircleLevenbergMarquardtFixed(circlePoints2D, crossBeamCalculationSetup.minPipeRadius_cm, ref sigma);
            }
            else if (crossBeamCalculationSetup.CircleFitType == 1)
            {
                fittedCircleParameters = ECircle.GetCircleLevenbergMarquardt(circlePoints2D, crossBeamCalculationSetup.minPipeRadius_cm, ref sigma);
            }
            #endregion FitCircle

            // With no projected points, the result is returned before any circle values are set.
            if (projPipeDataPoints.Count == 0)
            {
                return CrossBeamInfo;
            }
            CrossBeamInfo = CalculateCircleValuesFromFit(scanPlane, crossBeamCalculationSetup, fittedCircleParameters, circlePoints2D, x_corCir, y_corCir, projPipeDataPoints, CrossBeamInfo, averageDepthValue, sigma, avgZValue);

            // The selection zone is built from the selected candidate, not from the fitted circle.
            CrossBeamInfo = CalculateSelectionZone(scanPlane, crossBeamCalculationSetup, selectedPipeFind, CrossBeamInfo);

            #region CirclePlaceOnPipeOrTopOfCircle
            // placePipeOnTopPoint replaces the fitted circle with a circle of minPipeRadius_cm
            // resting on a chosen top point.
            if (crossBeamCalculationSetup.placePipeOnTopPoint)
            {
                if (PotentialCirclePoints.Count == 0)
                    return CrossBeamInfo;

                CrossBeamInfo.dataPointsPolynomial = PotentialCirclePoints[0].PolynomialPoints;

                //Find the lowest point in Z-directon in the pipe points
                double lowestResult = double.MaxValue;
                EVector3D lowestPoint = new EVector3D();
                for (int i = 0; i < projPipeDataPoints.Count; i++)
                {
                    if (projPipeDataPoints[i].z < lowestResult)
                    {
                        lowestPoint = projPipeDataPoints[i];
                        lowestResult = projPipeDataPoints[i].z;
                    }
                }

                EVector3D topOfCirclePoint = new EVector3D();
                // CircleFitType 2 rests the circle on the lowest projected pipe point. Otherwise
                // it uses the first candidate's TopPoint.
                if (crossBeamCalculationSetup.CircleFitType == 2)
                {
                    topOfCirclePoint = new EVector3D(lowestPoint.x, lowestPoint.y, lowestPoint.z);
                }
                else
                {
                    topOfCirclePoint = new EVector3D(PotentialCirclePoints[0].TopPoint.x, PotentialCirclePoints[0].TopPoint.y, PotentialCirclePoints[0].TopPoint.z);
                }

                EVector3D pipeTopPoint = scanPlane.OrtogonalProjectionOntoPlane(topOfCirclePoint);
                CrossBeamInfo.TopOfPipePoint = pipeTopPoint;

                // Builds the same lateral and vertical axes as the 2D frame, without normalising
                // them.
                EVector3D perpendicularToDirection = new EVector3D(-1.0 * scanPlane.m_N.y, scanPlane.m_N.x, 0.0);
                EVector3D verticalDirection = scanPlane.m_N.cross(perpendicularToDirection);

                #region Calculate circle points
                List<EVector2D> circlePoints = new List<EVector2D>();
                double phi = 0;
                double radius = crossBeamCalculationSetup.minPipeRadius_cm;

                const int counts = 100;
                for (int i = 0; i < counts; i++)
                {
                    // phi starts one step in, so the 100 samples run from 2π/99 to 100·2π/99,
                    // slightly more than a full turn.
                    phi += (2 * Math.PI) / (counts - 1);
                    // Points (r cos φ, r(1 + sin φ)) form a circle of radius r centred r above the
                    // origin, so the circle touches the top point at its lowest sample.
                    circlePoints.Add(new EVector2D(radius * Math.Cos(phi), radius * (1 + Math.Sin(phi))));
                }

                List<EVector3D> cir3D = new List<EVector3D>();

                //Convert back from 2D to 3D coordinates
                for (int i = 0; i < circlePoints.Count; i++)
                {
                    cir3D.Add(perpendicularToDirection * circlePoints[i].x + verticalDirection * circlePoints[i].y + pipeTopPoint);
                }
                #endregion Calculate circle points

                CrossBeamInfo.cirkelPoints = cir3D;
                // The distance is measured from the previous LastPipePoint, which then becomes
                // this top point.
                CrossBeamInfo.DistanceFromLastFind = (pipeTopPoint - LastPipePoint).len();
                LastPipePoint = pipeTopPoint;
                return CrossBeamInfo;
            }
            #endregion CirclePlaceOnPipeOrTopOfCircle

            return CrossBeamInfo;
        }

        /// <summary>
        /// Projects the points of the selected pipe find onto the scan plane
        /// </summary>
        /// <param name="scanPlane"></param>
        /// <param name="selectedPipeFind"></param>
        /// <returns></returns>
        private static PipeFindInformation projectOntoScanPlane(EPlane scanPlane, PipeFindInformation selectedPipeFind)
        {
            // Replaces the candidate's point list with projected copies. The candidate struct is
            // returned so the caller gets the change.
            List<EVector3D> projectedPoints = new List<EVector3D>();

            if (selectedPipeFind.DataPointList == null)
            {
                return selectedPipeFind;
            }

            for (int i = 0; i < selectedPipeFind.DataPointList.Count; i++)
            {
                EVector3D projectedPoint = scanPlane.OrtogonalProjectionOntoPlane(selectedPipeFind.DataPointList[i]);
                projectedPoints.Add(projectedPoint);
            }

            selectedPipeFind.DataPointList = projectedPoints;
            return selectedPipeFind;
        }

        /// <summary>
        /// Converts the fitted 2D circle back into 3D and calculates the top of pipe point and the circle points
        /// </summary>
        public CrossBeamInformation CalculateCircleValuesFromFit(EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup, EVector3D fittedCircleParameters,
            List<EVector2D> projectedEstimatedCirclePoints2D, EVector3D x_corCir, EVector3D y_corCir, List<EVector3D> projPipeDataPoints,
            CrossBeamInformation CrossBeamInfo, double averageDepthvalue, double sigma, double avgZValue)
        {
            // The fit returns the 2D centre in x and y and the radius in z.
            double centerX = fittedCircleParameters.x;
            double centerY = fittedCircleParameters.y;
            double radius = fittedCircleParameters.z;

            // The 2D centre is taken back to 3D relative to the first projected point, the origin
            // of the 2D frame.
            EVector3D circleCenter = x_corCir * centerX + y_corCir * centerY + projPipeDataPoints[0];

            // With PipeInTrenchFilter, a centre below the data's mean z is mirrored across the
            // frame's x axis, together with centerY.
            if (circleCenter.z < avgZValue && crossBeamCalculationSetup.PipeInTrenchFilter)
            {
                circleCenter = x_corCir * centerX + y_corCir * (-centerY) + projPipeDataPoints[0];
                centerY = -centerY;
            }

            new ECircle().GetCircleStatistics(projectedEstimatedCirclePoints2D, centerX, centerY, radius, sigma);

            List<EVector2D> circlePoints2D = new List<EVector2D>();
            double phi = 0;

            const int counts = 100;
            for (int i = 0; i < counts; i++)
            {
                // Same 100-sample turn as elsewhere, here around the fitted centre in 2D.
                phi += (2 * Math.PI) / (counts - 1);
                circlePoints2D.Add(new EVector2D(centerX + radius * Math.Cos(phi), centerY + radius * Math.Sin(phi)));
            }

            List<EVector3D> circlePoints3D = new List<EVector3D>();
            for (int i = 0; i < circlePoints2D.Count; i++)
            {
                // Each sample goes back to 3D with the same axes and origin as the centre.
                circlePoints3D.Add(x_corCir * circlePoints2D[i].x + y_corCir * circlePoints2D[i].y + projPipeDataPoints[0]);
            }

            // A straight-line fit through the pipe points records how close to a line they lie, as
            // R squared.
            Polynom firstDegreePolynom = new Polynom(projPipeDataPoints, 1, 1.0, false, .5);
            CrossBeamInfo.circlePointFirstDegreeRSqr = firstDegreePolynom.m_Rsqr;

            CrossBeamInfo.cirkelPoints = circlePoints3D;
            // TopOfPipePoint briefly holds the centre so that DistanceFromLastFind and
            // LastPipePoint use the centre.
            CrossBeamInfo.TopOfPipePoint = circleCenter;
            CrossBeamInfo.DistanceFromLastFind = (circleCenter - LastPipePoint).len();
            LastPipePoint = circleCenter;

            // The stored point is the centre moved down by the radius in z, then projected. A
            // centre at z 100 with radius 20 gives 80.
            EVector3D topPoint = new EVector3D(CrossBeamInfo.TopOfPipePoint.x, CrossBeamInfo.TopOfPipePoint.y, CrossBeamInfo.TopOfPipePoint.z - radius);
            CrossBeamInfo.TopOfPipePoint = scanPlane.OrtogonalProjectionOntoPlane(topPoint);

            // pipeDepth moves down by the radius once more. With a mean depth of 70, a top at 80
            // and radius 20, pipeDepth is 60 and the gap of 10 is not more than half of
            // minPipeRadius_cm 20, so the flag is true.
            double pipeDepth = CrossBeamInfo.TopOfPipePoint.z - radius;
            if (averageDepthvalue - pipeDepth > 0.5 * crossBeamCalculationSetup.minPipeRadius_cm)
            {
                CrossBeamInfo.pipeBelowAveragePipeData = false;
            }
            else
            {
                CrossBeamInfo.pipeBelowAveragePipeData = true;
            }

            CrossBeamInfo.pipeRadiusUncertainty = sigma;
            // In this mode the general Rsq field carries the fit's sigma, the same value as
            // pipeRadiusUncertainty.
            CrossBeamInfo.Rsq = sigma;
            return CrossBeamInfo;
        }

        /// <summary>
        /// Calculates the vertical lines that show the selection zone around the selected pipe
        /// </summary>
        private static CrossBeamInformation CalculateSelectionZone(EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup, PipeFindInformation selectedPipeFind, CrossBeamInformation CrossBeamInfo)
        {
            // Zone lines sit at minPipeRadius_cm × SelectionZone / 100 either side of the
            // candidate's projected top point. Radius 20 with SelectionZone 150 gives 30.
            EVector3D lateralDirection = new EVector3D(-scanPlane.m_N.y, scanPlane.m_N.x, 0.0);
            EVector3D zoneCenter = scanPlane.OrtogonalProjectionOntoPlane(selectedPipeFind.TopPoint);

            double lowestZ = double.MaxValue;
            for (int i = 0; i < selectedPipeFind.DataPointList.Count; i++)
            {
                if (selectedPipeFind.DataPointList[i].z < lowestZ)
                {
                    lowestZ = selectedPipeFind.DataPointList[i].z;
                }
            }
            // The zone is drawn 10 below the candidate's lowest z.
            zoneCenter.z = lowestZ - 10;

            EVector3D leftZonePoint = zoneCenter + lateralDirection * crossBeamCalculationSetup.minPipeRadius_cm * (double)crossBeamCalculationSetup.SelectionZone * 0.01;
            EVector3D rightZonePoint = zoneCenter - lateralDirection * crossBeamCalculationSetup.minPipeRadius_cm * (double)crossBeamCalculationSetup.SelectionZone * 0.01;

            List<EVector3D> leftZone = new List<EVector3D>();
            List<EVector3D> rightZone = new List<EVector3D>();

            // The left list holds a vertical segment of ±10 followed by a horizontal segment to
            // the right mark. The right list holds only its vertical segment.
            leftZone.Add(new EVector3D(leftZonePoint.x, leftZonePoint.y, leftZonePoint.z + 10));
            leftZone.Add(new EVector3D(leftZonePoint.x, leftZonePoint.y, leftZonePoint.z - 10));
            leftZone.Add(new EVector3D(leftZonePoint.x, leftZonePoint.y, leftZonePoint.z));
            leftZone.Add(new EVector3D(rightZonePoint.x, rightZonePoint.y, rightZonePoint.z));
            CrossBeamInfo.SelectionZoneVerticalLeft = leftZone;

            rightZone.Add(new EVector3D(rightZonePoint.x, rightZonePoint.y, rightZonePoint.z + 10));
            rightZone.Add(new EVector3D(rightZonePoint.x, rightZonePoint.y, rightZonePoint.z - 10));
            CrossBeamInfo.SelectionZoneVerticalRight = rightZone;

            return CrossBeamInfo;
        }

        /// <summary>
        /// Converts the projected pipe points into 2D coordinates in the scan plane and returns their average depth
        /// </summary>
        public static double projectInto2DPlane(List<EVector3D> pipeDataPoints, List<EVector3D> projPipeDataPoints, List<EVector2D> projCoordinatesCir, ref EVector3D x_corCir, ref EVector3D y_corCir)
        {
            // The normalised axes are written back through ref, so the caller's frame vectors
            // change too.
            x_corCir = x_corCir.normalize();
            y_corCir = y_corCir.normalize();

            double averageDepth = 0;
            for (int i = 0; i < pipeDataPoints.Count; i++)
            {
                // Each point becomes (lateral offset along x_corCir using x and y only, raw z
                // offset) from the first projected point. y_corCir is normalised but not used for
                // the coordinates.
                EVector3D relativePoint = projPipeDataPoints[i] - projPipeDataPoints[0];
                double lateral = x_corCir.x * relativePoint.x + x_corCir.y * relativePoint.y;
                double vertical = relativePoint.z;
                projCoordinatesCir.Add(new EVector2D(lateral, vertical));
                averageDepth += projPipeDataPoints[i].z;
            }
            // The mean is taken over projPipeDataPoints but divided by pipeDataPoints.Count, so
            // both lists must have the same length.
            averageDepth /= pipeDataPoints.Count;
            return averageDepth;
        }

        /// <summary>
        /// Projects the pipe points onto the scan plane
        /// </summary>
        public static void projectPipePointsIntoScanPlane(EPlane scanPlane, List<EVector3D> pipeDataPoints, ref List<EVector3D> projPipeDataPoints)
        {
            // Appends to the caller's list, which callers pass in empty.
            for (int i = 0; i < pipeDataPoints.Count; i++)
            {
                projPipeDataPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(pipeDataPoints[i]));
            }
        }

        /// <summary>
        /// Estimates the points on the pipe with the configured estimation method
        /// </summary>
        private List<EVector3D> estimatedPipeDataPoints(CrossBeamCalculationSetup crossBeamCalculationSetup, PipeFindInformation selectedPipeFind, List<EVector3D> pipeDataPoints)
        {
            // Runs only with useBestEsitmatedCirclePoints. Otherwise the passed list is returned
            // unchanged.
            if (crossBeamCalculationSetup.useBestEsitmatedCirclePoints)
            {
                List<EVector3D> estimatedPoints = new List<EVector3D>();

                // smallPipeInsideTrench forces the trench method on the shared setup, and the
                // setting stays after the call.
                if (crossBeamCalculationSetup.smallPipeInsideTrench)
                {
                    crossBeamCalculationSetup.PipeEstimationMethod = CrossBeamCalculationSetup.EstimationMethod.SmallDiameterPipeInTrench;
                }

                switch (crossBeamCalculationSetup.PipeEstimationMethod)
                {
                    case CrossBeamCalculationSetup.EstimationMethod.LargeDiameterPipe:
                        // Three of the four methods use the depth-grouping estimate, and only the
                        // trench method uses the high-low filter.
                        estimatedPoints = EstimatePointsLargePipe(selectedPipeFind.DataPointList, crossBeamCalculationSetup);
                        break;
                    case CrossBeamCalculationSetup.EstimationMethod.SmallDiameterPipeInTrench:
                        estimatedPoints = EstimatePointsSmallPipeInTrench(selectedPipeFind.DataPointList, crossBeamCalculationSetup);
                        break;
                    case CrossBeamCalculationSetup.EstimationMethod.SmallDiameterPipeOnSurface:
                        estimatedPoints = EstimatePointsLargePipe(selectedPipeFind.DataPointList, crossBeamCalculationSetup);
                        break;
                    case CrossBeamCalculationSetup.EstimationMethod.SecFiltering:
                        estimatedPoints = EstimatePointsLargePipe(selectedPipeFind.DataPointList, crossBeamCalculationSetup);
                        break;
                }

                // Fewer than three estimated points keep the passed list, since a circle needs at
                // least three points.
                if (estimatedPoints.Count >= 3)
                {
                    pipeDataPoints = estimatedPoints;
                }
            }
            return pipeDataPoints;
        }

        /// <summary>
        /// Selects the first pipe candidate
        /// </summary>
        private static PipeFindInformation SelectedPipeFind(CrossBeamCalculationSetup crossBeamCalculationSetup, List<PipeFindInformation> PotentialCirclePoints, PipeFindInformation selectedPipeFind)
        {
            // Takes the front candidate, which UseLastPipeResult may have moved there. With no
            // candidates it returns a default with a null point list.
            if (PotentialCirclePoints.Count > 0)
            {
                selectedPipeFind = PotentialCirclePoints[0];
            }
            else
            {
                return new PipeFindInformation();
            }
            return selectedPipeFind;
        }

        /// <summary>
        /// Moves the pipe candidate closest to the last found pipe to the front of the list
        /// </summary>
        private void UseLastPipeResult(CrossBeamCalculationSetup crossBeamCalculationSetup, List<PipeFindInformation> PotentialCirclePoints)
        {
            // Runs only when a previous pipe point exists and usePreviousResult is set.
            if (LastPipePoint.len() != 0 && crossBeamCalculationSetup.usePreviousResult)
            {
                double shortestDistance = double.MaxValue;
                for (int i = 0; i < PotentialCirclePoints.Count; i++)
                {
                    // Whenever a candidate is closer in XY than every earlier one, it is swapped
                    // into slot 0. After the loop, slot 0 holds the candidate nearest
                    // LastPipePoint.
                    double distance = (LastPipePoint - PotentialCirclePoints[i].TopPoint).lenXY();
                    if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        PipeFindInformation saveValue = PotentialCirclePoints[0];
                        PotentialCirclePoints[0] = PotentialCirclePoints[i];
                        PotentialCirclePoints[i] = saveValue;
                    }
                }
            }
        }

        /// <summary>
        /// Fits a polynomial to the projected cross profile
        /// </summary>
        private static CrossBeamInformation CalculateCenterPolynomial(List<EVector3D> CrossBeamData, EPlane scanPlane, CrossBeamCalculationSetup crossBeamCalculationSetup, CrossBeamInformation CrossBeamInfo)
        {
            // Projects the points onto the scan plane before fitting, so the curve lies in the
            // plane.
            List<EVector3D> projectedPoints = new List<EVector3D>();

            for (int i = 0; i < CrossBeamData.Count; i++)
            {
                projectedPoints.Add(scanPlane.OrtogonalProjectionOntoPlane(CrossBeamData[i]));
            }

            Polynom centerPolynom = new Polynom(projectedPoints, crossBeamCalculationSetup.polynomialDegree, 1.0, false, .5);

            // The curve and its extremes are exposed only for Pipe mode with the polynomial
            // pipe-find method. The curve samples are always stored in dataPointsPolynomial.
            if (crossBeamCalculationSetup.CalculationType == CrossBeamCalculationSetup.CrossBeamModes.Pipe && crossBeamCalculationSetup.PipeFindType == CrossBeamCalculationSetup.PipeFindMethod.Polynomial)
            {
                CrossBeamInfo.CenterPolynomial.DataPointList = centerPolynom.m_polynomialValues;
                CrossBeamInfo.MaximumList.DataPointList = centerPolynom.m_maksimumPoints;
                CrossBeamInfo.MinumimList.DataPointList = centerPolynom.m_mimimumPoints;
            }

            CrossBeamInfo.dataPointsPolynomial = centerPolynom.m_polynomialValues;
            return CrossBeamInfo;
        }

        /// <summary>
        /// Limits the data to the points near the last found pipe
        /// </summary>
        private List<EVector3D> useSearchZoneFromLastFind(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            // Narrows the profile to the neighbourhood of the last pipe, using the same rule as
            // the seabed routine but gated by useSearchZoneFromLastFind.
            List<EVector3D> allFilteredPipePoints = new List<EVector3D>();

            if (LastPipePoint.len() != 0 && crossBeamCalculationSetup.useSearchZoneFromLastFind)
            {
                int index_before_filter = FindShortestDistanceIndex(CrossBeamData, LastPipePoint);

                for (int i = 0; i < CrossBeamData.Count; i++)
                {
                    if ((CrossBeamData[i] - CrossBeamData[index_before_filter]).lenXY() < crossBeamCalculationSetup.MaksimumPipeCenterDiagonalMovement)
                    {
                        allFilteredPipePoints.Add(CrossBeamData[i]);
                    }
                }
            }

            // Falls back to the full profile unless more than ten points remain.
            if (allFilteredPipePoints.Count > 10)
            {
                CrossBeamData = allFilteredPipePoints;
            }
            return CrossBeamData;
        }

        /// <summary>
        /// A value type, so a copy is made on every pass and return. The marker fields are
        /// DataPoint structs, which is why the marker setters take them by ref. A default instance
        /// has validResult false and null lists and vectors.
        /// </summary>
        public struct CrossBeamInformation
        {
            /// <summary>
            /// Set by AddCrossBeam from the data model, never by the mode routines.
            /// </summary>
            public double KP;
            public bool interpolatedValue;

            #region Pipe

            // The score for the best pipe fit
            public double PipeFitScore;

            public double DistanceToLastPipeFind; // Distance In cm

            //This is a list of lists with analyzed values, it splits each value up in their respective sublists. This is to asign a color to each value.
            public double DistanceToSmoothLine; // If it is changed,  the Scene GUI needs to update
            public List<List<AnalyzerSerie>> ListOfPointSeries;
            /// <summary>
            /// AddCrossBeam overwrites this with the caller's input list.
            /// </summary>
            public List<EVector3D> dataPoints;
            /// <summary>
            /// Port and starboard point lists as handed to AddCrossBeam, possibly null.
            /// </summary>
            public List<EVector3D> PortData;
            public List<EVector3D> StarBoardData;
            public List<List<DataPoint>> ListOfDataPoint;
            #endregion Pipe


            #region Pipe Varaibles
            /// <summary>
            /// In Pipe mode this is the fitted centre moved down by the radius and projected, or
            /// the resting point when placePipeOnTopPoint is set.
            /// </summary>
            public EVector3D TopOfPipePoint;
            /// <summary>
            /// Pipe mode stores the projected candidate top point here, and the window search
            /// stores the profile point at the window midpoint.
            /// </summary>
            public EVector3D CenterOfSelectedPipePoints;
            public double pipeRadius;
            public List<EVector3D> dataPointsPolynomial;

            /// <summary>
            /// Points rejected as lying on the pipe by the side-point search, projected onto the
            /// plane.
            /// </summary>
            public List<EVector3D> rejectedPointsFromSeabedMarkers;
            /// <summary>
            /// Holds the circle fit's sigma.
            /// </summary>
            public double pipeRadiusUncertainty;
            public EVector3D pipeCenterUncertainty;
            /// <summary>
            /// The plane the profile was analysed in, set by the pipe, seabed-from-pipe and trench
            /// routines.
            /// </summary>
            public EPlane scanPlane;
            #endregion Pipe


            #region Seabed Variables
            /// <summary>
            /// Outer and inner seabed markers, each a position that the routines above may leave at
            /// the zero vector when nothing was found.
            /// </summary>
            public DataPoint OuterLeftSeabedMarker, OuterRightSeabedMarker, InnerLeftSeabedMarker, InnerRightSeabedMarker;
            #endregion Seabed

            /// <summary>
            /// Trench markers: top markers at the trench edges, bottom markers at the trench floor.
            /// </summary>
            public DataPoint TrenchRightBottomMarker, TrenchRightTopMarker, TrenchLeftBottomMarker, TrenchLeftTopMarker;

            public List<PipeFindInformation> pipeFindsInfo;

            /// <summary>
            /// Number of points that went into the circle fit after estimation or fallback.
            /// </summary>
            public int NumberOfPointsForCircleFit;
            /// <summary>
            /// Distance in 3D from the previous LastPipePoint to this profile's placed pipe point.
            /// </summary>
            public double DistanceFromLastFind;
            /// <summary>
            /// Display flags set by the routines that fill trench or seabed markers.
            /// </summary>
            public bool showtrench, showSeabedMarkers;
            // Values to calculate side polynomials
            public AnalyzerSerie LeftSidePolynomial, RightSidePolynomial, LeftSideInnerPolynomial, RightSideInnerPolynomial, CenterPolynomial, MinumimList, MaximumList, Inclination45degList;

            /// <summary>
            /// Point lists filled by the fits above; several routines reuse cirkelPoints and
            /// PointsToFitCircleFrom for marker points.
            /// </summary>
            public List<EVector3D> allPolynomialPoints, cirkelPoints, PointsToFitCircleFrom, SelectionZoneVerticalLeft, SelectionZoneVerticalRight;

            //Values to run highlowsignal filter
            public List<double> HighLowSignalStrength;
            public int maxHighLowSignalValIndex, minHighLowSignalValIndex;

            //Values for the selection zone
            public List<int> IndexForCriticalCirclePoints;
            public List<double> ValueForCriticalPoints;
            public List<EVector3D> FirstCircleCenterPoints;

            public List<EVector3D> EstimatedPipePoints;

            //Results for the seabed classification 
            public int startIndexForObject;
            /// <summary>
            /// Window end from the delta-z search, given as an index into the profile.
            /// </summary>
            public int endIndexForObject;
            #region ObsoleteNeeded?
            public EVector3D LastNormalVectorResult;
            public EVector3D LastPointResult;
            public double distanceFromLineENPlane;
            #endregion ObsoleteNeeded?

            #region Calculation Statistics
            public double CircleRsq, CircleAdjRsq, CircleBIC, CircleAIC;
            public double RightPolynomialRsq, RightPolynomialAdjRsq, RightPolynomialBIC, RightPolynomialAIC;
            public double CenterPolynomialRsq, CenterPolynomialAdjRsq, CenterPolynomialBIC, CenterPolynomialAIC;
            public double LeftPolynomialRsq, LeftPolynomialAdjRsq, LeftPolynomialBIC, LeftPolynomialAIC;
            /// <summary>
            /// Fit statistics of the single polynomial mode. Pipe mode writes the circle fit's
            /// sigma into Rsq.
            /// </summary>
            public double Rsq, AdjRsq, BIC, AIC;
            #endregion Calculation Statistics

            /// <summary>
            /// R squared of a straight line through the circle points.
            /// </summary>
            public double circlePointFirstDegreeRSqr;
            public EVector3D ProfileCenterPointInCm;
            /// <summary>
            /// Set by each routine. It is false for the default struct and for routines that found
            /// nothing to work on.
            /// </summary>
            public bool validResult;
            /// <summary>
            /// False when the mean pipe point depth lies more than half of minPipeRadius_cm above
            /// the fitted bottom.
            /// </summary>
            public bool pipeBelowAveragePipeData;
        }
        /// <summary>
        /// Goodness-of-fit figures grouped for one series.
        /// </summary>
        public struct Statictics
        {
            public double Rsq, AdjRsq, BIC, AIC;
        }

        #region AnalyzerSeries Structs
        /// <summary>
        /// Groups a point list with its fit statistics. The routines in this class fill only
        /// DataPointList.
        /// </summary>
        public struct AnalyzerSerie
        {
            public string DataType;

            //This array is the results from the analyzers, hight-low for instance 
            public List<EVector3D> DataPointList;

            public Statictics FitStatictics;
        }

        /// <summary>
        /// One marker position. As a struct it must be written through its containing field or a
        /// ref, as SetTrenchPositionValue does.
        /// </summary>
        public struct DataPoint
        {
            public string DataType;

            //This is used for the stand out markers, such as the trench flags or the Circle-estimation results
            public EVector3D DataPosition;
        }
        /// <summary>
        /// Stores results on how circles are found
        /// </summary>
        public struct PipeFindInformation
        {
            public List<int> PipePointsDataIndex;
            public double estimatedFittingCorrectness;
            /// <summary>
            /// projectOntoScanPlane replaces this with projected copies, and later circle
            /// estimation starts from it.
            /// </summary>
            public List<EVector3D> DataPointList;
            public List<EVector3D> PolynomialPoints;
            /// <summary>
            /// Used to rank candidates against LastPipePoint and to centre the selection zone.
            /// </summary>
            public EVector3D TopPoint;
            public int centerDataPointIndex, numberOfDataPoints, LeftSideIndex, RightSideIndex;

        }
        #endregion AnalyzerSeries Structs
        #endregion Calculation Function
    }
}
