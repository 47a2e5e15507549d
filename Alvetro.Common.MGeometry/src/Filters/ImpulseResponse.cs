/*
 * Static helpers for designing and applying digital filters, with coefficients passed as a
 * feedforward array B and a feedback array A. The design code builds a sinc kernel, a Hamming
 * window, notch coefficients or a Butterworth filter. For Butterworth, pole polynomials are
 * multiplied with conv and then mapped by billinearTransform. The resulting B and A can be applied
 * in one batch (filter), one sample at a time (OnlineFilter), or evaluated over frequency
 * (freqResponse).
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Alvetro.Common.MGeometry.Filters {
	public class ImpulseResponse {
		public static double[] sinc(int n, double Fn) {
			double[] ret = new double[n * 2 + 1];
			int index = 0;
			int i;
			double adjust = n - 1;
			adjust *= 0.5;
			// Only the first n entries are written, centred on (n-1)/2; for example, n=5 gives x =
			// -2, -1, 0, 1, 2.
			for (i = 0; i != n; i++) {
				double x = (double)i - adjust;
				// x is exactly 0 only for odd n; the value 1 is the limit of sin(y)/y and avoids
				// dividing 0 by 0.
				if (x == 0)
					ret[index] = 1;
				else {
					ret[index] = Math.Sin(Math.PI * Fn * x) / (Math.PI * Fn * x);
				}
				index++;
			}
			return ret;
		}
		public static double[] hamming(int bLength) {
			double[] B = new double[bLength];
			for (int i = 0; i < bLength; i++) {
				// A bLength of 1 makes the angle 0/0, so the single weight is NaN.
				B[i] = 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / (bLength - 1));
			}
			return B;
		}

		public static void butterworth(out double[] B, out double[] A, int n, double freq) {
			double[] d = new double[] { 1 };
			int i;
			// calculate the denominator poles
			int c = n;
			if (((n & 1) == 1))
				c--; // for odd number of poles one pole will be disabled
			c /= 2;   // number of pole pairs
			for (i = 0; i != c; i++) {
				// Each conjugate pole pair adds the quadratic s^2 - 2cos(theta)s + 1; for example,
				// n=2 and i=0 give theta=3pi/4 and the middle coefficient 1.414.
				d = conv(d, new double[] { 1, -2 * Math.Cos((2 * i + n + 1) / (n * 2.0) * Math.PI), 1 });
			}
			// add last remaining pole for an odd number of poles
			if (((n & 1) == 1))
				d = conv(d, new double[] { 1, 1 });
			for (i = 0; i < d.Length; i++)
				d[i] /= freq; // prewarp
			billinearTransform(out A, out B, d, freq);
		}

		// converts a lowpass filter impulse response
		// to a highpass filter
		public static void LowPassToHighPass(double[] f) {
			// Negating every odd tap multiplies the response by (-1)^k, which moves it by half the
			// sample rate.
			for (int i = 1; i < f.Length; i += 2) {
				f[i] = -f[i];
			}
		}

		// creates the matrixes for an notch filter
		public static void createNotchFilter(out double[] B, out double[] A, double freq, double width) {
			B = new double[3]; A = new double[3];

			B[0] = 1;
			// The zeros sit on the unit circle at angle 2*pi*freq, and the poles sit at the same
			// angle with radius width, so the notch narrows as width nears 1.
			B[1] = -2 * Math.Cos(freq * Math.PI * 2);
			B[2] = 1;

			A[0] = 1;
			A[1] = -width * 2 * Math.Cos(freq * Math.PI * 2);
			A[2] = width * width;
		}

		public static double[] notchFilter(double freq, double width, double[] data) {
			double[] B, A;
			createNotchFilter(out B, out A, freq, width);
			return filter(B, A, data);
		}

		// only normalizes the DC value
		public static void normalizeDC(double[] vals) {
			double DC = 0;
			for (int i = 0; i != vals.Length; i++) {
				DC += vals[i];
			}
			// The sum of the taps is the gain at DC.
			if (DC == 0) throw new Exception("Cannot DC normalize a HP filter");
			for (int i = 0; i != vals.Length; i++) {
				vals[i] /= DC;
			}
		}

		// only normalizes the AC value
		public static void normalizeAC(double[] vals) {
			double DC = 0;
			// The alternating sum of the taps is the gain at half the sample rate.
			for (int i = 0; i < vals.Length; i += 2) {
				DC += vals[i];
			}
			for (int i = 1; i < vals.Length; i += 2) {
				DC -= vals[i];
			}
			if (DC == 0) throw new Exception("Cannot AC normalize a LP filter");
			for (int i = 0; i != vals.Length; i++) {
				vals[i] /= DC;
			}
		}

		public static double[] conv(double[] B1, double[] B2) {
			int i;
			// This is also polynomial multiplication; for example, {1,1} and {1,1} give {1,2,1}.
			double[] B = new double[B1.Length + B2.Length - 1];
			for (i = 0; i != B1.Length + B2.Length - 1; i++) {
				double r = 0;
				int j = 0;
				int iia = i;
				for (j = 0; j != B1.Length; j++, iia--) {
					if (iia >= 0 && iia < B2.Length)
						r += B1[j] * B2[iia];
				}
				B[i] = r;
			}
			return B;
		}

		public static EVector3D[] filter(double[] B, double[] A, EVector3D[] vals) {
			// The output is B.Length samples longer than the input, so the tail of the feedforward
			// stage is kept.
			EVector3D[] result = new EVector3D[vals.Length + B.Length];
			if (A == null) A = new double[] { };
			for (int i = 0; i != result.Length; i++) {
				EVector3D sum = new EVector3D();

				// do all in feedforward stage
				for (int j = 0; j != B.Length; j++) {
					if (i - j < vals.Length) {
						// i-j only falls as j grows, so once it is negative every later tap is out
						// of range as well.
						if (i - j < 0) break;
						sum += vals[i - j] * B[j];
					}
				}

				// do all the feedback loops
				for (int j = 1; j < A.Length; j++) {
					if (i - j < 0) break;
					sum -= result[i - j] * A[j];
				}

				// A null A skips both the feedback loop and this scaling, which leaves a pure
				// feedforward filter.
				if (A.Length != 0)
					sum *= A[0];

				result[i] = sum;
			}
			return result;
		}

		// performes a bilinear transform
		// A[] and B[] are the result filter coefficients
		// N[] is the impulse respons to the analog filter
		// T is the sampling period
		public static void billinearTransform(out double[] A, out double[] B, double[] N, double T) {
			double[] newN = new double[N.Length];

			// The substitution used is s = (2/T)(z-1)/(z+1).
			T = 2.0 / T; // the code for a normalized filter is a lot simpler

			// the top of the equasion
			int i;
			double multT = 1;
			for (i = 0; i != N.Length; i++) {
				int j = 0;
				// The term N[i]*s^i becomes N[i]*(2/T)^i*(z-1)^i*(z+1)^(len-1-i), so every nn has
				// exactly N.Length entries.
				double[] nn = new double[] { N[i] * multT };
				for (; j < i; j++) {
					nn = conv(nn, new double[] { -1, 1 });
				}
				for (; j < N.Length - 1; j++) {
					nn = conv(nn, new double[] { 1, 1 });
				}
				for (j = 0; j != newN.Length; j++) {
					newN[j] += nn[j];
				}
				multT *= T; // T^(N-1)
			}

			// the below part
			B = new double[] { 1 };
			int ii;
			for (ii = 0; ii < N.Length - 1; ii++) {
				B = conv(B, new double[] { 1, 1 });
			}
			A = new double[newN.Length];
			double maxA = 0;
			for (ii = 0; ii != A.Length; ii++) {
				A[ii] = newN[A.Length - ii - 1];
				if (Math.Abs(A[ii]) > maxA) maxA = Math.Abs(A[ii]);
			}
			// Both arrays are divided by the same largest |A|, so their ratio, and therefore the
			// response, is unchanged.
			for (ii = 0; ii != B.Length; ii++) {
				B[ii] /= maxA;
			}
			for (ii = 0; ii != A.Length; ii++) {
				A[ii] /= maxA;
			}
		}

		public static double[] filter(double[] B, double[] A, double[] vals) {
			double[] result = new double[vals.Length + B.Length];
			if (A == null) A = new double[] { };
			for (int i = 0; i != result.Length; i++) {
				double sum = 0;

				// do all in feedforward stage
				for (int j = 0; j != B.Length; j++) {
					if (i - j < vals.Length) {
						if (i - j < 0) break;
						sum += B[j] * vals[i - j];
					}
				}

				// do all the feedback loops
				for (int j = 1; j < A.Length; j++) {
					if (i - j < 0) break;
					sum -= A[j] * result[i - j];
				}

				if (A.Length != 0)
					sum *= A[0];

				result[i] = sum;
			}
			return result;
		}

		public class OnlineFilter {
			double[] A, B;
			public OnlineFilter(double[] B, double[] A) {
				this.A = A;
				this.B = B;
				if (this.A == null)
					this.A = new double[] { 1 };
				// Fixed circular buffer of intermediate values, so A and B must each have fewer
				// than 65536 entries.
				delayLine = new double[65536];
			}
			double[] delayLine;
			int delayIndex;
			private double dl(int idx) {
				idx += delayIndex;
				// Maps an offset relative to the current position into the ring; dl(-i) is the
				// value from i calls ago.
				while (idx < 0)
					idx += 65536;
				while (idx >= 65536)
					idx -= 65536;
				return delayLine[idx];
			}
			public double loop(double value) {
				// This is Direct Form II: the feedback terms are removed first (A[0] is never
				// read), then the stored value is fed through B.
				for (int i = 1; i < A.Length; i++) {
					value -= A[i] * dl(-i);
				}
				delayLine[delayIndex] = value;
				value = 0;
				for (int i = 0; i < B.Length; i++) {
					value += B[i] * dl(-i);
				}
				delayIndex += 1;
				if (delayIndex == delayLine.Length) delayIndex = 0;
				return value;
			}
		}

		public class MovingAverageFilter {
			/// <summary>
			/// Calculates the moving average
			/// </summary>
			/// <param name="p">Size of the running window</param>
			private static Func<double, double> SMA(int p) {
				// The queue is captured by the closure, so its state lasts across calls and each
				// call averages at most p values.
				var s = new Queue<double>(p);
				return x => {
					if (s.Count >= p)
						s.Dequeue();
					s.Enqueue(x);
					return s.Average();
				};
			}


			private readonly Func<double, double> _runningCalculator;
			public MovingAverageFilter(int size) {
				_runningCalculator = SMA(size);
			}

			public double loop(double value) {
				return _runningCalculator(value);
			}
		}

		public static Complex[] freqResponse(double[] B, double[] A, int resLength) {
			Complex[] results = new Complex[resLength];
			if (A == null) { A = new double[] { 1 }; }
			for (int i = 0; i < resLength; i++) {
				// The angle steps from 0 toward pi, not reaching it; for example, resLength 4
				// gives 0, pi/4, pi/2 and 3pi/4.
				double adj = Math.PI * i / resLength;
				Complex nom = new Complex();
				Complex denom = new Complex();
				for (int j = 0; j < A.Length; j++) {
					denom += A[j] * Complex.ExpI(adj * j);
				}
				for (int j = 0; j < B.Length; j++) {
					nom += B[j] * Complex.ExpI(adj * j);
				}
				results[i] = nom / denom;
			}
			return results;
		}
	}
}
