using System;
using System.Collections.Generic;
using System.Drawing; 

namespace Alvetro.Utils.Chart
{
	/// <summary>
	/// The base class for implementAxis.
	/// 
	/// If UseLabels is false, the axis will automatically scale itself depending
	/// on the Maximum and Minimum values.
	/// If UseLabels is true, the axis will not be scaled but show the list of labels
	/// instead.
	/// </summary>
	public abstract class ESimpleAxis
	{
		public abstract void Draw(Rectangle drawingArea, Graphics g);

		/// <summary>
		/// Gets or sets the font used by the axes
		/// </summary>
		protected Font _font = EUtil.newFont("tahoma", 10);
		public Font Font { get{return this._font;} set{ _font = value;} }

		/// <summary>
		/// Gets the acutal line-width of the axis, which must be larger than zero
		/// </summary>
		public int AxisLineWidth{get{ return this._axisLineWidth;}}
		protected int _axisLineWidth = 3;

		/// <summary>
		/// gets or sets the format strung used to display a position as string
		/// </summary>
		public string NumberFormat{ get{ return _numberFormat;} set{ _numberFormat = value;} }
		protected string _numberFormat = "0.00";

		/// <summary>
		/// Gets or sets if the number of label list or continous values will be used.
		/// </summary>
		public bool UseLabels{ get{ return _useLabels;} set{ _useLabels = value;} }
		protected bool _useLabels = false;

		protected List<string> _labelList = new List<string>();
		/// <summary>
		/// Copies the labels and switches the axis into label mode. ClearLabels does not switch it
		/// back.
		/// </summary>
		public void SetLabels(ref List<string> labels)
		{
			this._labelList.Clear();
			foreach(String s in labels)
				this._labelList.Add(s);
			_useLabels = true;
		}
		public List<string> GetLabels()
		{
			return new List<string>(this._labelList);
		}
		public void ClearLabels()
		{
			_labelList.Clear();
		}


		/// <summary>
		/// Gets or sets the  maximum value (not used when _useLabels == true)
		/// </summary>
		public double Maximum{get{ return this._maximum;} set{ _maximum = value;}}
		protected double _maximum;
		/// <summary>
		/// Gets or sets the minimum (not used when _useLabels == true)
		/// </summary>
		public double Minimum{get{ return this._minimum;} set{ _minimum = value;}}
		protected double _minimum;

		/// <summary>
		/// Gets the axis-start point.
		/// </summary>
		public Point StartPoint{get{ return new Point(this._startPoint.X, this._startPoint.Y);}}
		protected Point _startPoint = new Point(0,0);
		/// <summary>
		/// Gets the axis-end point.
		/// </summary>
		public Point EndPoint{get{ return new Point(this._endPoint.X, this._endPoint.Y);}}
		protected Point _endPoint = new Point(0,0);

		/// <summary>
		/// Gets the calculated values and positions of the tick-marks.
		/// </summary>
		public Dictionary<double, Point> TickMarkList
		{
			get
			{
				Dictionary<double, Point>	tickMarkList = new Dictionary<double, Point>();
				foreach(KeyValuePair<double, Point> pair in this._tickMarkList)
				{
					tickMarkList.Add(pair.Key, new Point(pair.Value.X, pair.Value.Y));
				}
				return tickMarkList;
			}
		}
		protected Dictionary<double, Point> _tickMarkList = new Dictionary<double, Point>();

		/// <summary>
		/// Gets or sets the maximum space reserved for displaying the labels.
		/// </summary>
		public int MaxLabelSpace{ get{ return _maxLabelSpace;} set{ _maxLabelSpace = value;} }
		protected int _maxLabelSpace = 50;
		/// <summary>
		/// Gets or sets the minimum space between two distandt tick-marks in pixels.
		/// </summary>
		public int MinTickMarkSpace{ get{ return _minTickMarkSpace;} set{ _minTickMarkSpace = value;} }
		protected int _minTickMarkSpace = 30;
		/// <summary>
		/// Gets the actually used space between two distand tick-marks.
		/// </summary>
		public int TickMarkSpacing{ get{ return _tickMarkSpacing;} }
		protected int _tickMarkSpacing;
		/// <summary>
		/// Gets or sets if the labels will be shifted on uneven id.
		/// 
		/// For horizontal axes only.
		/// </summary>
		public bool ShiftLabels{ get{ return _shiftLabels;} set{ _shiftLabels = value;} }
		protected bool _shiftLabels;

		/// <summary>
		/// Gets or sets the color of the label, line, and the tick-marks
		/// </summary>
		public Color AxisColor{ get{ return _axisColor;} set{ _axisColor = value;} }
		protected Color _axisColor = Color.Black;

		public ESimpleAxis()
		{
		}

		/// <summary>
		/// In label mode the value is looked up as a tick key, and a miss returns (0, 0). Otherwise
		/// the value is scaled along the axis.
		/// </summary>
		public Point Value2AxisPoint(double value)
		{
			double realAxisLength = GetAxisLength();

			Point result;
			if(this._useLabels == true)
			{
				result = new Point(0, 0);
				if(this._tickMarkList.ContainsKey(value) == true)
				{
					result.X = this._tickMarkList[value].X;
					result.Y = this._tickMarkList[value].Y;
				}
			}
			else
				result = this.GetPointOnAxis(realAxisLength, ValToPxl(value, System.Convert.ToInt32(realAxisLength)));

			return result;
		}
		public double GetAxisLength()
		{
			return Math.Sqrt(Math.Pow(this._endPoint.X - this._startPoint.X, 2.0) + Math.Pow(this._endPoint.Y - this._startPoint.Y, 2.0));
		}
		/// <summary>
		/// Axes with no X extent move up from the start point, and axes with no Y extent move
		/// right. Slanted axes use the direction swapped across, which matches neither straight
		/// case.
		/// </summary>
		public Point GetPointOnAxis(double pxl_axisLength, double pxl_distanceFromStartPoint)
		{
			Point result = new Point(0,0);
			Point p = new Point(0,0);

			p.X = this._endPoint.X - this._startPoint.X;
			p.Y = this._startPoint.Y - this._endPoint.Y;

			if(p.X == 0)
			{
				result.X = this._startPoint.X;
				result.Y = this._startPoint.Y - Convert.ToInt32(pxl_distanceFromStartPoint);
			}
			else if(p.Y == 0)
			{
				result.X = this._startPoint.X + Convert.ToInt32(pxl_distanceFromStartPoint);
				result.Y = this._startPoint.Y;
			}
			else
			{
				result.X = this._startPoint.X + (int)(p.Y*pxl_distanceFromStartPoint/pxl_axisLength);
				result.Y = this._startPoint.Y - (int)(p.X*pxl_distanceFromStartPoint/pxl_axisLength);
			}

			return result;
		}
		/// <summary>
		/// Maps the range from minimum to maximum onto the given pixel length; for example min 0,
		/// max 10 and 200 px puts 2.5 at 50 px. Equal min and max make the scale infinite.
		/// </summary>
		protected int ValToPxl(double value, int pxl_axisLength)
		{
			double scale = pxl_axisLength / (this._maximum-this._minimum);
			return (int)System.Math.Round((value-this._minimum)*scale);
		}
		protected double PxlToVal(int pixel, int pxl_axisLength)
		{
			double scale = pxl_axisLength / (this._maximum-this._minimum);
			return pixel/scale+this._minimum;
		}
		/// <summary>
		/// Gives a tick step of 1, 2.5 or 5 times a power of ten, starting from 0.01, that stays
		/// below the wanted fraction of the range. For example, range 100 with fraction 0.3 needs a
		/// step under 30, and 25 is returned.
		/// </summary>
		public static double PrettySpacing(double dl, double dh, double spacemin)
		{
			spacemin = (dh-dl) * spacemin;
			double res = 0.01;
			while(res < spacemin)
				res *= 10;
			res /= 10;

			if((5*res) < spacemin)
				return (5*res);
			if((2.5*res) < spacemin)
				return (2.5*res);
			return res;
		}

		/// <summary>
		/// Fils the _tickMarkList and returns the spacing between two tick marks in pixels.
		/// </summary>
		/// <param name="min_pxl_spacing">the minimum space between two ticks</param>
		/// <returns>spacing between two ticks</returns>
		protected virtual int CalcTickPositions(int min_pxl_spacing)
		{
			int pxlSpacing = this._minTickMarkSpace;
			_tickMarkList.Clear();

			if(_useLabels == true)
			{
				int nLabels = this._labelList.Count;
				// Splits the axis width into label count + 1 gaps, with ticks at gaps 1 to n, but
				// never closer together than min_pxl_spacing.
				pxlSpacing = (this._endPoint.X - this._startPoint.X)/(nLabels+1);
				if(pxlSpacing < min_pxl_spacing)
					pxlSpacing = min_pxl_spacing;

				int pos = this._startPoint.X + pxlSpacing;
				for(int n = 0; n < nLabels; n++)
				{
					Point p = new Point(pos, this._startPoint.Y);
					this._tickMarkList.Add(n, p);
					pos += pxlSpacing;
				}
			}
			else //continous axis
			{
				double valueSpacing = 0;
			
				int axisLength = (int)this.GetAxisLength();

				valueSpacing = PrettySpacing(_minimum, _maximum, ((double)min_pxl_spacing/(double)axisLength));
				// The first multiple of the step above the minimum; for example
				// min 3 with step 5 gives 5.
				double rounded = System.Math.Floor(this._minimum/valueSpacing)*valueSpacing+valueSpacing;
				pxlSpacing = this.ValToPxl(valueSpacing, axisLength);

				//mark first value
				double values = rounded;
				Point point = new Point(this._startPoint.X, this._startPoint.Y);
				double lastValue = double.MinValue;
				// The minimum always gets a tick at the axis start, even when it is not a multiple
				// of the step.
				this._tickMarkList.Add(this._minimum, point);
				lastValue = this._minimum;

				//mark all inside left-right limits
				while(values < this._maximum)
				{
					if(values > this._minimum)
					{
						point = this.GetPointOnAxis(axisLength, this.ValToPxl(values, axisLength));
						// Skips values closer than 0.01 to the last tick, which also keeps
						// dictionary keys from repeating after rounding.
						if(lastValue != values && Math.Abs(lastValue-values) >= 0.01)
						{
							this._tickMarkList.Add(values, point);
							lastValue = values;
						}
					}
					values += valueSpacing;
				}
			}

			return pxlSpacing;
		}
	}

	/// <summary>
	/// A bottom horizontal implementation of the EAxis
	/// </summary>
	public class HorizontalBottomAxis : ESimpleAxis
	{
		public HorizontalBottomAxis()
		{
			ShiftLabels = true;
		}

		public override void Draw(Rectangle drawingArea, Graphics g)
		{
			#region calculations 

			int	offset = 6;
			int tickLength = 2;
			Pen	pen = new Pen(this._axisColor, this.AxisLineWidth);
			Pen tickPen = new Pen(this._axisColor, tickLength);

			//- init horizontal axis position
			this._startPoint.X = drawingArea.Left + this._maxLabelSpace;
			this._startPoint.Y = drawingArea.Bottom-this._maxLabelSpace;

			this._endPoint.X = drawingArea.Right - 5;
			this._endPoint.Y = drawingArea.Bottom-this._maxLabelSpace;

			#endregion
			#region draw x-axis

			g.DrawLine(pen, this._startPoint.X-offset, this._startPoint.Y, this._endPoint.X, this._endPoint.Y);

			#endregion
			#region draw ticks

			//calc positions of the ticks
			_tickMarkSpacing = CalcTickPositions(_minTickMarkSpace);
			
			//draw the ticks
			if(_useLabels == true)
			{
				Point	outside = new Point(0,0);
				outside.Y = this._startPoint.Y + offset;
				
				string	s;
				SizeF	stringSize = new SizeF(0, 0);
				PointF	stringPos = new PointF(0, 0);
				
				Brush brush = new SolidBrush(this._axisColor);
				float height = g.MeasureString("gd", this._font).Height;
				bool shiftLabel = false;

				foreach(KeyValuePair<double, Point> pair in _tickMarkList)
				{
					int id = 0;
					s = "";
					outside.X = pair.Value.X;

					if(drawingArea.Contains(pair.Value) && drawingArea.Contains(outside))
					{
						g.DrawLine(tickPen, pair.Value, outside);
						
						id = System.Convert.ToInt32(pair.Key);
						if(id < this._labelList.Count && id >= 0)
						{
							s = this._labelList[id];
							stringSize = g.MeasureString(s, this._font);
							stringPos = outside;
							stringPos.X -= stringSize.Width/2;
							stringPos.Y += 2;
							// When shifting is on, every other label is moved down one line so
							// that wide neighbouring labels do not overlap.
							if(shiftLabel == true)
								stringPos.Y += height;
							g.DrawString(s, this._font, brush, stringPos);

							if(shiftLabel == true)
								shiftLabel = false;
							else if(this._shiftLabels == true)
								shiftLabel = true;
						}
					}
				}
			}
			#endregion
		}
	}

	/// <summary>
	/// A left-vertical implementation of the ESimpleAxis class
	/// </summary>
	public class VerticalLeftAxis : ESimpleAxis
	{
		public VerticalLeftAxis()
		{
			this._font = EUtil.newFont("tahoma",8);
		}

		public override void Draw(Rectangle drawingArea, Graphics g)
		{
			#region calculations 

			int	offset = 6;
			int tickLength = 2;
			Pen	pen = new Pen(this._axisColor, this.AxisLineWidth);
			Pen tickPen = new Pen(this._axisColor, tickLength);

			this._startPoint.X = drawingArea.Left + this._maxLabelSpace;
			this._startPoint.Y = drawingArea.Bottom-this._maxLabelSpace;

			this._endPoint.X = drawingArea.Left + this._maxLabelSpace;
			this._endPoint.Y = drawingArea.Top + 5;

			#endregion
			#region draw y-axis

			g.DrawLine(pen, this._startPoint.X, this._startPoint.Y+offset, this._endPoint.X, this._endPoint.Y);

			#endregion
			#region draw ticks

			//calc positions of the ticks
			_tickMarkSpacing = CalcTickPositions(this._minTickMarkSpace);
			
			//draw the ticks with labels
			if(_useLabels == false)
			{
				Point	outside = new Point(0,0);
				outside.X = this._startPoint.X - offset;
				
				string	s;
				SizeF	stringSize = new SizeF(0, 0);
				PointF	stringPos = new PointF(0, 0);
				
				Brush brush = new SolidBrush(this._axisColor);

				foreach(KeyValuePair<double, Point> pair in _tickMarkList)
				{
					int strSpace = _maxLabelSpace;
					s = "";
					outside.Y = pair.Value.Y;

					if(drawingArea.Contains(pair.Value) && drawingArea.Contains(outside))
					{
						g.DrawLine(tickPen, pair.Value, outside);
						s = pair.Key.ToString(this._numberFormat);

						strSpace = _maxLabelSpace -offset;
						stringSize = g.MeasureString(s, this._font, strSpace);
						stringPos = outside;
						stringPos.Y -= stringSize.Height/2;
						stringPos.X -= strSpace;
						g.DrawString(s, this._font, brush, stringPos);
					}
				}
			}
			
			#endregion
		}
	}
}
