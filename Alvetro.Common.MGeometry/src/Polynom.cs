/*
 * Fits polynomials that give z as a function of distance along a run of 3D points, evaluates them,
 * scores the fit and marks notable points on the fitted curve. Each degree-based fit builds a
 * matrix of powers of every point's abscissa and factors it with SVD. The z values are then
 * multiplied by those factors, with each nonzero diagonal value of Sigma inverted and zeros kept
 * at zero, giving coefficients lowest power first. The first constructor fits on signed cumulative
 * path distance and stores the per-point distances; findCriticalPoints() then samples the
 * polynomial and maps sample distances back to xy through findPosition. The second constructor
 * projects the points onto a fitted plane, fits, samples the curve at a fixed xy step and labels
 * those samples with the public findCriticalPoints overload, while the static members fit and
 * evaluate without touching instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
	public class Polynom
	{
		/// <summary>
		/// Degree asked for by the caller; the fits use one more coefficient than this, capped at
		/// the number of points.
		/// </summary>
		public int m_PolynomialDegree;
		/// <summary>
		/// Input points as passed to the first constructor; findPosition interpolates between them,
		/// so they must stay in step with m_accumulatedDistance.
		/// </summary>
		public List<EVector3D> m_dataValues = new List<EVector3D>();
		/// <summary>
		/// After the first constructor: one entry per input point with the same xy and the fitted
		/// z. After the second: evenly spaced samples along the chord with the fitted z.
		/// </summary>
		public List<EVector3D> m_polynomialValues = new List<EVector3D>();
		public List<EVector3D> m_CriticalPoints = new List<EVector3D>();
		/// <summary>
		/// Filled by the findCriticalPoints overloads; the public overload replaces the minimum,
		/// maximum, inclination and inflection lists, the private one appends to them.
		/// </summary>
		public List<EVector3D> m_mimimumPoints = new List<EVector3D>();
		public List<EVector3D> m_maksimumPoints = new List<EVector3D>();
		public List<EVector3D> m_saddlePoints = new List<EVector3D>();
		public List<EVector3D> m_inclination = new List<EVector3D>();
		public List<EVector3D> m_inflectionPoints = new List<EVector3D>();
		/// <summary>
		/// Coefficients lowest power first, value = sum of c[j]·d^j; set only by the first
		/// constructor, so after the second constructor it stays empty and GetValueAt returns 0.
		/// </summary>
		private List<double> m_polynomialConstants = new List<double>();
		/// <summary>
		/// One signed cumulative distance per input point, starting at 0; entry i is the sum of the
		/// first i entries of m_distanceBetweenDataPoints, which has one entry fewer.
		/// </summary>
		private List<double> m_accumulatedDistance = new List<double>();
		private List<double> m_distanceBetweenDataPoints = new List<double>();

		/// <summary>
		/// Fit scores; they stay 0 when a constructor returns early.
		/// </summary>
		public double m_AIC;
		public double m_BIC;
		public double m_Rsqr;
		public double m_RadjSqr;
		/// <summary>
		/// Signed path length of the whole input, equal to the last accumulated distance; the
		/// private findCriticalPoints samples from 0 up to this.
		/// </summary>
		public double m_totalDistance;
		public List<double> m_polynomialZValues = new List<double>();

		public Polynom(List<EVector3D> dataPoints, int polynomialDegree)
		{
			m_dataValues = dataPoints;
			m_PolynomialDegree = polynomialDegree;

			// FitPolynomial1 measures each point by the same signed cumulative distance the loop
			// below rebuilds, so evaluating at currentDistance reproduces the fit at each data
			// point.
			m_polynomialConstants = FitPolynomial1(dataPoints, polynomialDegree);
			// Null comes back for an empty list or a null matrix product; the object then keeps
			// empty lists and zero scores.
			if (m_polynomialConstants == null)
				return;
			List<double> dataYValues = new List<double>();
			List<double> polynomialYValues = new List<double>();
			m_polynomialValues = new List<EVector3D>();
			double currentDistance = 0;
			for (int i = 0; i < dataPoints.Count; i++)
			{
				double distBetweenDataPoints = 0;
				if (i > 0)
				{
					// Example: from (0,0) to (3,4) the step is 5; from (3,4) to (0,4) it is 3,
					// made -3 below because x decreases, so the accumulated distances are 0, 5, 2.
					distBetweenDataPoints = Math.Sqrt(Math.Pow(dataPoints[i - 1].x - dataPoints[i].x, 2) + Math.Pow(dataPoints[i - 1].y - dataPoints[i].y, 2));
					// don't know how correct the next statement is.
					if (dataPoints[i - 1].x - dataPoints[i].x > 0)
						distBetweenDataPoints *= -1;
					// Added only for i > 0, so entry i-1 is the segment that ends at point i;
					// findPosition indexes it that way.
					m_distanceBetweenDataPoints.Add(distBetweenDataPoints);
				}
				currentDistance += distBetweenDataPoints;
				m_accumulatedDistance.Add(currentDistance);
				double newValue = 0;
				// Evaluates the fitted polynomial at this point's distance by summing c[j]·d^j.
				for (int j = 0; j < m_polynomialConstants.Count; j++)
					newValue += m_polynomialConstants[j] * Math.Pow(currentDistance, j);
				polynomialYValues.Add(newValue);
				dataYValues.Add(dataPoints[i].z);
				m_polynomialValues.Add(new EVector3D(dataPoints[i].x, dataPoints[i].y, newValue));
			}
			m_totalDistance = currentDistance;
			// These are this class's own statistics, comparing data z with fitted z at the same
			// points; the degree, not the coefficient count, is passed as the degree of freedom.
			m_BIC = CalculateBIC(dataYValues, polynomialYValues, m_PolynomialDegree);
			m_AIC = CalculateAIC(dataYValues, polynomialYValues, m_PolynomialDegree);
			m_Rsqr = CalculateRsquare(dataYValues, polynomialYValues);
			m_RadjSqr = CalculateAdjustedRsquare(dataYValues, polynomialYValues, m_PolynomialDegree);
			// Runs last because it reads m_totalDistance, m_accumulatedDistance and the
			// coefficients, which must all be set first.
			findCriticalPoints();
		}

		/// <summary>
		/// Returns the field's own list, so changing its contents changes what GetValueAt
		/// evaluates.
		/// </summary>
		public List<double> GetPolynomiumConstants() { return m_polynomialConstants; }

		/// <summary>
		/// Projects the points onto a plane fitted to them, fits the polynomial in that frame and
		/// samples it every polynomialresolution xy units from the first to the last projected
		/// point. polynomialresolution must be positive or the sampling loop never ends;
		/// inclination is the slope threshold handed to findCriticalPoints. Fewer than two points,
		/// or a plane with no normal, leave every list empty and the scores at 0.
		/// </summary>
		public Polynom(List<EVector3D> dataPoints, int polynomialDegree, double polynomialresolution, bool UseSecondaryMaksimumFind = false, double inclination = 0.5)
		{
			if (dataPoints.Count < 2)
				return;

			List<EVector3D> sortedPointsForTransform = dataPoints;
			sortedPointsForTransform = Geometry.scale(sortedPointsForTransform, 1.0);
			List<EVector3D> TransformedDatapoints;
			// Middle element by index: 5 points give index 2, and 4 points also give index 2.
			EVector3D Center = new EVector3D(sortedPointsForTransform[(int)(sortedPointsForTransform.Count * 0.5)]);
			// Picks the sort axis by whether the first point lies farther from the middle one in x
			// or in y, so the sorted order follows the run's main direction.
			if (Math.Abs(Center.x - sortedPointsForTransform[0].x) > Math.Abs(Center.y - sortedPointsForTransform[0].y))
			{
				TransformedDatapoints = new List<EVector3D>(sortedPointsForTransform.OrderBy(x => x.x));
				for (int i = 0; i < sortedPointsForTransform.Count; i++)
				{
					// Centering changes only x and y; z is kept as it is for the plane fit.
					TransformedDatapoints[i].x = TransformedDatapoints[i].x - Center.x;
					TransformedDatapoints[i].y = TransformedDatapoints[i].y - Center.y;
				}
			}
			else
			{
				TransformedDatapoints = new List<EVector3D>(sortedPointsForTransform.OrderBy(x => x.y));
				for (int i = 0; i < sortedPointsForTransform.Count; i++)
				{
					TransformedDatapoints[i].x = TransformedDatapoints[i].x - Center.x;
					TransformedDatapoints[i].y = TransformedDatapoints[i].y - Center.y;
				}
			}
			EPlane plane = new EPlane(TransformedDatapoints, EPlane.FitMethod.leastSquareFitSVD2DVertical);
			if (plane.m_N == null)
				return;
			List<EVector3D> OrtoganalProgectedPoints = new List<EVector3D>();
			// Moves the plane's point back by Center so the projection below works in uncentered
			// coordinates.
			plane.m_P = plane.m_P + Center;
			// If the scaling is very small then the svd fails. 
			// If the scaling is very large then the the values become so large that the fitting fails due to calculations
			// with far to large values.
			// Therefore scaling the coordinates to em's and scaling the points to km's seems to work.
			double scaleXY = 0.001;
			// scaleZ is the inverse of scaleXY, so multiplying by it after the fit restores the
			// input xy scale: 2500 becomes 2.5 for the fit and 2500 again afterwards.
			double scaleZ = 1000;


			for (int i = 0; i < TransformedDatapoints.Count; i++)
			{
				// Center is added back before projecting, so the projected points lie in the
				// input's own xy frame and only the plane fit saw centered values.
				EVector3D point = plane.OrtogonalProjectionOntoPlane(new EVector3D(TransformedDatapoints[i].x + Center.x, TransformedDatapoints[i].y + Center.y, TransformedDatapoints[i].z));
				double X = scaleXY * point.x;
				double Y = scaleXY * point.y;
				OrtoganalProgectedPoints.Add(new EVector3D(X, Y, point.z));
			}

			List<double> PolynomiumConstatns = FitPolynomial1(OrtoganalProgectedPoints, polynomialDegree);
			// Fitted z at each projected point; the abscissa here is the straight xy distance from
			// the first projected point, negative when a point's x is below the first point's x.
			List<double> yValuesOfFit = FitPolynomialAndGetValueAt(PolynomiumConstatns, OrtoganalProgectedPoints, OrtoganalProgectedPoints, polynomialDegree);
			List<double> yValuesData = new List<double>();
			for (int i = 0; i < OrtoganalProgectedPoints.Count; i++)
			{
				yValuesData.Add(OrtoganalProgectedPoints[i].z);
			}
			// Scores come from EStatistics, not from this class's static methods of the same names
			// used by the first constructor.
			m_Rsqr = Alvetro.Common.MGeometry.EStatistics.CalculateRsquare(yValuesData, yValuesOfFit);
			m_RadjSqr = Alvetro.Common.MGeometry.EStatistics.CalculateAdjustedRsquare(yValuesData, yValuesOfFit, polynomialDegree);
			m_BIC = Alvetro.Common.MGeometry.EStatistics.CalculateBIC(yValuesData, yValuesOfFit, polynomialDegree);
			m_AIC = Alvetro.Common.MGeometry.EStatistics.CalculateAIC(yValuesData, yValuesOfFit, polynomialDegree);

			List<EVector3D> DrawPoints = new List<EVector3D>();
			double minX = double.MaxValue;
			int minXIndex = 0;
			for (int i = 0; i < yValuesOfFit.Count; i++)
			{
				EVector3D pt = new EVector3D(OrtoganalProgectedPoints[i].x, OrtoganalProgectedPoints[i].y, yValuesOfFit[i]);
				if (pt.x < minX)
				{
					minX = pt.x;
					minXIndex = i;
				}
				DrawPoints.Add(new EVector3D(pt.x * scaleZ, pt.y * scaleZ, pt.z));
			}

			EVector3D minXPos = DrawPoints[minXIndex];

			double currentDist = 0;
			List<EVector3D> polynomialPoints = new List<EVector3D>();
			// Chord length between the first and last projected points, brought back to input xy
			// units by scaleZ.
			double difLength = (OrtoganalProgectedPoints[0] - OrtoganalProgectedPoints[OrtoganalProgectedPoints.Count - 1]).lenXY() * scaleZ;

			double stepsize = polynomialresolution;
			// Offset from the first to the last point in scaled units with z cleared, so samples
			// move only in xy.
			EVector3D xyDirection = OrtoganalProgectedPoints[OrtoganalProgectedPoints.Count - 1] - OrtoganalProgectedPoints[0];
			xyDirection.z = 0;
			// Samples at 0, step, 2·step and so on while below difLength: chord 10 and step 3 give
			// 0, 3, 6 and 9; the end point itself is never sampled because the test is strict.
			while (currentDist < difLength)
			{
				// currentDist/difLength is the fraction of the chord covered, so the scaled-unit
				// offset needs no further rescaling.
				polynomialPoints.Add(OrtoganalProgectedPoints[0] + xyDirection * currentDist / difLength);
				currentDist += stepsize;
			}

			// If the fit returned null this is an empty list, and the Min below then produces no
			// samples.
			List<double> polynomialValues = FitPolynomialAndGetValueAt(PolynomiumConstatns, OrtoganalProgectedPoints, polynomialPoints, polynomialDegree);

			List<EVector3D> polynomialPointsOrtogonal = new List<EVector3D>();
			double polyNewSize = Math.Min(polynomialPoints.Count, polynomialValues.Count);
			for (int i = 0; i < polyNewSize; i++)
			{
				// xy is returned to input scale; z is the fitted value, not the projected z.
				EVector3D point = new EVector3D(polynomialPoints[i].x * scaleZ, polynomialPoints[i].y * scaleZ, polynomialValues[i]);
				polynomialPointsOrtogonal.Add(new EVector3D(point.x, point.y, point.z));
			}
			m_polynomialValues = polynomialPointsOrtogonal;

			// Labels the samples, so slopes are measured as z change per input xy unit.
			findCriticalPoints(polynomialPointsOrtogonal, inclination);
		}


		/// <summary>
		/// Samples the first constructor's polynomial about ten times per unit of m_totalDistance
		/// and labels samples by comparing each with its neighbours, mapping its distance to xy
		/// with findPosition. Samples run from 0 upwards only.
		/// </summary>
		private void findCriticalPoints()
		{
			double val1, val2, val3;

			List<double> Points = new List<double>();
			double totalDistance = m_totalDistance;
			// Example: total 25.6 gives Max 25, step 25.6/25·0.1 = 0.1024 and 250 samples from 0
			// to 25.4976. A total below 1 gives Max 0 and no samples.
			int Max = (int)totalDistance;
			double stepSize = totalDistance / Max * 0.1;
			double currentDistance = 0;
			for (int i = 0; i < Max * 10; i++)
			{
				double newValue = 0;
				for (int j = 0; j < m_polynomialConstants.Count; j++)
				{
					newValue += m_polynomialConstants[j] * Math.Pow(currentDistance, j);
				}
				Points.Add(newValue);
				currentDistance += stepSize;
			}
			// Each window of samples i..i+3 labels sample i+1; the branches are tried in order, so
			// a minimum or maximum is never also tested as inclination or inflection, and the last
			// two samples are never labelled.
			for (int i = 0; i < Points.Count - 3; i++)
			{
				val1 = Points[i];
				val2 = Points[i + 1];
				val3 = Points[i + 2];
				double dif1 = val1 - val2;
				double dif2 = val2 - val3;
				double dif3 = val3 - Points[i + 3];
				// |dif| − stepSize equals stepSize·(|slope| − 1), so each abs value measures how
				// far the local slope magnitude is from 1; the inclination branch picks the sample
				// where the middle one is smallest. Example: step 0.1 and a change of 0.1 give 0.
				double abs1 = Math.Abs(Math.Abs(dif1) - stepSize);
				double abs2 = Math.Abs(Math.Abs(dif2) - stepSize);
				double abs3 = Math.Abs(Math.Abs(dif3) - stepSize);
				//minimum
				if ((val1 > val2) && (val3 > val2))
				{
					// (i+1)·stepSize is the distance of the middle sample val2, which findPosition
					// turns into xy; the other branches use the same mapping.
					double newCurrentDistance = (i + 1) * stepSize;
					EVector2D value = findPosition(newCurrentDistance);
					m_mimimumPoints.Add(new EVector3D(value.x, value.y, val2));
				}
				//maximum
				else if ((val1 < val2) && (val3 < val2))
				{
					double newCurrentDistance = (i + 1) * stepSize;
					EVector2D value = findPosition(newCurrentDistance);
					m_maksimumPoints.Add(new EVector3D(value.x, value.y, val2));
				}
				//inclinations
				else if ((abs1 > abs2) && (abs3 > abs2))
				{
					double newCurrentDistance = (i + 1) * stepSize;
					EVector2D value = findPosition(newCurrentDistance);
					m_inclination.Add(new EVector3D(value.x, value.y, val2));
				}
				else if (((dif1 > dif2) && (dif3 > dif2) && (dif2 > 0)) || ((dif1 < dif2) && (dif3 < dif2) && (dif2 < 0)))
				{
					// Reached when all three steps share a sign and the middle step is smallest in
					// magnitude: z 10, 7, 6, 3 give drops 3, 1, 3 and label the sample with z 7.
					double newCurrentDistance = (i + 1) * stepSize;
					EVector2D value = findPosition(newCurrentDistance);
					m_inflectionPoints.Add(new EVector3D(value.x, value.y, val2));
				}
			}
		}

		/// <summary>
		/// Converts a signed cumulative distance to xy by finding the first accumulated distance
		/// above it and interpolating linearly in the segment that ends there. Example: accumulated
		/// 0, 5, 10 and distance 7 stop at i = 2 with fraction (7−5)/5 = 0.4, so x = x1 + 0.4·(x2 −
		/// x1). A distance with no later accumulated value above it returns (0, 0).
		/// </summary>
		private EVector2D findPosition(double distanceAlongLine)
		{
			double newX = 0;
			double newY = 0;
			for (int i = 1; i < m_accumulatedDistance.Count; i++)
			{
				if (distanceAlongLine < m_accumulatedDistance[i])
				{
					double perQua = (distanceAlongLine - m_accumulatedDistance[i - 1]) / m_distanceBetweenDataPoints[i - 1];
					newX = m_dataValues[i - 1].x + (m_dataValues[i].x - m_dataValues[i - 1].x) * perQua;
					newY = m_dataValues[i - 1].y + (m_dataValues[i].y - m_dataValues[i - 1].y) * perQua;
					break;
				}
			}

			return new EVector2D(newX, newY);
		}

		/// <summary>
		/// Solves a polynomial whose coefficients run highest power first, the reverse of the lists
		/// the fits here return, so those must be reversed before being passed in. One leading zero
		/// is dropped; two coefficients give one real root, three give the two quadratic roots,
		/// complex when the discriminant is negative. Longer input returns null and fewer than two
		/// an empty array. Example: [1, −3, 2] has discriminant 1 and roots 2 and 1.
		/// </summary>
		public static Complex[] roots(double[] vals)
		{
			if (vals == null)
				return null;
			if (vals.Length < 2)
				return new Complex[0];
			if (vals[0] == 0)
			{
				double[] newvals = new double[vals.Length - 1];
				Array.Copy(vals, 1, newvals, 0, newvals.Length);
				vals = newvals;
			}
			Complex[] Solutions = new Complex[vals.Length - 1];
			if (vals.Length == 2)
			{
				Solutions[0] = new Complex(-vals[1] / vals[0], 0);
				return Solutions;
			}
			if (vals.Length == 3)
			{
				double kd = vals[1] * vals[1] - 4 * vals[0] * vals[2];
				Complex sd;
				if (kd < 0)
					sd = new Complex(0, Math.Sqrt(-kd));
				else
					sd = new Complex(Math.Sqrt(kd), 0);
				Solutions[0] = ((new Complex(-vals[1], 0) + sd) / (2 * vals[0]));
				Solutions[1] = ((new Complex(-vals[1], 0) - sd) / (2 * vals[0]));
				return Solutions;
			}
			return null;
		}

		/// <summary>
		/// Abscissa here is unsigned cumulative xy path length, unlike FitPolynomial1, and the
		/// coefficient count is not capped at the point count. The triple loop forms coefficient i
		/// as the sum over points j and diagonal entries k of V[i,k]·(1/Sigma[k,k])·Ut[k,j]·z[j],
		/// the same product the other fits build as a matrix first, with zero diagonal entries
		/// adding nothing.
		/// </summary>
		public static List<double> FitPolynomial(List<EVector3D> Points, int degreeOfPolynomial)
		{
			//The polynomial must also count the constant value, so an extra degree has to be added
			degreeOfPolynomial += 1;
			List<double> polynomialValues = new List<double>();
			List<double> distanceBetween2Points = new List<double>();
			List<double> zValues = new List<double>();
			if (Points.Count == 0)
				return null;

			for (int i = 0; i < Points.Count; i++)
			{
				if (i == 0)
				{
					distanceBetween2Points.Add(0);
					zValues.Add(Points[i].z);
					continue;
				}
				double dist = Math.Sqrt(Math.Pow(Points[i].x - Points[i - 1].x, 2) + Math.Pow(Points[i].y - Points[i - 1].y, 2));
				// Running sum, so entry i is the path length from the first point to point i.
				distanceBetween2Points.Add(distanceBetween2Points[i - 1] + dist);
				zValues.Add(Points[i].z);
			}

			EMatrix matrix = new EMatrix(distanceBetween2Points.Count, degreeOfPolynomial);
			for (int i = 0; i < distanceBetween2Points.Count; i++)
			{
				for (int j = 0; j < degreeOfPolynomial; j++)
				{
					matrix[i, j] = Math.Pow(distanceBetween2Points[i], j);
				}
			}
			EMatrix U, V;
			EMatrix Sigma;
			matrix.SVD(out U, out Sigma, out V);
			// We must calculate the inverse of the matrix. 
			// However we cannot residvide the sigma with the matrix
			// Therefore we first invert this matrix
			// Notice that we must also invert the part of the sigma matrix that has 0 in sigma and then invert the sigma matrix.
			EMatrix Ut = U.t();
			//Calculation is done of (U'*b) / sigma where only the 0 value on the diagonal of sigma are omitted and not residvided
			for (int i = 0; i < degreeOfPolynomial; i++)
			{
				polynomialValues.Add(0);
				for (int j = 0; j < zValues.Count; j++)
				{
					for (int k = 0; k < degreeOfPolynomial; k++)
						polynomialValues[i] += V[i, k] * (Sigma[k, k] == 0 ? 0 : 1.0 / Sigma[k, k]) * Ut[k, j] * zValues[j];
				}
			}
			return polynomialValues;
		}

		/// <summary>
		/// Fits the second coordinate from get2dpos against the first, measured from the first
		/// element's first coordinate rather than by path length. The sequence is enumerated three
		/// times, by Any, First and foreach, so it must yield the same items each time.
		/// </summary>
		public static List<double> FitPolynomial(IEnumerable<ivec2d> Points, int degreeOfPolynomial)
		{
			//The polynomial must also count the constant value, so an extra degree has to be added
			degreeOfPolynomial += 1;
			List<double> polynomialValues = new List<double>();
			List<double> distanceBetween2Points = new List<double>();
			List<double> zValues = new List<double>();
			if (!Points.Any())
				return null;

			double x1, x2;
			double y1, y2;
			Points.First().get2dpos(out x1, out y1);
			foreach (ivec2d ivec in Points)
			{
				ivec.get2dpos(out x2, out y2);
				distanceBetween2Points.Add(x2 - x1);
				zValues.Add(y2);
			}

			EMatrix matrix = new EMatrix(distanceBetween2Points.Count, degreeOfPolynomial);
			for (int i = 0; i < distanceBetween2Points.Count; i++)
			{
				for (int j = 0; j < degreeOfPolynomial; j++)
				{
					matrix[i, j] = Math.Pow(distanceBetween2Points[i], j);
				}
			}
			EMatrix U, V;
			EMatrix Sigma;
			matrix.SVD(out U, out Sigma, out V);
			// We must calculate the inverse of the matrix. 
			// However we cannot residvide the sigma with the matrix
			// Therefore we first invert this matrix
			// Notice that we must also invert the part of the sigma matrix that has 0 in sigma and then invert the sigma matrix.


			EMatrix invSigma = new EMatrix(Sigma.X, Sigma.X);
			for (int i = 0; i < Sigma.X; i++)
			{
				invSigma[i, i] = Sigma[i, i] == 0 ? 0 : 1.0 / Sigma[i, i];
			}
			//Calculation is done of (U'*b) / sigma where only the 0 value on the diagonal of sigma are omitted and not residvided
			EMatrix coeffs = V * invSigma * U.t();
			// A null product returns null instead of coefficients.
			if (coeffs == null)
				return null;
			for (int i = 0; i < degreeOfPolynomial; i++)
			{
				polynomialValues.Add(0);
				for (int j = 0; j < zValues.Count; j++)
				{
					polynomialValues[i] += coeffs[i, j] * zValues[j];
				}
			}
			return polynomialValues;
		}

		/// <summary>
		/// Fits on signed cumulative xy path length, where each step is negative when x decreases,
		/// so a run that doubles back in x reuses abscissas. Coefficient count is degree + 1 capped
		/// at the point count: degree 5 on 4 points gives 4 coefficients rather than 6.
		/// </summary>
		public static List<double> FitPolynomial1(List<EVector3D> Points, int Polydegree)
		{
			//The polynomial must also count the constant value, so an extra degree has to be added
			Polydegree += 1;
			if (Polydegree > Points.Count)
			{
				Polydegree = Points.Count;
			}
			List<double> polynomialValues = new List<double>();
			List<double> distanceBetween2Points = new List<double>();
			List<double> zValues = new List<double>();

			for (int i = 0; i < Points.Count; i++)
			{
				if (i == 0)
				{
					distanceBetween2Points.Add(0);
					zValues.Add(Points[i].z);
				}
				else
				{
					double dist = Math.Sqrt(Math.Pow(Points[i].x - Points[i - 1].x, 2) + Math.Pow(Points[i].y - Points[i - 1].y, 2));
					// Same sign rule the first constructor uses when it rebuilds distances: a step
					// from x 3 to x 0 counts as negative.
					if (Points[i].x - Points[i - 1].x < 0)
						dist *= -1;
					distanceBetween2Points.Add(distanceBetween2Points[i - 1] + dist);
					zValues.Add(Points[i].z);
				}
			}

			// Reached after the loops, which do nothing on an empty list.
			if (Points.Count == 0)
				return null;

			EMatrix matrix = new EMatrix(distanceBetween2Points.Count, Polydegree);
			for (int i = 0; i < distanceBetween2Points.Count; i++)
			{
				for (int j = 0; j < Polydegree; j++)
				{
					matrix[i, j] = Math.Pow(distanceBetween2Points[i], j);
				}
			}

			matrix.SVD(out EMatrix U, out EMatrix Sigma, out EMatrix V);

			//inverse the matrix because the matrix cannot be divided.
			//Therefore the sigma matrix is also inversed by only inversing the values on the diagonal. 
			//If the values on the daignonal is 0 two omits the 0 from the inversion. Using the same as Matlab.
			EMatrix Ut = U.t();
			EMatrix Sig = new EMatrix(Sigma.X, Sigma.X);
			for (int i = 0; i < Sigma.X; i++)
			{
				// A zero diagonal value stays zero instead of being divided by, so a
				// rank-deficient matrix, for example from repeated abscissas, still yields
				// coefficients.
				Sig[i, i] = Sigma[i, i] == 0 ? 0 : 1.0 / Sigma[i, i];
			}
			EMatrix inverse = V * Sig * Ut;
			if (inverse == null)
				return null;
			//Calculation is done of (U'*b) / sigma where only the 0 value on the diagonal of sigma are omitted and not divided
			for (int i = 0; i < Polydegree; i++)
			{
				polynomialValues.Add(0);
				// Coefficient i is row i of the combined matrix dotted with the z values.
				for (int j = 0; j < distanceBetween2Points.Count; j++)
				{
					polynomialValues[i] += inverse[i, j] * zValues[j];
				}
			}
			return polynomialValues;
		}

		/// <summary>
		/// Squared differences taken pairwise over the shorter list: [1, 2] against [1.5, 2] gives
		/// [0.25, 0].
		/// </summary>
		public static List<double> CalclateResiduals(List<double> DataValues, List<double> PolynomialValues)
		{
			int length = Math.Min(DataValues.Count, PolynomialValues.Count);
			List<double> Residuals = new List<double>();
			for (int i = 0; i < length; i++)
			{
				Residuals.Add((Math.Pow(DataValues[i] - PolynomialValues[i], 2)));
			}
			return Residuals;
		}

		/// <summary>
		/// Residual sum of squares, the total of CalclateResiduals.
		/// </summary>
		public static double CalculateResidual(List<double> DataValues, List<double> PolynomialValues)
		{
			List<double> Residuals = CalclateResiduals(DataValues, PolynomialValues);
			//calculate the residual values
			double resVal = 0;
			for (int i = 0; i < Residuals.Count; i++)
				resVal += Residuals[i];
			return resVal;
		}

		/// <summary>
		/// 1 − RSS/TSS with TSS taken about the data mean. Data 1, 2, 3 have mean 2 and TSS 2;
		/// fitted 1, 2, 2 give RSS 1 and R² 0.5. Constant data make TSS 0, so the result is NaN for
		/// an exact fit and negative infinity otherwise.
		/// </summary>
		public static double CalculateRsquare(List<double> DataValues, List<double> PolynomialValues)
		{
			double meanValue = 0;
			for (int i = 0; i < DataValues.Count; i++)
				meanValue += DataValues[i];
			meanValue /= DataValues.Count;

			double sumOfSquaredTotal = 0;
			double resVal = 0;
			for (int i = 0; i < DataValues.Count; i++)
			{
				sumOfSquaredTotal += Math.Pow(DataValues[i] - meanValue, 2);
			}
			resVal = CalculateResidual(DataValues, PolynomialValues);
			double Rsquare = 1 - (resVal / sumOfSquaredTotal);
			return Rsquare;
		}

		/// <summary>
		/// Gaussian log-likelihood form: n·(ln(2π·RSS/n) + 1) plus ln(n) per parameter, counting
		/// degree + 1 coefficients and one variance as DegreeOfFreedom + 2. An RSS of 0 takes the
		/// log of 0 and gives negative infinity.
		/// </summary>
		public static double CalculateBIC(List<double> DataValues, List<double> PolynomialValues, int DegreeOfFreedom)
		{
			double resVal = CalculateResidual(DataValues, PolynomialValues);
			double BIC = Math.Log(DataValues.Count) * (DegreeOfFreedom + 2) + (DataValues.Count) * (Math.Log((2 * Math.PI * resVal) / DataValues.Count) + 1);
			return BIC;
		}

		/// <summary>
		/// Same likelihood term as CalculateBIC with a penalty of 2 per parameter instead of ln(n);
		/// for both, lower is better when comparing degrees on the same data.
		/// </summary>
		public static double CalculateAIC(List<double> DataValues, List<double> PolynomialValues, int DegreeOfFreedom)
		{
			double resVal = CalculateResidual(DataValues, PolynomialValues);
			double AIC = 2 * (DegreeOfFreedom + 2) + (DataValues.Count) * (Math.Log((2 * Math.PI * resVal) / DataValues.Count) + 1);
			return AIC;
		}

		/// <summary>
		/// Divides RSS by n − DegreeOfFreedom − 1 and TSS by n − 1. Data 1, 2, 3 against 1, 2, 2
		/// with degree 1 give 1 − (1/1)/(2/2) = 0; n equal to DegreeOfFreedom + 1 divides by zero.
		/// </summary>
		public static double CalculateAdjustedRsquare(List<double> DataValues, List<double> PolynomialValues, int DegreeOfFreedom)
		{
			double meanValue = 0;
			for (int i = 0; i < DataValues.Count; i++)
				meanValue += DataValues[i];
			meanValue /= DataValues.Count;

			double sumOfSquaredTotal = 0;
			double resVal = 0;
			for (int i = 0; i < DataValues.Count; i++)
			{
				sumOfSquaredTotal += Math.Pow(DataValues[i] - meanValue, 2);
			}
			resVal = CalculateResidual(DataValues, PolynomialValues);
			double RsquareAdj = 1 - (resVal / (DataValues.Count - DegreeOfFreedom - 1)) / (sumOfSquaredTotal / (DataValues.Count - 1));
			return RsquareAdj;
		}

		/// <summary>
		/// Builds a square system with one coefficient per point, so the polynomial has degree n −
		/// 1 on unsigned cumulative path length; coefficients are the matrix returned by i() times
		/// the z values, and null from i() gives null.
		/// </summary>
		public static List<double> FitPolynomial(List<EVector3D> Points)
		{
			List<double> polynomialValues = new List<double>();
			List<double> distanceBetween2Points = new List<double>();
			List<double> zValues = new List<double>();

			for (int i = 0; i < Points.Count; i++)
			{
				if (i == 0)
				{
					distanceBetween2Points.Add(0);
					zValues.Add(Points[i].z);
				}
				else
				{
					double dist = Math.Sqrt(Math.Pow(Points[i].x - Points[i - 1].x, 2) + Math.Pow(Points[i].y - Points[i - 1].y, 2));
					distanceBetween2Points.Add(distanceBetween2Points[i - 1] + dist);
					zValues.Add(Points[i].z);
				}
			}

			if (Points.Count == 0)
				return null;

			EMatrix matrix = new EMatrix(distanceBetween2Points.Count, distanceBetween2Points.Count);
			for (int i = 0; i < distanceBetween2Points.Count; i++)
			{
				for (int j = 0; j < distanceBetween2Points.Count; j++)
				{
					matrix[i, j] = Math.Pow(distanceBetween2Points[i], j);
				}
			}
			EMatrix invMat = matrix.i();
			if (invMat == null)
				return null;
			for (int i = 0; i < distanceBetween2Points.Count; i++)
			{
				polynomialValues.Add(0);
				for (int j = 0; j < distanceBetween2Points.Count; j++)
				{
					polynomialValues[i] += invMat[i, j] * zValues[j];
				}
			}
			return polynomialValues;
		}

		/// <summary>
		/// Fits with FitPolynomial(Points) and evaluates at the straight xy distance from the first
		/// point to p, which is never negative. Int32.MinValue marks a failed fit, so callers must
		/// test for it rather than for null.
		/// </summary>
		public static double FitPolynomialAndGetValueAt(List<EVector3D> Points, EVector3D p)
		{
			List<double> PolyItems = FitPolynomial(Points);
			if (PolyItems == null)
				return Int32.MinValue;
			double dist = Math.Sqrt(Math.Pow(Points[0].x - p.x, 2) + Math.Pow(Points[0].y - p.y, 2));
			double returnVal = 0;
			for (int i = 0; i < PolyItems.Count; i++)
			{
				returnVal += PolyItems[i] * Math.Pow(dist, i);
			}
			return returnVal;
		}

		/// <summary>
		/// Fits through the ivec2d overload and shifts the argument by the first point's x before
		/// evaluating: first x 10 and argument 12 evaluate at 2. Int32.MinValue marks a failed fit.
		/// </summary>
		public static double FitPolynomialAndGetValueAt(List<EVector2D> Points, double distAlongLine, int polynomialDegree)
		{
			List<double> PolyItems = FitPolynomial(Points, polynomialDegree);
			if (PolyItems == null)
				return Int32.MinValue;
			distAlongLine -= Points[0].x;
			double returnVal = 0;
			for (int i = 0; i < PolyItems.Count; i++)
			{
				returnVal += PolyItems[i] * Math.Pow(distAlongLine, i);
			}
			return returnVal;
		}

		/// <summary>
		/// List form of the overload above: null on a failed fit, otherwise one value per requested
		/// position in the same order.
		/// </summary>
		public static List<double> FitPolynomialAndGetValueAt(List<EVector2D> Points, List<double> distAlongLine, int polynomialDegree)
		{
			List<double> PolyItems = FitPolynomial(Points, polynomialDegree);
			List<double> values = new List<double>();

			if (PolyItems == null)
				return null;
			for (int i = 0; i < distAlongLine.Count; i++)
			{
				double ret = 0;
				double distance = distAlongLine[i] - Points[0].x;
				for (int j = 0; j < PolyItems.Count; j++)
				{
					ret += PolyItems[j] * Math.Pow(distance, j);
				}
				values.Add(ret);
			}
			return values;
		}

		/// <summary>
		/// Fitted values at the input points' own x, in input order; null on a failed fit.
		/// </summary>
		public static List<double> FitPolynomialAndGetValueAt(List<EVector2D> Points, int polynomialDegree)
		{
			List<double> PolyItems = FitPolynomial(Points, polynomialDegree);
			List<double> values = new List<double>();
			if (PolyItems == null)
				return null;
			for (int i = 0; i < Points.Count; i++)
			{
				double ret = 0;
				// As in the overload above, x is taken relative to the first point.
				double distance = Points[i].x - Points[0].x;

				for (int j = 0; j < PolyItems.Count; j++)
				{
					ret += PolyItems[j] * Math.Pow(distance, j);
				}
				values.Add(ret);
			}
			return values;
		}

		/// <summary>
		/// Evaluates the one-coefficient-per-point fit at a caller-given distance, which must be
		/// measured as unsigned cumulative path length like the fit itself.
		/// </summary>
		public static double FitPolynomialAndGetValueAt(List<EVector3D> Points, double distAlongLine)
		{
			List<double> PolyItems = FitPolynomial(Points);
			if (PolyItems == null)
				return Int32.MinValue;
			double returnVal = 0;
			for (int i = 0; i < PolyItems.Count; i++)
			{
				returnVal += PolyItems[i] * Math.Pow(distAlongLine, i);
			}
			return returnVal;
		}

		//Returns the Max value on the y-axis. Notice that the points where the found along the x-axis
		public static EVector3D FitPolynomialAndGetMaximumValue(List<EVector3D> Points, int degreeOfPolynomium)
		{
			// Scans the signed path-length fit at whole-unit steps 0, 1, 2 and so on below the
			// straight first-to-last xy distance, starting from the constant term at 0; ties keep
			// the earlier position. Example: distance 4.5 checks 0 to 4. The result lies on the
			// straight line from first to last point at that distance, with the maximum as z.
			List<double> PolyItems = FitPolynomial1(Points, degreeOfPolynomium);
			if (PolyItems == null)
				return new EVector3D();

			double distance = Math.Sqrt(Math.Pow(Points[0].x - Points[Points.Count - 1].x, 2) + Math.Pow(Points[0].y - Points[Points.Count - 1].y, 2));
			double i = 0;
			double returnVal = PolyItems.FirstOrDefault();
			double distAtMaxValue = 0;
			//Find the maximum value in the polynomial. This searches the polunomial with small steps and hereby find the maximum value.

			while (i < distance)
			{
				double newVal = 0;
				for (int j = 0; j < PolyItems.Count; j++)
				{
					newVal += PolyItems[j] * Math.Pow(i, j);
				}
				if (newVal > returnVal)
				{
					returnVal = newVal;
					distAtMaxValue = i;
				}
				i += 1;
			}
			return new EVector3D(Points[0].x + (Points[Points.Count - 1].x - Points[0].x) * distAtMaxValue / distance,
						 Points[0].y + (Points[Points.Count - 1].y - Points[0].y) * distAtMaxValue / distance,
						 returnVal);
		}

		/// <summary>
		/// Evaluates the stored coefficients at the straight xy distance from Points[0] to p,
		/// negated when p has lower x; this matches FitPolynomial1's abscissa when the path from
		/// Points[0] to p is straight.
		/// </summary>
		public double GetValueAt(List<EVector3D> Points, EVector3D p, int degreeOfPolynomium)
		{
			double dist = Math.Sqrt(Math.Pow(Points[0].x - p.x, 2) + Math.Pow(Points[0].y - p.y, 2));
			if (Points[0].x - p.x > 0)
				dist *= -1;
			double returnVal = 0;
			for (int i = 0; i < m_polynomialConstants.Count; i++)
			{
				returnVal += m_polynomialConstants[i] * Math.Pow(dist, i);
			}
			return returnVal;
		}

		/// <summary>
		/// Abscissa is each point's xy offset from the first point projected on DirectionVector's x
		/// and y, and z is taken relative to the first point's z, so the polynomial gives height
		/// above Points[0]. Example: direction (1,1,0) normalizes to about (0.707, 0.707, 0), so
		/// offset (2, 2) maps to about 2.83.
		/// </summary>
		public static List<double> FitPolynomial1(List<EVector3D> Points, EVector3D DirectionVector, int Polydegree)
		{
			//The polynomial must also count the constant value, so an extra degree has to be added
			Polydegree += 1;
			DirectionVector = DirectionVector.normalize();
			// Cannot create a poly degree larger than the number of points used to do the fitting
			// not allowing this would mean an underdetermined system which will fail in the SVD.
			if (Polydegree > Points.Count)
			{
				Polydegree = Points.Count;
			}

			List<EVector3D> aproposPoints = new List<EVector3D>();
			double Px = Points[0].x;
			double Py = Points[0].y;
			double Pz = Points[0].z;
			for (int i = 0; i < Points.Count; i++)
			{
				aproposPoints.Add(new EVector3D(Points[i].x - Px, Points[i].y - Py, Points[i].z - Pz));
			}

			List<double> polynomialValues = new List<double>();
			List<double> dist = new List<double>();
			List<double> zValues = new List<double>();

			for (int i = 0; i < Points.Count; i++)
			{
				dist.Add(aproposPoints[i].x * DirectionVector.x + aproposPoints[i].y * DirectionVector.y);
				zValues.Add(aproposPoints[i].z);
			}
			if (Points.Count == 0)
				return null;

			EMatrix matrix = new EMatrix(dist.Count, Polydegree);
			for (int i = 0; i < dist.Count; i++)
			{
				for (int j = 0; j < Polydegree; j++)
				{
					matrix[i, j] = Math.Pow(dist[i], j);
				}
			}

			matrix.SVD(out EMatrix U, out EMatrix Sigma, out EMatrix V);
			EMatrix Sig = new EMatrix(Sigma.X, Sigma.X);
			for (int i = 0; i < Sigma.X; i++)
			{
				Sig[i, i] = Sigma[i, i] == 0 ? 0 : 1.0 / Sigma[i, i];
			}

			EMatrix invMat = V * Sig * U.t();
			if (invMat == null)
				return null;
			for (int i = 0; i < Polydegree; i++)
			{
				polynomialValues.Add(0);
				for (int j = 0; j < dist.Count; j++)
				{
					polynomialValues[i] += invMat[i, j] * zValues[j];
				}
			}
			return polynomialValues;
		}

		/// <summary>
		/// Replaces the four label lists and labels sample i+1 of each window of four samples, so
		/// the last two samples and inputs under four samples get no labels. Minimum and maximum
		/// take precedence over the inclination test, which takes precedence over inflection.
		/// </summary>
		public void findCriticalPoints(List<EVector3D> HighResPolynomialValues, double inclination)
		{
			m_mimimumPoints = new List<EVector3D>();
			m_maksimumPoints = new List<EVector3D>();
			m_inclination = new List<EVector3D>();
			m_inflectionPoints = new List<EVector3D>();


			for (int i = 0; i < HighResPolynomialValues.Count - 3; i++)
			{
				double val1 = HighResPolynomialValues[i].z;
				double val2 = HighResPolynomialValues[i + 1].z;
				double val3 = HighResPolynomialValues[i + 2].z;
				double dif_z1 = val1 - val2;
				double dif_z2 = val2 - val3;
				double dif_z3 = val3 - HighResPolynomialValues[i + 3].z;


				//find the distance from (x1,y1) to (x2,y2) at each step

				double _dx_1 = HighResPolynomialValues[i].x - HighResPolynomialValues[i + 1].x;
				double _dy_1 = HighResPolynomialValues[i].y - HighResPolynomialValues[i + 1].y;
				double _dx_3 = HighResPolynomialValues[i + 2].x - HighResPolynomialValues[i + 3].x;
				double _dy_3 = HighResPolynomialValues[i + 2].y - HighResPolynomialValues[i + 3].y;
				// Slope magnitude of the first and last pair, as z change per xy step length: Δz
				// 0.3 over an xy step of 1 gives 0.3.
				double _dist_1 = Math.Abs(Math.Abs(dif_z1) / Math.Sqrt(_dx_1 * _dx_1 + _dy_1 * _dy_1));
				double _dist_3 = Math.Abs(Math.Abs(dif_z3) / Math.Sqrt(_dx_3 * _dx_3 + _dy_3 * _dy_3));


				//minimum
				if ((val1 > val2) && (val3 > val2))
				{
					m_mimimumPoints.Add(new EVector3D(HighResPolynomialValues[i + 1].x, HighResPolynomialValues[i + 1].y, HighResPolynomialValues[i + 1].z));
				}
				//maximum
				else if ((val1 < val2) && (val3 < val2))
				{
					m_maksimumPoints.Add(new EVector3D(HighResPolynomialValues[i + 1].x, HighResPolynomialValues[i + 1].y, HighResPolynomialValues[i + 1].z));
				}
				else if ((_dist_1 < inclination && _dist_3 > inclination) || (_dist_3 < inclination && _dist_1 > inclination))
				{
					// Labelled when the slope is on different sides of the threshold in the first
					// and last pair: with inclination 0.5, slopes 0.3 then 0.8 qualify, 0.3 then
					// 0.4 do not.
					m_inclination.Add(new EVector3D(HighResPolynomialValues[i + 1].x, HighResPolynomialValues[i + 1].y, HighResPolynomialValues[i + 1].z));
				}
				else if (((dif_z1 > dif_z2) && (dif_z3 > dif_z2) && (dif_z2 > 0)) || ((dif_z1 < dif_z2) && (dif_z3 < dif_z2) && (dif_z2 < 0)))
				{
					// Same inflection rule as the private overload: all three steps share a sign
					// and the middle step is smallest in magnitude.
					m_inflectionPoints.Add(new EVector3D(HighResPolynomialValues[i + 1].x, HighResPolynomialValues[i + 1].y, HighResPolynomialValues[i + 1].z));
				}
			}
		}

		/// <summary>
		/// Finds the point distanceAlongLine from the first point toward the last and gives it the
		/// directional polynomial's value as z. quota is that distance over the xy chord length;
		/// above 1 returns null, while negative values are not rejected. When the constants come
		/// from the directional FitPolynomial1, the z is height relative to Points[0].z.
		/// </summary>
		public static EVector3D FitPolynomialAndGetValueAt(List<EVector3D> Points, EVector3D directionVector, double distanceAlongLine, int degreeOfPolynomium, List<double> PolyConstants = null)
		{
			if (PolyConstants == null)
				PolyConstants = FitPolynomial1(Points, directionVector, degreeOfPolynomium);
			if (PolyConstants == null)
				return null;
			double returnVal = 0;
			directionVector = directionVector.normalize();
			// Find the direction of the data points. 
			EVector3D firstPoint = Points[0];
			EVector3D lastPoint = Points[Points.Count - 1];
			// Calculate the ration of the distance along the line from the distance along the axis.
			double distance = (firstPoint - lastPoint).lenXY();
			double quota = distanceAlongLine / distance;
			if (quota > 1)
				return null;

			// Example: chord 10 and distanceAlongLine 4 give quota 0.4, vec = 0.4·(last − first),
			// and dist 4 when the direction lies along a horizontal chord.
			EVector3D basePos = firstPoint * (1 - quota) + lastPoint * quota;
			EVector3D vec = basePos - firstPoint;

			double dist = (vec.x * directionVector.x + vec.y * directionVector.y + vec.z * directionVector.z);
			EVector3D ortoDir = (firstPoint - lastPoint).normalize();
			// The returned xy is recomputed by stepping distanceAlongLine along the unit
			// first-to-last direction from firstPoint.
			basePos = firstPoint - ortoDir * distanceAlongLine;
			for (int i = 0; i < PolyConstants.Count; i++)
			{
				returnVal += PolyConstants[i] * Math.Pow(dist, i);
			}
			basePos.z = returnVal;
			return basePos;
		}

		/// <summary>
		/// Returns the same constants the overload above would compute, so they can be passed to
		/// the overload below for many distances without refitting.
		/// </summary>
		public static List<double> GetPolyConstantList(List<EVector3D> Points, EVector3D directionVector, double distanceAlongLine, int degreeOfPolynomium)
		{
			return FitPolynomial1(Points, directionVector, degreeOfPolynomium);
		}

		/// <summary>
		/// Like the overload above but with supplied constants, a chord length from len() rather
		/// than lenXY(), and no check on quota, so distances past the last point extrapolate.
		/// </summary>
		public static EVector3D FitPolynomialAndGetValueAt(List<EVector3D> Points, EVector3D directionVector, double distanceAlongLine, List<double> PolyConstants)
		{
			if (PolyConstants == null)
				return null;
			double returnVal = 0;
			directionVector = directionVector.normalize();
			EVector3D firstPoint = Points[0];
			EVector3D lastPoint = Points[Points.Count - 1];
			double distance = (firstPoint - lastPoint).len();
			double quota = distanceAlongLine / distance;
			EVector3D basePos = firstPoint * (1 - quota) + lastPoint * (quota);
			EVector3D vec = basePos - firstPoint;
			double dist = (vec.x * directionVector.x + vec.y * directionVector.y + vec.z * directionVector.z);
			EVector3D ortoDir = (firstPoint - lastPoint).normalize();
			basePos = firstPoint - ortoDir * distanceAlongLine;
			for (int i = 0; i < PolyConstants.Count; i++)
			{
				returnVal += PolyConstants[i] * Math.Pow(dist, i);
			}
			basePos.z = returnVal;
			return basePos;
		}

		/// <summary>
		/// Fits on signed path length and evaluates at p's signed straight xy distance from
		/// Points[0]. Example: Points[0] at (5,0) and p at (2,4) give distance 5, negated to −5
		/// because p has lower x. Int32.MinValue marks a failed fit.
		/// </summary>
		public static double FitPolynomialAndGetValueAt(List<EVector3D> Points, EVector3D p, int degreeOfPolynomium)
		{
			List<double> PolyItems = FitPolynomial1(Points, degreeOfPolynomium);
			if (PolyItems == null)
				return Int32.MinValue;
			double dist = Math.Sqrt(Math.Pow(Points[0].x - p.x, 2) + Math.Pow(Points[0].y - p.y, 2));
			if (Points[0].x - p.x > 0)
				dist *= -1;
			double returnVal = 0;
			for (int i = 0; i < PolyItems.Count; i++)
			{
				returnVal += PolyItems[i] * Math.Pow(dist, i);
			}

			return returnVal;
		}
		/// <summary>
		/// Batch form that fits once and returns one value per point of p in order; a failed fit
		/// gives an empty list.
		/// </summary>
		public static List<double> FitPolynomialAndGetValueAt(List<EVector3D> Points, List<EVector3D> p, int degreeOfPolynomium)
		{
			List<double> ret = new List<double>();
			List<double> PolyItems = FitPolynomial1(Points, degreeOfPolynomium);
			if (PolyItems == null)
				return ret;
			for (int k = 0; k < p.Count; k++)
			{
				double dist = Math.Sqrt(Math.Pow(Points[0].x - p[k].x, 2) + Math.Pow(Points[0].y - p[k].y, 2));
				if (Points[0].x - p[k].x > 0)
					dist *= -1;
				double returnVal = 0;
				for (int i = 0; i < PolyItems.Count; i++)
				{
					returnVal += PolyItems[i] * Math.Pow(dist, i);
				}
				ret.Add(returnVal);
			}
			return ret;
		}

		/// <summary>
		/// Same evaluation with constants supplied, so one fit can serve many calls; null constants
		/// give an empty list.
		/// </summary>
		public static List<double> FitPolynomialAndGetValueAt(List<double> PolyConstants, List<EVector3D> Points, List<EVector3D> p, int degreeOfPolynomium)
		{
			List<double> ret = new List<double>();
			if (PolyConstants == null)
				return ret;
			for (int k = 0; k < p.Count; k++)
			{
				double dist = Math.Sqrt(Math.Pow(Points[0].x - p[k].x, 2) + Math.Pow(Points[0].y - p[k].y, 2));
				if (Points[0].x - p[k].x > 0)
					dist *= -1;
				double returnVal = 0;
				for (int i = 0; i < PolyConstants.Count; i++)
				{
					returnVal += PolyConstants[i] * Math.Pow(dist, i);
				}
				ret.Add(returnVal);
			}
			return ret;
		}

		/// <summary>
		/// Coefficients from FitPolynomial1, lowest power first; null for an empty list.
		/// </summary>
		public static List<double> FitPolynomialAndGetConstants(List<EVector3D> Points, int degreeOfPolynomium)
		{
			List<double> PolyItems = FitPolynomial1(Points, degreeOfPolynomium);
			return PolyItems;
		}

		/// <summary>
		/// Maps p to the directional abscissa: its straight xy distance from the first point, as a
		/// share of the 3D chord length, scales the first-to-last offset, which is projected on the
		/// normalized direction. The distance is never negative, so p on either side of the first
		/// point maps forward. Example: chord 10 and p 4 from the first point give quota 0.4. Null
		/// constants return 0.
		/// </summary>
		public static double FitPolynomialAndGetValueAtF(List<EVector3D> Points, EVector3D p, EVector3D directionVector, int degreeOfPolynomium, List<double> PolyConstants)
		{
			if (PolyConstants == null)
				return 0;
			double returnVal = 0;
			directionVector = directionVector.normalize();
			EVector3D firstPoint = Points[0];
			EVector3D lastPoint = Points[Points.Count - 1];
			double length = Math.Sqrt(Math.Pow(Points[0].x - p.x, 2) + Math.Pow(Points[0].y - p.y, 2));
			double quota = length / (firstPoint - lastPoint).len();
			EVector3D vec = firstPoint * (1 - quota) + lastPoint * (quota) - firstPoint;
			double dist = (vec.x * directionVector.x + vec.y * directionVector.y + vec.z * directionVector.z);
			for (int i = 0; i < PolyConstants.Count; i++)
			{
				returnVal += PolyConstants[i] * Math.Pow(dist, i);
			}
			return returnVal;
		}
	}
}
