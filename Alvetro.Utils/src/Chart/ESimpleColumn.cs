/*
 * Describes one chart bar with its colors, its font and a value kept to two decimals, and draws it
 * as a filled rectangle with its text on a contrasting box. Drawing trims the bar's top to the
 * drawing area and then skips the bar if it is still not fully inside. The list type pushes a new
 * fill color to every column it holds when that color is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing; 
using System.Windows.Forms; 

namespace Alvetro.Utils.Chart
{
	/// <summary>
	/// A simple drawable column with a value and a text label
	/// </summary>
	public class ESimpleColumn
	{
		protected double _doubleValue = 0;
		public Color FillColor { get{ return _fillColor;} set{ _fillColor = value;} }
		public Color LineColor { get{ return _lineColor;} set{ _lineColor = value;} }
		public Color TextColor { get{ return _textColor;} set{ _textColor = value;} }
		public Font Font { get{return _font;} set{ _font = value;} }
		public Rectangle Rect { get{ return _rect;} set{ _rect = value;} }
		public string Text { get{ return _text;} set{ _text = value;} }
		/// <summary>
		/// Rounded on set, so 3.14159 is stored as 3.14.
		/// </summary>
		public double DoubleValue { get{ return _doubleValue;} set{ _doubleValue = Math.Round(value,2);} }

		protected Color _fillColor = Color.LightGreen;
		protected Color _lineColor = Color.DarkGreen;
		protected Color _textColor = Color.Black;
		protected Font _font = EUtil.newFont("tahoma", 8);
		protected Rectangle _rect = new Rectangle(0,0,0,0);
		protected string _text = "";

		public ESimpleColumn(){}
		/// <summary>
		/// Copies another column's style and state, but the font is rebuilt from its name and size
		/// only.
		/// </summary>
		public ESimpleColumn(ESimpleColumn column)
		{
			this._fillColor = column._fillColor;
			this._lineColor = column._lineColor;
			this._textColor = column._textColor;
			this._font = new Font(column._font.Name, column._font.Size); 
			this._rect = new Rectangle(column._rect.X, column._rect.Y, column._rect.Width, column._rect.Height); 
			this._text = column._text; 
			this._doubleValue = column._doubleValue; 
		}
		public ESimpleColumn(Color fillColor, Color lineColor, Color textColor)
		{
			_fillColor = fillColor;
			_lineColor = lineColor;
			_textColor = textColor;
		}
		public virtual void Draw(Rectangle drawingArea, Graphics g)
		{
			this.Draw(drawingArea, g, _rect, _text);
		}
		public virtual void Draw(Rectangle drawingArea, Graphics g, Rectangle rect, string text)
		{
			SolidBrush fillBrush = new SolidBrush(this._fillColor);
			Pen linePen = new Pen(this._lineColor, 1);
			SolidBrush textBrush = new SolidBrush(this._textColor);

			// Remembers the last rectangle and text so the shorter Draw overload repeats them.
			this._text = text;
			this._rect = rect;

			// Cuts off the part above the area, so a bar at Y -10 with height 50 in an area
			// starting at 0 becomes Y 0 with height 40.
			if( rect.Y < drawingArea.Y )
			{
				int topValue = rect.Y;
				rect.Y = drawingArea.Y;
				rect.Height -= (drawingArea.Y - topValue);
			}

			if( drawingArea.Contains(rect) == true )
			{
				g.FillRectangle(fillBrush, rect);
				g.DrawRectangle(linePen, rect);
				if(text.Length > 0)
				{
					System.Drawing.SizeF textSize = g.MeasureString(text, this._font);
					PointF	textPoint = new PointF(rect.X + rect.Width/2 -(textSize.Width+1)/2, rect.Y + rect.Height/2 );

					// Text starts at the bar's vertical middle, and if it would pass the bottom it
					// moves just above the bar.
					if( textPoint.Y + textSize.Height > rect.Bottom )
						textPoint.Y = rect.Y - textSize.Height;

					RectangleF textRect = new RectangleF(textPoint, textSize);

					g.FillRectangle(new SolidBrush(InvertColor(this._textColor)), textRect);
					g.DrawRectangle(linePen, textRect.X, textRect.Y, textRect.Width, textRect.Height);
					g.DrawString(text, this._font, textBrush, textPoint);
				}
			}
		}
		/// <summary>
		/// Turns each channel into 255 minus itself and returns an opaque color, so black text gets
		/// a white box.
		/// </summary>
		public static Color InvertColor(Color color)
		{
			byte red = (byte)(~(int)color.R );
			byte green = (byte)(~(int)color.G );
			byte blue = (byte)(~(int)color.B );
			return Color.FromArgb(red, green, blue);
		}
	}

	public class ESimpleColumnList : List<ESimpleColumn>
	{
		/// <summary>
		/// Columns added after the setter runs keep their own fill color.
		/// </summary>
		public Color FillColor { get{ return _fillColor;} set{ _fillColor = value; foreach(ESimpleColumn column in this)column.FillColor = _fillColor;} }
		protected Color _fillColor = Color.LightGreen;
		public Color _lineColor = Color.DarkGreen;
		public Color _textColor = Color.Black;
		public bool _displayValue = true;

		public ESimpleColumnList()
		{
		}
	}
}
