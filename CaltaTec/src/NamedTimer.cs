/*
 * Times intervals per frame with one HiPerfTimer: Start appends a TimeItem for the frame and
 * starts timing, and Stop fills the latest item with the duration scaled by 1000 and rounded.
 */
using System;
using System.Collections.Generic;
using Alvetro.Utils;

namespace CaltaTec
{
	public class NamedTimer
	{
		public class TimeItem
		{
			public int m_nTime_ms;
			public int m_nFrame;
		}

		private string m_sName;
		private HiPerfTimer m_hpt = new HiPerfTimer();
		public List<TimeItem> m_vTimeItems = new List<TimeItem>();

		public NamedTimer(string sName)
		{
			m_sName = sName;
		}

		public void Start(int nFrame)
		{
			TimeItem ti = new TimeItem();
			ti.m_nFrame = nFrame;
			m_vTimeItems.Add(ti);
			m_hpt.Start();
		}
		public TimeItem Stop()
		{
			m_hpt.Stop();

			// Stop needs a prior Start, since with an empty list this index throws.
			TimeItem ti = m_vTimeItems[m_vTimeItems.Count - 1];
			ti.m_nTime_ms = (int)Math.Round(m_hpt.Duration * 1000);

			return ti;
		}
		public void Pause()
		{
			m_hpt.Pause();
		}
		public void Resume()
		{
			m_hpt.Resume();
		}
	}
}
