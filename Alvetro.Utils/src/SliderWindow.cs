/*
 * Shows a tool window whose track bar positions index m_vValues, the int table from GetLogAxis,
 * which the binary searches expect in ascending order. The text box shows the current value
 * through Format, and typed text comes back through Parse. Scrolling or accepted text raises
 * onSliderValueChanged, OK raises onOkClicked and closes, and closing raises onClose.
 * getSliderValue keeps at most one open window per name and returns its value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Alvetro.Utils
{
	public partial class SliderWindow : Form
	{
	
		public delegate void OkClick(int index, int value);
		public OkClick onOkClicked;

		public delegate void OnSliderValueChanged(int index, int value);
		public OnSliderValueChanged onSliderValueChanged;

		public delegate void OnClose();
		public OnClose onClose;

		public bool m_bLogaritmicScale;
		public int[] m_vValues;
        private double val;
        public string unit;
        public double scale = 1.0;


        public SliderWindow(string sTitle, int nStartValue, int nEndValue, int nCurrentValue, bool logarithmic, string unit, double scale)
		{
            this.unit = unit;
            this.scale = scale;
            init(sTitle, nStartValue, nEndValue, nCurrentValue, logarithmic);
		}
        public SliderWindow(string sTitle, int nStartValue, int nEndValue, int nCurrentValue, bool logarithmic)
        {
            init(sTitle, nStartValue, nEndValue, nCurrentValue, logarithmic);
        }
        private void init(string sTitle, int nStartValue, int nEndValue, int nCurrentValue, bool logarithmic)
        {
            InitializeComponent();
            // Set before GetLogAxis, which picks its branch from this flag and also sets
            // TickFrequency.
            m_bLogaritmicScale = logarithmic;
            Text = sTitle;
            m_vValues = GetLogAxis(nStartValue, nEndValue);
            // A value between entries lands on the next larger entry, and one above every entry is
            // held at the last position; e.g. with table 0..10, 12, ..., 30 and current 11, the
            // search misses and its complement gives the index of 12.
            int index = Array.BinarySearch(m_vValues, nCurrentValue);
            if (index < 0)
            {
                index = ~index;
            }
            if (index >= m_vValues.Length)
            {
                index = m_vValues.Length - 1;
            }
            trackBar1.Minimum = 0;
            trackBar1.Maximum = m_vValues.Length - 1;
            trackBar1.Value = index;

            setval(nCurrentValue);
            ShowInTaskbar = false;
        }

		private void trackBar1_Scroll(object sender, EventArgs e)
		{
			int nValue = trackBar1.Value;
			if (onSliderValueChanged != null)
				onSliderValueChanged(nValue, m_vValues[nValue]);

			valueTextBox.BackColor = System.Drawing.SystemColors.Window;
            setval(m_vValues[nValue]);
		}


		/// <summary>
		/// val is the last value passed to setval, so after typed text it is the parsed number,
		/// truncated here, not the table entry; the result is always true.
		/// </summary>
		public bool getIndexAndValue(out int index, out int val)
		{
			index = trackBar1.Value;
			val = (int)this.val;
			return true;
		}

		public int getValue()
		{
			int index;
			int val;
			getIndexAndValue(out index, out val);
			return val;
		}

		private void button1_Click(object sender, EventArgs e)
		{

            int nValue = trackBar1.Value;
            if (onOkClicked != null)
            {
                onOkClicked(nValue, m_vValues[nValue]);
            }
            Close();
		}

		private void SliderWindow_FormClosed(object sender, FormClosedEventArgs e)
		{
            if(onClose!=null)
                onClose();
		}

		public int[] GetLogAxis(int nMinValue, int nMaxValue)
		{
			List<int> aRet = new List<int>();

			if (m_bLogaritmicScale)
			{
				// Starting at nMinValue, each round adds up to ten steps of nTmp and then doubles
				// nTmp; a step past nMaxValue is replaced by nMaxValue and ends the round. E.g. 0
				// to 45 gives 0, 1..10, 12..30, 34, 38, 42, 45.
				int nTmp = 1;
				int nStart = nMinValue;

				aRet.Add(nStart);

				while (nStart < nMaxValue)
				{
					int nInc = 10;
					for (int i = 0; i < nInc; i++)
					{
						nStart = nStart + nTmp;

						if (nStart > nMaxValue)
						{
							nStart = nMaxValue;
							aRet.Add(nStart);
							break;
						}

						aRet.Add(nStart);
					}

					nTmp = nTmp * 2;
				}
				trackBar1.TickFrequency = 5;
			}
			else
			{
				int nSteps = 1000;
				for (int i = 0; i < nSteps; i++)
				{
					// Integer arithmetic: i 0 gives nMinValue and i 999 gives nMaxValue; i times
					// the range must fit in an int, so ranges up to about 2.1 million, and ranges
					// under 999 repeat entries.
					int nVal = (i * (nMaxValue - nMinValue)) / (nSteps - 1) + nMinValue;
					aRet.Add(nVal);
				}
				trackBar1.TickFrequency = 100;
			}

			return aRet.ToArray();
		}

        private void textBox1_Leave(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            double d = 0;
            if(Parse(tb.Text, ref d))
            {
                int nVal = (int)d;
                // The truncated number must lie between the first and last entries, or the box
                // turns red and the thumb stays put. Inside, the thumb moves to the first entry
                // not below it, but the callback and stored value keep the typed number: typing 11
                // on the table above puts the thumb on 12 and reports 11.
                if ((m_vValues[0] <= nVal) && (nVal <= m_vValues[m_vValues.Length - 1]))
                {
                    int index = Array.BinarySearch(m_vValues, nVal);
                    if (index < 0)
                    {
                        index = ~index;
                    }
                    if ((trackBar1.Minimum <= index) && (index <= trackBar1.Maximum))
                    {
                        valueTextBox.BackColor = System.Drawing.SystemColors.Window;
                        trackBar1.Value = index;
                        if (onSliderValueChanged != null)
                            onSliderValueChanged(index, (int)d);

                        setval(d);

                        return;
                    }
                }
            }
            valueTextBox.BackColor = System.Drawing.Color.Red;
        }

        protected virtual string Format(double value)
        {
            return EUtil.Format(value, unit, scale);
        }
        protected virtual bool Parse(string s, ref double k)
        {
            return EUtil.Parse(s, ref k, scale);
        }

        /// <summary>
        /// Keyed by window title; an entry leaves when its window closes, so a later call with that
        /// name opens a fresh window.
        /// </summary>
        static Dictionary< string, SliderWindow> sliders = new Dictionary<string, SliderWindow>();
        public static double getSliderValue(string name, int min, int max, int current, Action onSliderChanged = null, Action onSliderClosed = null, bool logarithmic = false)
        {
            SliderWindow wnd;
            if (!sliders.TryGetValue(name, out wnd))
            {
                wnd = new SliderWindow(name, min, max, current, logarithmic);
                wnd.onSliderValueChanged = (x, val) =>
                {
                    if (onSliderChanged != null)
                        onSliderChanged();
                };
                wnd.FormClosed += (sender, e) =>
                {
                    if (onSliderClosed != null)
                        onSliderClosed();
                    sliders.Remove(name);
                };
                // Owned by the first open form, so at least one form must already be open.
                wnd.Show(Application.OpenForms[0]);

                sliders.Add(name, wnd);
            }

            return wnd.getValue();
        }

        void setval(double val)
        {
            this.val = val;
            valueTextBox.Text = Format(val);
        }

    }
}
