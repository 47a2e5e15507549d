/*
 * Synthetic image provider: any nearest-time request gets a ramp image sized by the Width and
 * Height sliders, while index and ping-number lookups return null. Width and Height are saved and
 * restored through Serialize with 20 as the default, and the provider always reports itself valid.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System;
using Alvetro.Utils;

namespace NaviModel.Watercolumn
{
	class SimulatedProvider : ImageProvider
	{
		double dw = 20;
		double dh = 20;

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addSlider("Width", "dw", "px", 1, 2, 300);
			dgc.addSlider("Height", "dh", "px", 1, 2, 300);
		}



		public override FanImage getImageAtPingNumber(int head, int i)
		{
			return null;
		}



		public override FanImage getImageAtIndex(int head, int i)
		{
			return null;
		}

		public override FanImage getImageNearestTime(int head, DateTime t)
		{
			// Fractional slider values are truncated.
			int w = (int)dw;
			int h = (int)dh;

			float[] floatBuffer = new float[w * h];

			int k = 0;
			int gg = 0;
			for (int j = 0; j < h; j++)
			{ 
				for (int i = 0; i < w; i++)
				{
					floatBuffer[k++] = gg;
					// Values ramp 0 to 99 in row-major order and wrap. With width 20, each row
					// starts 20 higher: rows 0 to 4 start at 0, 20, 40, 60 and 80, and row 5
					// starts at 0 again.
					gg = (gg+1) % 100;
				}
			}

			// Uses ping number 0, a span of -45 to 45 degrees, range 10, and the requested time.
			FanImage fim = new FanImage(floatBuffer, w, h, 0, -45, 45, 10,t);
			return fim;
		}

		public override string getOptionName()
		{
			return "Simulated";
		}

		public override void Serialize(ESerializer ser)
		{
			ser.SerializeDouble(ref dw, "Width", 20);
			ser.SerializeDouble(ref dh, "Height", 20);
		}

		internal override bool isValid()
		{
			return true;
		}
	}
}
