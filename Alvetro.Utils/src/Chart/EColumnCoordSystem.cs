/*
 * Draws a column chart where each column belongs to one label on the bottom axis, matched by
 * index, and its value sets the bar height against the left axis. CreateColumns builds both the
 * columns and the labels, so it must run before values are set. Draw picks the vertical range from
 * the values when auto-scaling is on, draws both axes, and then places the bars using the tick
 * positions the axes just computed.
 */
using System;
using System.Collections.Generic;
using System.Drawing; 

namespace Alvetro.Utils.Chart
{
	/// <summary>
	/// A two-dimensional column chart coordinate system with a vertical and a horizontal axis.
	/// </summary>
	public class EColumnCoordSystem : ISimpleCoordSystem
	{
		/// <summary>
		/// For drawing the vertial position
		/// </summary>
		public VerticalLeftAxis Y = new VerticalLeftAxis();
		/// <summary>
		/// For drawing the horizontal position
		/// </summary>
		public HorizontalBottomAxis X = new HorizontalBottomAxis();
		/// <summary>
		/// Kept in the same order as X's labels, so the column at index n is drawn at tick n.
		/// </summary>
		public ESimpleColumnList columnList = new ESimpleColumnList();
		public double horizontalLine = 0;
		public bool showHorizontalLine = false;

		/// <summary>
		/// If set to true the y-axis will be auto scaled depending on the max and min values
		/// </summary>
		protected bool _useAutoScaledYAxis = true;
		public bool UseAutoScaledYAxis{ get{ return _useAutoScaledYAxis;} set{ _useAutoScaledYAxis = value;} }

		public EColumnCoordSystem(){}

		public virtual void CreateColumns(ref List<String> names)
		{
			this.CreateColumns(ref names, new ESimpleColumn());
		}
		/// <summary>
		/// Each column starts as a copy of the prototype's style, and the names become X's labels,
		/// which also puts X into label mode.
		/// </summary>
		public virtual void CreateColumns(ref List<String> names, ESimpleColumn protoType)
		{
			ClearColumns();

			foreach(String s in names)
			{
				this.columnList.Add(new ESimpleColumn(protoType));
			}

			this.X.SetLabels(ref names);
		}

		public virtual void ClearColumns()
		{
			this.columnList.Clear();
			this.X.ClearLabels();
		}

		public int SetColumnValue(string columnName, double value)
		{
			List<string> labelList = this.X.GetLabels();
			int nLabels = labelList.Count;

			for(int n = 0; n < nLabels; n++)
			{
				if(columnName.CompareTo(labelList[n]) ==0)
					return SetColumnValue(n, value);
			}

			return -1;
		}

		public int SetColumnValue(int columnIndex, double value)
		{
			if( columnIndex >= 0 && columnIndex < this.columnList.Count)
			{
				this.columnList[columnIndex].DoubleValue = value;
				return columnIndex;
			}
			return -1;
		}

		public int SetColumnColor(int columnIndex, System.Drawing.Color fillColor, System.Drawing.Color lineColor)
		{
			if( columnIndex >= 0 && columnIndex < this.columnList.Count)
			{
				this.columnList[columnIndex].FillColor = fillColor;
				this.columnList[columnIndex].LineColor = lineColor;
				return columnIndex;
			}
			return -1;
		}

		public void ResetColumnValues()		
		{
			foreach(ESimpleColumn column in this.columnList)
			{
				column.DoubleValue = 0;
			}
		}

		public virtual void Draw(Rectangle drawingArea, System.Drawing.Graphics g)
		{
			#region Draw Axes

			#region calculate axis scaling (min/max value)

			if(_useAutoScaledYAxis == true)
			{
				if(this.columnList.Count > 0)
				{
					double min = Int32.MaxValue;
					double max = Int32.MinValue;

					foreach(ESimpleColumn column in this.columnList)
					{
						if(column.DoubleValue > max)
							max = column.DoubleValue;
						if(column.DoubleValue < min)
							min = column.DoubleValue;
					}
			
					// Adds 2% headroom above the top value and lowers the bottom by 20% of its
					// size, so values 10 and 50 give a range of 8 to 51, and all zeros give 0 to
					// 0.01.
					if(max != 0)
						max += Math.Abs(max*0.02);
					else
						max = 0.01;
					min -= Math.Abs(min*0.2);

					this.Y.Maximum = Math.Round(max, 2);
					this.Y.Minimum = Math.Round(min, 2);
				}
			}

			#endregion

			#region draw axes

			// The axes draw before the bars because drawing sets their end points, tick list and
			// spacing, which the bar layout below reads.
			this.X.Draw(drawingArea, g);
			this.Y.Draw(drawingArea, g);

			#endregion

			#endregion

			#region draw graphs

			// Each bar takes 90% of the tick spacing, so 40 pixels give 36.
			int columnWidth = System.Convert.ToInt32(0.9 *  this.X.TickMarkSpacing);
			for(int n = 0; n < columnList.Count; n++)
			{
				double value = columnList[n].DoubleValue;
				Point point = X.TickMarkList[n];
				int height = Y.StartPoint.Y - Y.Value2AxisPoint(value).Y;
				Size size = new Size(columnWidth, height);
				string text = string.Format("{0:0.00}", value);

				// A value at or below the axis minimum becomes a zero-height bar resting on the
				// axis line.
				if(value <= Y.Minimum)
				{
					point.Y = Y.StartPoint.Y;
					point.Y -= this.X.AxisLineWidth/2;
					size.Height = 0;
				}
				else
				{
					// Raises the top to the value's height and trims half the X line width so the
					// bar stops at the axis line's upper edge.
					point.Y -= height;
					size.Height -= this.X.AxisLineWidth/2;
				}
				point.X -= columnWidth/2;

				columnList[n].Draw(drawingArea, g, new Rectangle(point, size), text);
			}

			// The reference line appears only strictly inside the axis range. It runs from its
			// point on Y to the right end of X, with its value written above that end.
			if(showHorizontalLine == true && (horizontalLine > this.Y.Minimum && horizontalLine < this.Y.Maximum))
			{
				Point startPoint = this.Y.Value2AxisPoint(this.horizontalLine);
				Point endPoint = startPoint;
				endPoint.X = this.X.EndPoint.X;

				Color lineColor = Color.FromArgb(100, Color.Black);
				g.DrawLine(new Pen(lineColor, 2), startPoint, endPoint);

				Font	font = EUtil.newFont("tahoma", 8);
				Brush	brush = new SolidBrush(Color.Black);
				string text = string.Format("{0:0.00}", this.horizontalLine);
				SizeF	textSize = g.MeasureString(text, font);
				PointF	textPos = endPoint;
				textPos.X -= textSize.Width;
				textPos.Y -= textSize.Height;
				g.DrawString(text, font, brush, textPos);
			}

			#endregion
		}
	}
}
