/*
 * Builds evenly spaced tick values covering a window centred on m_dCenter. Setup recomputes only
 * when an input or either converter delegate differs from the last call, so the 1E+300 starting
 * values make a first call normally recompute. UpdateTicks converts the desired step to output
 * units, rounds it with Geometry.FindNiceStep, converts back, then collects multiples of that step
 * inside the window in ascending order.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
	public class TickedAxis
	{
		public double m_dStep;

		private double m_dCenter = 1E+300;

		private double m_dWindow = 1E+300;

		private double m_dOptimalStep = 1E+300;

		private Func<double, double> m_convertUnitForward = (double v) => v;

		private Func<double, double> m_convertUnitBackward = (double v) => v;

		public List<double> m_vTicks = new List<double>();

		public int m_nNumDecimals;

		public void Setup(double dCenter, double dWindow, double dOptimalStep)
		{
			// Reuses the current converters, which are identity functions until another Setup
			// supplies others.
			Setup(dCenter, dWindow, dOptimalStep, m_convertUnitForward, m_convertUnitBackward);
		}

		public void Setup(double dCenter, double dWindow, double dOptimalStep, Func<double, double> convertUnitForward, Func<double, double> convertUnitBackward)
		{
			if (m_dCenter != dCenter || m_dWindow != dWindow || m_dOptimalStep != dOptimalStep || m_convertUnitForward != convertUnitForward || m_convertUnitBackward != convertUnitBackward)
			{
				m_dCenter = dCenter;
				m_dWindow = dWindow;
				m_dOptimalStep = dOptimalStep;
				m_convertUnitForward = convertUnitForward;
				m_convertUnitBackward = convertUnitBackward;
				UpdateTicks();
			}
		}

		private void UpdateTicks()
		{
			m_vTicks.Clear();
			double window = Math.Abs(m_dWindow);
			double val = m_dCenter - window * 0.5;
			double upper = val + window;
			double dOptimalStep_out_unit = m_convertUnitForward(m_dOptimalStep);
			m_dStep = Geometry.FindNiceStep(dOptimalStep_out_unit, out m_nNumDecimals, 1.0);
			m_dStep = m_convertUnitBackward(m_dStep);
			// A step of double.MaxValue ends with no ticks.
			if (m_dStep == double.MaxValue)
			{
				return;
			}
			// Ticks are multiples of m_dStep, starting from the one nearest the center; for
			// example, center 7 and step 5 give anchor 5.
			double anchor = Math.Round(m_dCenter / m_dStep) * m_dStep;
			int stepIndex = 0;
			while (true)
			{
				int outsideCount = 0;
				for (int i = -1; i <= 1; i += 2)
				{
					double tick = anchor + (double)(stepIndex * i) * m_dStep;
					bool inside = val <= tick && tick <= upper;
					if (!inside)
					{
						outsideCount++;
					}
					if (inside)
					{
						m_vTicks.Add(tick);
					}
					if (stepIndex == 0)
					{
						break;
					}
				}
				// Walks outward on both sides, stopping once both ticks at this index fall
				// outside; more than 200 ticks discards them all.
				if (outsideCount == 2)
				{
					break;
				}
				if (m_vTicks.Count > 200)
				{
					m_vTicks.Clear();
					break;
				}
				stepIndex++;
			}
			m_vTicks.Sort();
		}
	}
}
