using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry.Filters {
	public class CubicSpline {

		// calc data curve
		public static void calcCurve(double[] inp_p_Y, double[] inp_p_X,
			double[] inp_v_Y, double[] inp_v_X, out double[] output) {
			// This solves for polynomial coefficients so the curve passes through the points with
			// the given slopes at inp_v_X. output[k] is the coefficient of x^k.
			int countPoints = inp_p_X.Length;
			int countVectors = inp_v_X.Length;
			EMatrix A = new EMatrix(countPoints + countVectors, countPoints + countVectors);
			EMatrix B = new EMatrix(countPoints + countVectors, 1);
			// add the point equasions
			for (int i = 0; i < countPoints; i++) {
				double s = 1;
				for (int j = 0; j < countPoints + countVectors; j++) {
					A[i, j] = s;
					s *= inp_p_X[i];
				}
				B[i, 0] = inp_p_Y[i];
			}
			// add the vector equasions
			for (int i = 0; i < countVectors; i++) {
				// s is 1 at x = 0
				double s = 1;
				for (int j = 1; j < countPoints + countVectors; j++) {
					// The derivative of x^j is j·x^(j-1), and s holds x^(j-1). Column 0 stays
					// zero.
					A[i + countPoints, j] = s * j;
					s *= inp_v_X[i];
				}
				B[i + countPoints, 0] = inp_v_Y[i];
			}
			// solve the equasion
			A = A.i() * B;

			// map back to the output
			output = new double[countPoints + countVectors];
			for (int i = 0; i < countPoints + countVectors; i++)
				output[i] = A[i, 0];
		}

		public class CalcObject {
			List<double> input;
			double[][] outABCD;

			public double GetValue(int index, double dProc) {
				// dProc is the position inside the segment, from 0 to 1.
				if (index < 0 || index >= outABCD.Length)
					return -1;
				double value2 = dProc;
				double a = outABCD[index][0];
				double b = outABCD[index][1];
				double c = outABCD[index][2];
				double d = outABCD[index][3];
				double x = value2;
				return a + x * b + x * x * c + x * x * x * d;
			}
			public CalcObject(List<double> input, double[][] outAbcd) {
				this.input = input;
				outABCD = outAbcd;
			}
		}

		/// <summary>
		/// Calculates the CubicSpline
		/// </summary>
		public static CalcObject calc(double[] input) {
			double[][] outABCD;
			calc(input, out outABCD);
			return new CalcObject(input.ToList(), outABCD);
		}
		/// <summary>
		/// The result in 'outABCD' will be for inputindex
		/// the coefficients of the connection to the next point,
		/// where x runs from 0.0 to 1.0:
		/// A + B*x + C*x*x + D*x*x*x
		/// </summary>
		public static int calc(double[] input, out double[][] outABCD) {
			int i;
			// this is the calculation of the first derivative of input
			EMatrix E = EMatrix.Eye(input.Length) * 4;
			EMatrix num = new EMatrix(input.Length, 1);

			E[0, 0] = 2;
			E[input.Length - 1, input.Length - 1] = 2;
			// need for the first derivative:
			for (i = 1; i < input.Length; i++) {
				E[i, i - 1] = 1;
				E[i - 1, i] = 1;
			}
			num[0, 0] = 3 * (input[1] - input[0]);
			num[input.Length - 1, 0] = 3 * (input[input.Length - 1] - input[input.Length - 2]);
			for (i = 1; i < input.Length - 1; i++) {
				num[i, 0] = 3 * (input[i + 1] - input[i - 1]);
			}
			E = E.i() * num;
			// now create the outABCD array
			outABCD = new double[input.Length - 1][];
			for (i = 0; i < input.Length - 1; i++) {
				outABCD[i] = new double[4];
				outABCD[i][0] = input[i];
				outABCD[i][1] = E[i, 0];
				// C and D make the segment reach input[i+1] at x = 1 with slope E[i+1]. A+B+C+D
				// works out to input[i+1].
				outABCD[i][2] = 3 * (input[i + 1] - input[i]) - 2 * E[i, 0] - E[i + 1, 0];
				outABCD[i][3] = 2 * (input[i] - input[i + 1]) + E[i, 0] + E[i + 1, 0];
			}
			// The number of segments, one fewer than the number of points.
			return input.Length - 1;
		}
	}
}
