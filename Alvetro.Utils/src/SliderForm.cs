/*
 * Shows a tool window whose track bar, fixed to positions 0 to 1000, stands for a double range,
 * converted both ways by a Scaler built from the range and the logarithmic flag. Each thumb move
 * raises SliderChanged with the form's id and getValue's result, and showSliders stacks several
 * forms over the parent's bottom-right corner.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public partial class SliderForm : Form
    {
        double valMin;
		double valMax;
		Scaler scaler;

		public delegate void OnSliderChanged(string id, double fraction);
		public OnSliderChanged SliderChanged;
		private string id;

		public SliderForm(string caption, string id, double min, double max, double val, bool logarithmic = false)
        {
			ECrashLog.sLogMessage("SliderForm " + caption + " " + id +" "+ min.ToString()+" " + max.ToString() + " " + val.ToString());
            InitializeComponent();
			this.Text = caption;
			this.id = id;

			ShowInTaskbar = false;

			Geometry.sortMinMax(ref min, ref max);

			this.valMin = min;
			this.valMax = max;

			trackBar1.Minimum = 0;
			trackBar1.Maximum = 1000;
			trackBar1.TickFrequency = 100;

			// The 1000 passed here must match trackBar1.Maximum, or positions and values stop
			// lining up.
			scaler = Scaler.getScaler(min, max, 1000, logarithmic);

            // No caller can have set SliderChanged yet, so any ValueChanged raised here returns
            // without a callback.
            setValue(val);
        }


        public double getValue()
        {
            return scaler.x2y(trackBar1.Value);
        }

		private void setValue(double val)
        {
            if (val < valMin)
            {
                val = valMin;
            }

            if (val > valMax)
            {
                val = valMax;
            }

            trackBar1.Value = scaler.y2x(val);
        }


        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (SliderChanged == null)
            {
                return;
            }

            var bar = (TrackBar)sender;

			SliderChanged(this.id, this.getValue());
        }

		public static void showSliders(SliderForm[] sliders, Form parentForm, OnSliderChanged sliderChangeCallback)
        {
			int y = (parentForm.Location.Y + parentForm.Height)-10;
			int x = (parentForm.Location.X + parentForm.Width)-10;
			// The last slider goes lowest and each earlier one directly above it, all
			// right-aligned 10 px inside the parent; e.g. a parent at (100,100) sized 400x300
			// gives x 490 and y 390, so an 80 px tall last slider gets its top at 310.
			for (int i = 0; i < sliders.Length; i++)
			{
				var slider = sliders[sliders.Length-1-i];

				int w = x - slider.Width;
				y -= slider.Height;

				slider.SliderChanged += sliderChangeCallback;
				
				slider.StartPosition = FormStartPosition.Manual;
				slider.Location = new Point(w, y);
				slider.ShowInTaskbar = false;
				slider.Show(parentForm);
			}
        }
    }
}
