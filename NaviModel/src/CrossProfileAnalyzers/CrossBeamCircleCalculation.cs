/*
 * Picks candidate pipe positions in one cross-section profile of 3D points, using the method named
 * by the setup's PipeFindType. CalculatePotentialCirclePoints hands the profile to one of five
 * nested finder classes behind IPipeFinderInterface, creating each finder on first use and reusing
 * it after that. The polynomial, high-low and trench finders each choose a top point, gather the
 * profile points within a horizontal selection radius of it, and return those points with their
 * indices as PipeFindInformation entries. The curvature and fixed-radius classes also hold
 * sliding-window circle fits that project short runs of points onto a least-squares plane and
 * score the circles found in that plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel.CrossProfileAnalyzers;

namespace NaviModel.CrossProfileAnalyzers
{
    /// <summary>
    /// Routes a cross-section profile to one pipe-finding strategy and keeps one instance of each
    /// strategy for reuse across calls.
    /// </summary>
    class CrossBeamCircleCalculation
    {
        /// <summary>
        /// Each finder field starts null and is filled the first time its method is requested. The
        /// finder keeps the setup object it was built with, so later calls of that method use that
        /// setup object even if a different one is passed in; only PipeFindType is read from the
        /// new one.
        /// </summary>
        CalculatePipeFromCurvature ConstantCurvature;
        CalculatePipeFromRadius FixedRadius;
        CalculatePipeFromPolynomialFit PolynomialFitPoint;
        CalculatePipeFromHighLowFit HighLowFitPoint;
        CalculatePipeFromTrench TrenchPoint;
        
        /// <summary>
        /// Returns the candidate list from the selected finder. It returns null when PipeFindType
        /// matches none of the five cases.
        /// </summary>
        public List<CrossBeamAnalysis.PipeFindInformation> CalculatePotentialCirclePoints(List<EVector3D> CrossBeamData, CrossBeamCalculationSetup crossBeamCalculationSetup)
        {
            switch (crossBeamCalculationSetup.PipeFindType)
            {
                // LowHighLow goes to the high-low finder and Point goes to the trench finder; the
                // case names do not match the class names one to one.
                case (CrossBeamCalculationSetup.PipeFindMethod.LowHighLow):
                    // Lazy creation: the finder is built only on the first request for this method
                    // and is reused afterward.
                    if (HighLowFitPoint == null)
                        HighLowFitPoint = new CalculatePipeFromHighLowFit(crossBeamCalculationSetup);
                    return HighLowFitPoint.PipeFinder(CrossBeamData);
                case (CrossBeamCalculationSetup.PipeFindMethod.Point):
                    if (TrenchPoint == null)
                        TrenchPoint = new CalculatePipeFromTrench(crossBeamCalculationSetup);
                    return TrenchPoint.PipeFinder(CrossBeamData);
                case (CrossBeamCalculationSetup.PipeFindMethod.ConstantCurvature):
                    if (ConstantCurvature == null)
                        ConstantCurvature = new CalculatePipeFromCurvature(crossBeamCalculationSetup);
                    return ConstantCurvature.PipeFinder(CrossBeamData);
                case (CrossBeamCalculationSetup.PipeFindMethod.FixedRadius):
                    if (FixedRadius == null)
                        FixedRadius = new CalculatePipeFromRadius(crossBeamCalculationSetup);
                    return FixedRadius.PipeFinder(CrossBeamData);
                case (CrossBeamCalculationSetup.PipeFindMethod.Polynomial):
                    if (PolynomialFitPoint == null)
                        PolynomialFitPoint = new CalculatePipeFromPolynomialFit(crossBeamCalculationSetup);
                    return PolynomialFitPoint.PipeFinder(CrossBeamData);
            }
            // Reached only for a PipeFindType value outside the five handled cases, so callers
            // must check for null.
            return null;
        }

        /// <summary>
        /// Common contract for the finders: take the profile points and return zero or more
        /// candidate pipe locations.
        /// </summary>
        interface IPipeFinderInterface
        {
            List<CrossBeamAnalysis.PipeFindInformation> PipeFinder(List<EVector3D> CrossBeamData);
        }

        /// <summary>
        /// Finds candidates at the extrema of a polynomial fitted through the profile. It can
        /// return either the single most extreme candidate or one candidate per extremum.
        /// </summary>
        class CalculatePipeFromPolynomialFit : IPipeFinderInterface 
        {
            /// <summary>
            /// Set once in the constructor and read on every call; it supplies the polynomial
            /// degree, extremum mode, selection radius and fit type.
            /// </summary>
            CrossBeamCalculationSetup m_crossBeamCalculationSetup;
            public CalculatePipeFromPolynomialFit(CrossBeamCalculationSetup crossBeamCalculationSetup) {m_crossBeamCalculationSetup = crossBeamCalculationSetup;}

            public List<CrossBeamAnalysis.PipeFindInformation> PipeFinder(List<EVector3D> CrossBeamData)
            {
                return circleFindFromPolynomialFit(CrossBeamData);
            }

            /// <summary>
            /// Fits the polynomial, orders its extrema, and then takes either the top-point branch
            /// or the per-peak loop, depending on placePipeOnTopPoint.
            /// </summary>
            List<CrossBeamAnalysis.PipeFindInformation> circleFindFromPolynomialFit(List<EVector3D> CrossBeamData)
            {
                // The degree comes from the setup. The remaining constructor arguments are fixed
                // for every call.
                var polynomial = new Polynom(CrossBeamData, m_crossBeamCalculationSetup.polynomialDegree, 1, false, 0.5);

                List<CrossBeamAnalysis.PipeFindInformation> potentialCrossBeams = new List<CrossBeamAnalysis.PipeFindInformation>();

                var potentialPeakPoints = new List<EVector3D>();
                // Mode 1 uses maxima sorted highest z first, and mode 0 uses minima sorted lowest
                // z first. Any other value leaves the list empty, which makes both branches below
                // return an empty result.
                if (m_crossBeamCalculationSetup.usePolynomialExtremum == 1)
                {
                    potentialPeakPoints = polynomial.m_maksimumPoints.OrderByDescending(element => element.z).ToList();
                }
                else if(m_crossBeamCalculationSetup.usePolynomialExtremum == 0)
                {
                    potentialPeakPoints = polynomial.m_mimimumPoints.OrderBy(element => element.z).ToList();
                }
                    
                
                // The search loops below read this copy of the input list.
                var crossBeamData = new List<EVector3D>();
                crossBeamData.AddRange(CrossBeamData);

                // Top-point mode builds at most one candidate, from the first and therefore most
                // extreme peak.
                if (m_crossBeamCalculationSetup.placePipeOnTopPoint)
                {
                    var pipeFindInformation = new CrossBeamAnalysis.PipeFindInformation();
                    var dataPointList = new List<EVector3D>();
                    var indexList = new List<int>();
                    var topPoint = new EVector3D();
                    var nearestPoint = Double.MaxValue;

                    // With no extremum there is nothing to anchor a pipe to, so an empty list is
                    // returned rather than indexing into an empty list.
                    if (potentialPeakPoints.Count == 0)
                    {
                        return potentialCrossBeams;
                    }

                    // Snaps the polynomial peak to the nearest real data point. lenXY ignores
                    // height, so only horizontal distance counts. Ties keep the earlier point
                    // because the comparison is strict.
                    for (int i = 0; i < crossBeamData.Count; i++) {
                        if ((crossBeamData[i] - potentialPeakPoints[0]).lenXY() < nearestPoint) {
                            nearestPoint = (crossBeamData[i] - potentialPeakPoints[0]).lenXY();
                            topPoint = crossBeamData[i];
                        }
                    }

                    // Selection radius is minPipeRadius_cm × SelectionZone × 0.01. For example, 20
                    // × 1.5 × 0.01 = 0.3, so points strictly closer than 0.3 horizontally to the
                    // snapped point are kept together with their indices.
                    for (int i = 0; i < crossBeamData.Count; i++)
                    {
                        if ((crossBeamData[i] - topPoint).lenXY() < (m_crossBeamCalculationSetup.minPipeRadius_cm * m_crossBeamCalculationSetup.SelectionZone * 0.01))
                        {
                            dataPointList.Add(crossBeamData[i]);
                            indexList.Add(i);
                        }
                    }

                    // Tracks the height range of the selected points. It starts at the opposite
                    // extremes so that the first point sets both values.
                    var minimumZ = double.MaxValue;
                    var maximumZ = double.MinValue;

                    for (int i = 0; i < dataPointList.Count; i++)
                    {
                        if (dataPointList[i].z < minimumZ)
                        {
                            minimumZ = dataPointList[i].z;
                        }

                        if (dataPointList[i].z > maximumZ)
                        {
                            maximumZ = dataPointList[i].z;
                        }
                    }

                    // If no point fell inside the radius, the range collapses to the snapped
                    // point's own height, so minimumZ and maximumZ never stay at their sentinel
                    // values.
                    if(dataPointList.Count == 0)
                    {
                        minimumZ = topPoint.z;
                        maximumZ = topPoint.z;
                    }

                    pipeFindInformation.DataPointList = dataPointList;
                    pipeFindInformation.PolynomialPoints = polynomial.m_polynomialValues;
                    pipeFindInformation.PipePointsDataIndex = indexList;
                    // TopPoint is the polynomial peak itself, not the snapped data point; only its
                    // z may be adjusted below.
                    pipeFindInformation.TopPoint = potentialPeakPoints[0];
                    
                    // With CircleFitType 2, the peak height is replaced by a measured height: the
                    // lowest selected z for minima, or the highest selected z for maxima.
                    if (m_crossBeamCalculationSetup.usePolynomialExtremum == 0 && m_crossBeamCalculationSetup.CircleFitType == 2)
                    {
                        pipeFindInformation.TopPoint.z = minimumZ;
                    }

                    if (m_crossBeamCalculationSetup.usePolynomialExtremum == 1 && m_crossBeamCalculationSetup.CircleFitType == 2)
                    {
                        pipeFindInformation.TopPoint.z = maximumZ;
                    }
                    potentialCrossBeams.Add(pipeFindInformation);
                    return potentialCrossBeams;
                }

                // Per-peak mode makes one candidate for every extremum, in the sorted order, using
                // the same snap-and-select steps but without the height adjustment.
                for (int j = 0; j < potentialPeakPoints.Count(); j++)
                {
                    var pipeFindInformation = new CrossBeamAnalysis.PipeFindInformation();
                    var dataPointList = new List<EVector3D>();
                    var indexList = new List<int>();
                    var topPoint = new EVector3D();
                    double nearestPoint = double.MaxValue;

                    for (int i = 0; i < crossBeamData.Count; i++)
                    {
                        if ((crossBeamData[i] - potentialPeakPoints[j]).lenXY() < nearestPoint)
                        {
                            nearestPoint = (crossBeamData[i] - potentialPeakPoints[j]).lenXY();
                            topPoint = crossBeamData[i];
                        }
                    }

                    for (int i = 0; i < crossBeamData.Count; i++)
                    {
                        if ((crossBeamData[i] - topPoint).lenXY() < (m_crossBeamCalculationSetup.minPipeRadius_cm * m_crossBeamCalculationSetup.SelectionZone * 0.01))
                        {
                            dataPointList.Add(crossBeamData[i]);
                            indexList.Add(i);
                        }
                    }

                    pipeFindInformation.DataPointList = dataPointList;
                    pipeFindInformation.PolynomialPoints = polynomial.m_polynomialValues;
                    pipeFindInformation.PipePointsDataIndex = indexList;
                    // Each candidate's TopPoint is its own polynomial extremum, while
                    // DataPointList holds the measured points around the nearest data point.
                    pipeFindInformation.TopPoint = potentialPeakPoints[j];

                    potentialCrossBeams.Add(pipeFindInformation);
                }
                return potentialCrossBeams; 
            }

        }

        /// <summary>
        /// Finds a single candidate around the index reported by
        /// CrossBeamAnalysis.CalculateHighLowFilterNew.
        /// </summary>
        class CalculatePipeFromHighLowFit : IPipeFinderInterface
        {
            CrossBeamCalculationSetup m_crossBeamCalculationSetup;
            public CalculatePipeFromHighLowFit(CrossBeamCalculationSetup crossBeamCalculationSetup) { m_crossBeamCalculationSetup = crossBeamCalculationSetup; }

            public List<CrossBeamAnalysis.PipeFindInformation> PipeFinder(List<EVector3D> CrossBeamData)
            {
                return circleFindFromHighLowFit(CrossBeamData);
            }

            List<CrossBeamAnalysis.PipeFindInformation> circleFindFromHighLowFit(List<EVector3D> CrossBeamData)
            {
                var crossBeamAnalysis = new CrossBeamAnalysis();
                // The filter result's x component, truncated to int, is used as an index into the
                // profile.
                var indexWeightedValue = (int)crossBeamAnalysis.CalculateHighLowFilterNew(CrossBeamData, m_crossBeamCalculationSetup).x;

                List<CrossBeamAnalysis.PipeFindInformation> pipeFindInformationList = new List<CrossBeamAnalysis.PipeFindInformation>();
                // A negative index means the filter found nothing, and the result is an empty
                // list.
                if(indexWeightedValue < 0)
                {
                    return pipeFindInformationList;
                }
                var pipeFindInformation = new CrossBeamAnalysis.PipeFindInformation();
                var dataPointList = new List<EVector3D>();
                var indexList = new List<int>();

                int halfWindowNumbers = m_crossBeamCalculationSetup.numberOfPointsToFitCircle;

                // The profile point at the filter index is the centre for selecting nearby points.
                var highestPoint = CrossBeamData[indexWeightedValue];

                for (int j = 0; j < CrossBeamData.Count; j++)
                {
                    // Same horizontal selection radius as the polynomial finder, minPipeRadius_cm
                    // × SelectionZone × 0.01, with a strict comparison.
                    if ((CrossBeamData[j] - highestPoint).lenXY() < (m_crossBeamCalculationSetup.minPipeRadius_cm * m_crossBeamCalculationSetup.SelectionZone * 0.01))
                    {
                        dataPointList.Add(CrossBeamData[j]);
                        indexList.Add(j);
                    }
                }

                pipeFindInformation.DataPointList = dataPointList;
                pipeFindInformation.PipePointsDataIndex = indexList;
                // TopPoint is the measured profile point at the filter index.
                pipeFindInformation.TopPoint = CrossBeamData[indexWeightedValue];

                pipeFindInformationList.Add(pipeFindInformation);
                return pipeFindInformationList;
            }
        }

        /// <summary>
        /// Finds a single candidate around the lowest or highest measured point of the profile,
        /// selected by usePolynomialExtremum.
        /// </summary>
        class CalculatePipeFromTrench : IPipeFinderInterface
        {
            CrossBeamCalculationSetup m_crossBeamCalculationSetup;
            public CalculatePipeFromTrench(CrossBeamCalculationSetup crossBeamCalculationSetup) { m_crossBeamCalculationSetup = crossBeamCalculationSetup; }

            public List<CrossBeamAnalysis.PipeFindInformation> PipeFinder(List<EVector3D> CrossBeamData)
            {
                return circleFindFromMaximumvalue(CrossBeamData);
            }

            List<CrossBeamAnalysis.PipeFindInformation> circleFindFromMaximumvalue(List<EVector3D> CrossBeamData)
            {
                var crossBeamAnalysis = new CrossBeamAnalysis();

                // The index stays -1 unless the switch below finds a point, which covers both an
                // empty profile and an unhandled mode.
                var indexWeightedValue = -1;
                var weightedValue = Double.MinValue;

                // Mode 0 searches for the smallest z, for example a trench floor, and mode 1 for
                // the largest z. Any other value skips both loops.
                switch (m_crossBeamCalculationSetup.usePolynomialExtremum)
                {
                    case 0:
                        weightedValue = Double.MaxValue;
                        for (int j = 0; j < CrossBeamData.Count; j++)
                        {
                            // Strict comparison keeps the first point when several share the
                            // extreme height. For z values 3, 1, 1, index 1 is chosen.
                            if (CrossBeamData[j].z < weightedValue)
                            {
                                weightedValue = CrossBeamData[j].z;
                                indexWeightedValue = j;
                            }
                        }
                        break;
                    case 1:
                        weightedValue = Double.MinValue;
                        for (int j = 0; j < CrossBeamData.Count; j++)
                        {
                            if (CrossBeamData[j].z > weightedValue)
                            {
                                weightedValue = CrossBeamData[j].z;
                                indexWeightedValue = j;
                            }
                        }
                        break;
                }
                

                // No point was chosen, so an empty list is returned before any indexing.
                if (indexWeightedValue < 0)
                {
                    return new List<CrossBeamAnalysis.PipeFindInformation>();
                }

                // The index is read back as the x component of a 2D vector built from it, so the
                // check below tests the same index.
                int indexWeightedXY = (int)new EVector2D(indexWeightedValue, CrossBeamData[indexWeightedValue].z).x;

                List<CrossBeamAnalysis.PipeFindInformation> pipeFindInformationList = new List<CrossBeamAnalysis.PipeFindInformation>();
                if (indexWeightedXY < 0)
                {
                    return pipeFindInformationList;
                }
                var pipeFindInformation = new CrossBeamAnalysis.PipeFindInformation();
                var dataPointList = new List<EVector3D>();
                var indexList = new List<int>();

                int halfWindowNumbers = m_crossBeamCalculationSetup.numberOfPointsToFitCircle;

                // The chosen extreme point is the centre of the horizontal selection circle.
                var highestPoint = CrossBeamData[indexWeightedXY];

                for (int j = 0; j < CrossBeamData.Count; j++)
                {
                    if ((CrossBeamData[j] - highestPoint).lenXY() < (m_crossBeamCalculationSetup.minPipeRadius_cm * m_crossBeamCalculationSetup.SelectionZone * 0.01))
                    {
                        dataPointList.Add(CrossBeamData[j]);
                        indexList.Add(j);
                    }
                }

                pipeFindInformation.DataPointList = dataPointList;
                pipeFindInformation.PipePointsDataIndex = indexList;
                pipeFindInformation.TopPoint = CrossBeamData[indexWeightedXY];

                pipeFindInformationList.Add(pipeFindInformation);
                return pipeFindInformationList;
            }
        }

        /// <summary>
        /// Holds a sliding-window curvature analysis that locates a circle-like section of the
        /// profile and fits polynomials to the parts on either side of it.
        /// </summary>
        class CalculatePipeFromCurvature : IPipeFinderInterface
        {
            CrossBeamCalculationSetup m_crossBeamCalculationSetup;
            public CalculatePipeFromCurvature(CrossBeamCalculationSetup crossBeamCalculationSetup) { m_crossBeamCalculationSetup = crossBeamCalculationSetup; }

            public List<CrossBeamAnalysis.PipeFindInformation> PipeFinder(List<EVector3D> CrossBeamData)
            {
                return null;
            }

            /// <summary>
            /// Estimates curvature for each 5-point window, picks the window whose radius is
            /// closest to the minimum pipe radius, fits a circle to six points from that position,
            /// and samples polynomials for the profile left and right of it.
            /// </summary>
            private CrossBeamAnalysis.CrossBeamInformation calculateCirclesFromCurvature(List<EVector3D> CrossBeamData)
            {
                var returnObject = new CrossBeamAnalysis.CrossBeamInformation();

                List<EVector3D> points = new List<EVector3D>();
                List<EVector3D> crossBeamDataCircle = new List<EVector3D>();

                double minRadius = m_crossBeamCalculationSetup.minPipeRadius_cm;
                double maxRadius = m_crossBeamCalculationSetup.maxPipeRadius_cm;
                int numberOfPoints = m_crossBeamCalculationSetup.numberOfPointsToFitCircle;

                double minCurvature = 1 / minRadius;  //Inverse curvature, to curvature: Multiply with meters

                points = CrossBeamData;

                int middleCircleIndex = -1;

                // A single least-squares plane through the whole profile gives the 2D frame in
                // which every window is fitted.
                var planeFromAllPoints = new EPlane(points, EPlane.FitMethod.LeastSquareSVD);

                List<double> circleFitCurvatureList = new List<double>();
                List<double> circleFitRadiusList = new List<double>();
                List<EVector3D> pointWithLargestCurvature = new List<EVector3D>();
                List<double> radiusList = new List<double>();

                int largestCurvatureCounter = 0;

                // Windows start at indices 0 through Count − 8. For 20 points that is indices 0 to
                // 12, and each window uses 5 consecutive points.
                for (int circleSample = 0; circleSample < points.Count - 7; circleSample++)
                {
                    var listOfcirclePoints = new List<EVector3D>();

                    for (int selectedCircleSample = 0; selectedCircleSample < 5; selectedCircleSample++)
                    {
                        listOfcirclePoints.Add(points[circleSample + selectedCircleSample]);
                    }

                    //Find angles of intersection

                    double curvature = 0;

                    // Applies Heron's formula to three distances and takes 4·s/(a·b·c), which for
                    // a true triangle is one over its circumradius. The three values are averaged
                    // below.
                    for (int circlePoint = 0; circlePoint < 3; circlePoint++)
                    {
                        var pointA = (listOfcirclePoints[circlePoint] - listOfcirclePoints[2]).len();
                        var pointB = (listOfcirclePoints[circlePoint + 1] - listOfcirclePoints[3]).len();
                        var pointC = (listOfcirclePoints[circlePoint + 2] - listOfcirclePoints[4]).len();

                        var s = 0.25 * Math.Sqrt((pointA + pointB + pointC) * (pointB + pointC - pointA) * (pointC + pointA - pointB) * (pointA + pointB - pointC));

                        curvature = curvature + ((4 * s) / (pointA * pointB * pointC));
                    }

                    curvature = curvature / 3;
                    circleFitCurvatureList.Add(curvature);

                    //Project circle onto plane.
                    List<EVector3D> projectedPointCircle = new List<EVector3D>();

                    for (int i = 0; i < 5; i++)
                    {
                        projectedPointCircle.Add(planeFromAllPoints.OrtogonalProjectionOntoPlane(listOfcirclePoints[i]));
                    }

                    // (0, −Nz, Ny) has zero dot product with the plane normal, and crossing it
                    // with the normal gives a second perpendicular direction. Together they form
                    // an in-plane axis pair once normalized.
                    var n1 = new EVector3D(0, -1 * planeFromAllPoints.m_N.z, planeFromAllPoints.m_N.y);
                    var n2 = planeFromAllPoints.m_N.cross(n1);

                    n1 = n1.normalize();
                    n2 = n2.normalize();

                    var projectedPoints = new List<EVector2D>();

                    for (int i = 0; i < projectedPointCircle.Count; i++)
                    {
                        // Coordinates are measured from the first projected point of the window,
                        // so each window has its own local origin.
                        var tempPoint = projectedPointCircle[i] - projectedPointCircle[0];
                        var tempx2 = (n1.x * tempPoint.x + (n1.y * tempPoint.y) + (n1.z * tempPoint.z));
                        var tempy2 = (n2.x * tempPoint.x + (n2.y * tempPoint.y) + (n2.z * tempPoint.z));

                        var newPoint = new EVector2D(tempx2, tempy2);
                        projectedPoints.Add(newPoint);
                    }

                    // Only the first three projected points are used here, for the three-point
                    // circle centre call below.
                    var tempProjectedPoints = new List<EVector2D>();

                    for (int i = 0; i < 3; i++)
                    {
                        var tempPoint = projectedPointCircle[i] - projectedPointCircle[0];
                        var tempx2 = (n1.x * tempPoint.x + (n1.y * tempPoint.y) + (n1.z * tempPoint.z));
                        var tempy2 = (n2.x * tempPoint.x + (n2.y * tempPoint.y) + (n2.z * tempPoint.z));

                        var newPoint = new EVector2D(tempx2, tempy2);
                        tempProjectedPoints.Add(newPoint);
                    }

                    var curvPo2 = ECircle.GetCircleCenter2D(tempProjectedPoints[0], tempProjectedPoints[1], tempProjectedPoints[2]);

                    // Counts consecutive windows with curvature between 0.04 and 0.1. The first
                    // four in-range windows only raise the counter, the fifth and later ones
                    // record their first point, and any out-of-range window resets the count to
                    // zero.
                    if(curvature > 0.04 && curvature < 0.1)
                    {
                        if(largestCurvatureCounter > 3)
                        {
                            pointWithLargestCurvature.Add(listOfcirclePoints[0]);
                        }
                        else
                        {
                            largestCurvatureCounter++;
                        }
                    }
                    else
                    {
                        largestCurvatureCounter = 0;
                    }

                    // Least-squares circle through all five projected points. A null result skips
                    // this window's fit score.
                    var returnValues = ECircle.GetCircleValuesFromPoints(projectedPoints);

                    if (returnValues != null)
                    {
                        // The returned coefficients are read as D, E, F of x² + y² + 2Dx + 2Ey + F
                        // = 0: the centre is (−D, −E) and the radius is √|D² + E² − F|.
                        var x_m = -returnValues[0];
                        var y_m = -returnValues[1];

                        var radius = Math.Sqrt(Math.Abs(x_m * x_m + y_m * y_m - returnValues[2]));

                        radiusList.Add(curvature);

                        var circleFit = 0.0;

                        // The fit score sums the absolute radial deviation of every window point
                        // from the fitted circle, so lower means rounder.
                        for (int i = 0; i < projectedPoints.Count; i++)
                        {
                            var TempRadius = Math.Sqrt(Math.Pow(x_m - projectedPoints[i].x, 2) + Math.Pow(y_m - projectedPoints[i].y, 2));
                            circleFit += Math.Abs(TempRadius - radius);
                        }


                        // Radii outside 13 to 18 get a score of 100000, which pushes such windows
                        // out of any later search for the smallest score.
                        if (radius < 13 || radius > 18)
                        {
                            circleFit = 100000;
                        }

                        circleFitRadiusList.Add(circleFit);
                    }
                }

                double minCurvatureValue = Double.MaxValue;

                // Chooses the window whose radius 1/curvature is closest to minRadius. For
                // example, with minRadius 15, a curvature of 0.0625 gives a radius of 16 and a
                // difference of 1.
                for (int j = 0; j < circleFitRadiusList.Count; j++)
                {
                    var diff = Math.Abs(minRadius - (1 / circleFitCurvatureList[j]));
                    if (diff < minCurvatureValue)
                    {
                        minCurvatureValue = diff;
                        middleCircleIndex = j;
                    }
                }

                // No window produced a fit score, so an empty result object is returned.
                if (middleCircleIndex == -1)
                {
                    return new CrossBeamAnalysis.CrossBeamInformation();
                }

                // Takes six consecutive profile points starting at the chosen window for the final
                // circle fit.
                for (int i = 0; i < 6; i++)
                {
                    crossBeamDataCircle.Add(points[middleCircleIndex + (0 + i)]);
                }

                //Choose selection of circle in front of and behind circle.

                List<EVector3D> firstPart = new List<EVector3D>();
                List<EVector3D> secondPart = new List<EVector3D>();

                // The left side stops four points before the chosen window, and the right side
                // below starts nine points after it. This leaves a gap around the circle section
                // so that the side fits exclude it.
                for (int i = 0; i < Math.Max(middleCircleIndex - 4, 0); i++)
                {
                    var temp = new EVector3D(points[i].x, points[i].y, points[i].z);
                    firstPart.Add(temp);
                }

                for (int i = middleCircleIndex + 9; i < points.Count; i++)
                {
                    var temp = new EVector3D(points[i].x, points[i].y, points[i].z);
                    secondPart.Add(temp);
                }

                List<EVector3D> circlePoints = new List<EVector3D>();

                List<EVector3D> firstPartPlane = new List<EVector3D>();
                List<EVector3D> secondPartPlane = new List<EVector3D>();

                // Refits the whole-profile plane and projects the circle points and both side
                // parts onto it.
                var plane = new EPlane(points, EPlane.FitMethod.LeastSquareSVD);

                for (int i = 0; i < crossBeamDataCircle.Count; i++)
                {
                    circlePoints.Add(plane.OrtogonalProjectionOntoPlane(crossBeamDataCircle[i]));
                }

                for (int i = 0; i < firstPart.Count; i++)
                {
                    firstPartPlane.Add(plane.OrtogonalProjectionOntoPlane(firstPart[i]));
                }

                for (int i = 0; i < secondPart.Count; i++)
                {
                    secondPartPlane.Add(plane.OrtogonalProjectionOntoPlane(secondPart[i]));
                }

                // Rebuilds the same in-plane axis pair used during the window scan, now for the
                // final plane.
                var n1Axis = new EVector3D(0, -1 * plane.m_N.z, plane.m_N.y);
                var n2Axis = plane.m_N.cross(n1Axis);
                var n1Len = n1Axis.dot(plane.m_N);
                var n2Len = n2Axis.dot(plane.m_N);

                n1Axis = n1Axis.normalize();
                n2Axis = n2Axis.normalize();

                var projectedCirclePoints = new List<EVector2D>();

                // Converts the six circle points to 2D coordinates relative to the first circle
                // point.
                for (int i = 0; i < circlePoints.Count; i++)
                {
                    var tempPoint = circlePoints[i] - circlePoints[0];
                    var tempx2 = (n1Axis.x * tempPoint.x + (n1Axis.y * tempPoint.y) + (n1Axis.z * tempPoint.z));
                    var tempy2 = (n2Axis.x * tempPoint.x + (n2Axis.y * tempPoint.y) + (n2Axis.z * tempPoint.z));

                    var newPoint = new EVector2D(tempx2, tempy2);
                    projectedCirclePoints.Add(newPoint);
                }
                


                List<EVector3D> firstPartPlaneEstimated = new List<EVector3D>();
                List<EVector3D> secondPartPlaneEstimated = new List<EVector3D>();


                double start = 0;
                double stepSize = 0.05;

                var polynomialDegree = m_crossBeamCalculationSetup.polynomialDegree;

                 

                // Side points are scaled by 0.01 before fitting and the sampled values are scaled
                // by 100 afterward, so the estimate comes back in the original units.
                for (int i = 0; i < firstPartPlane.Count; i++)
                {
                    firstPartPlane[i] = new EVector3D(firstPartPlane[i] * 0.01);
                }

                // Samples the fitted side polynomial along n2Axis from 0 in steps of 0.05. The
                // loop ends only when FitPolynomialAndGetValueAt returns null.
                while (true)
                {
                    var returnValue = Polynom.FitPolynomialAndGetValueAt(firstPartPlane, n2Axis, start, polynomialDegree);

                    if (returnValue == null)
                    {
                        break;
                    }
                                     

                    firstPartPlaneEstimated.Add(new EVector3D(returnValue.x * 100, returnValue.y * 100, returnValue.z * 100));
                    start += stepSize;
                }

                // The sampling position restarts at zero so the right side is sampled from the
                // same starting point.
                start = 0;

                for (int i = 0; i < secondPartPlane.Count; i++)
                {
                    secondPartPlane[i] = new EVector3D(secondPartPlane[i] * 0.01);
                }

                while (true)
                {
                    var returnValue = Polynom.FitPolynomialAndGetValueAt(secondPartPlane, n2Axis, start, polynomialDegree);

                    if (returnValue == null)
                    {
                        break;
                    }

                    secondPartPlaneEstimated.Add(new EVector3D(returnValue.x * 100, returnValue.y * 100, returnValue.z * 100));
                    start += stepSize;
                }

                // The sampled side curves are stored in the result, separate from the circle
                // outline.
                returnObject.LeftSidePolynomial.DataPointList = firstPartPlaneEstimated;
                returnObject.RightSidePolynomial.DataPointList = secondPartPlaneEstimated;
                
                for (int i = 0; i < crossBeamDataCircle.Count; i++)
                {
                    var checkLength = n1Axis * projectedCirclePoints[i].x + n2Axis * projectedCirclePoints[i].y + circlePoints[0] - circlePoints[i];
                    double length = checkLength.len();
                }

                // Fits the final circle in 2D and reads its centre and radius with the same
                // coefficient convention as the window fits.
                var returnValue2 = ECircle.GetCircleValuesFromPoints(projectedCirclePoints);

                if (returnValue2 != null)
                {
                    var x_m = -returnValue2[0];
                    var y_m = -returnValue2[1];
                    var radius = Math.Sqrt(Math.Abs(x_m * x_m + y_m * y_m - returnValue2[2]));

                    var line = new List<EVector2D>();

                    double w = 0.0;

                    // Forty steps of about π/20 each make one full turn, giving 40 outline points
                    // that start one step past angle zero.
                    for (int i = 0; i < 40; i++)
                    {
                        w = w + 0.15707963267948965579989817342720925807952880859375;
                        line.Add(new EVector2D(x_m + radius * Math.Cos(w), y_m + radius * Math.Sin(w)));
                    }

                    var plotPoints = new List<EVector3D>();

                    for (int i = 0; i < line.Count; i++)
                    {
                        // Maps each 2D outline point back to 3D on the plane, using the axis pair
                        // and the first circle point as origin.
                        plotPoints.Add(n1Axis * line[i].x + n2Axis * line[i].y + circlePoints[0]);
                    }

                    returnObject.cirkelPoints = plotPoints;
                }

                return returnObject;
            }
        }

        /// <summary>
        /// Holds a sliding-window circle fit that scores each window by how close its radius is to
        /// the configured radius limits.
        /// </summary>
        class CalculatePipeFromRadius : IPipeFinderInterface
        {
            CrossBeamCalculationSetup m_crossBeamCalculationSetup;
            public CalculatePipeFromRadius(CrossBeamCalculationSetup crossBeamCalculationSetup) { m_crossBeamCalculationSetup = crossBeamCalculationSetup; }

            public List<CrossBeamAnalysis.PipeFindInformation> PipeFinder(List<EVector3D> CrossBeamData)
            {
                return null;
            }

            private List<EVector3D> circleFindBestCircleIndexFixRadius(List<EVector3D> CrossBeamData)
            {
                List<EVector3D> points = CrossBeamData;
                List<EVector3D> circlePoints = new List<EVector3D>();

                int numberOfPoints = m_crossBeamCalculationSetup.numberOfPointsToFitCircle;

                var planeFromAllPoints = new EPlane(points, EPlane.FitMethod.LeastSquareSVD);

                List<double> potentialCircleCalculation = new List<double>();

                // Uses windows of numberOfPointsToFitCircle consecutive points. With 20 points and
                // a window of 5, the start index runs from 0 to 13.
                for (int circleSample = 0; circleSample < points.Count - numberOfPoints - 1; circleSample++)
                {
                    var listOfcirclePoints = new List<EVector3D>();

                    for (int selectedCircleSample = 0; selectedCircleSample < numberOfPoints; selectedCircleSample++)
                    {
                        listOfcirclePoints.Add(points[circleSample + selectedCircleSample]);
                    }

                    // Each window gets its own least-squares plane, and its points are projected
                    // onto that plane before the 2D fit.
                    var plane = new EPlane(listOfcirclePoints, EPlane.FitMethod.LeastSquareSVD);
                    var projectedPointCircle = new List<EVector3D>();

                    for (int i = 0; i < numberOfPoints; i++)
                    {
                        projectedPointCircle.Add(plane.OrtogonalProjectionOntoPlane(listOfcirclePoints[i]));
                    }

                    var normalVectorTemp = plane.m_N;

                    // The first axis is built from the window plane's normal, and the second is
                    // the whole-profile normal crossed with it.
                    var normalVector = new EVector3D(0, -1 * plane.m_N.z, plane.m_N.y);
                    var n0Temp = planeFromAllPoints.m_N.cross(normalVector);

                    normalVector = normalVector.normalize();
                    n0Temp = n0Temp.normalize();

                    var projectedPoints = new List<EVector2D>();

                    for (int i = 0; i < projectedPointCircle.Count; i++)
                    {
                        var tempPoint = projectedPointCircle[i] - projectedPointCircle[0];
                        var tempx2 = (normalVector.x * tempPoint.x + (normalVector.y * tempPoint.y) + (normalVector.z * tempPoint.z));
                        var tempy2 = (n0Temp.x * tempPoint.x + (n0Temp.y * tempPoint.y) + (n0Temp.z * tempPoint.z));

                        var newPoint = new EVector2D(tempx2, tempy2);
                        projectedPoints.Add(newPoint);
                    }

                    // A null circle fit adds no score for that window.
                    var returnValues = ECircle.GetCircleValuesFromPoints(projectedPoints);

                    if (returnValues != null)
                    {
                        var x_m = -returnValues[0];
                        var y_m = -returnValues[1];
                        var radius = Math.Sqrt(Math.Abs(x_m * x_m + y_m * y_m - returnValues[2]));
                        // Score is (r − min)² + (r − max)², which is smallest at the midpoint of
                        // the two radii. For min 10 and max 20, r = 15 scores 50 and r = 12 scores
                        // 68.
                        potentialCircleCalculation.Add(Math.Pow(radius - (double)(m_crossBeamCalculationSetup.minPipeRadius_cm), 2) + Math.Pow(radius - (double)(m_crossBeamCalculationSetup.maxPipeRadius_cm), 2));
                    }
                }

                double minCurvatureValue = Double.MaxValue;

                for (int j = 0; j < potentialCircleCalculation.Count; j++)
                {
                    if (potentialCircleCalculation[j] < minCurvatureValue)
                    {
                        minCurvatureValue = potentialCircleCalculation[j];
                    }
                }

                return circlePoints;
            }
        }
    }
}
