/*
 * Describes a stippled OpenGL line by name, color, width and a 16-bit pattern code, with a default
 * code of 0xAAAA and default opaque color (255,200,0). LineStyle converts the code to and from a
 * dash string, where each 1 bit is '-' and each 0 bit is a space. ApplyAssociationLineStyle pushes
 * the style to GL. The grid, AutoForm and serializer paths edit the same fields, with the grid
 * binding them by member name.
 */
namespace NaviModel
{
	using Alvetro.Common.ESerializer;
	using Alvetro.Common.Utils;
	using SelroNor;
	using CaltaTec;
	using OpenTK.Graphics.OpenGL;
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	public class eGLLineStyle : ESerializable, dynamicGridContent.IPropertyHost
	{
		private string _name;


		private Color _color=Color.FromArgb(255,255,200,000);
		private int _styleCode=0xAAAA;
		private int _width=1;
		public bool AsUnconnectedDots=false;

		public bool ShowCatagory = true;

		public bool extraOptions;

		public eGLLineStyle(string n){_name=n;}
		public eGLLineStyle(string n,int style){_name=n;_styleCode=style;}

		public eGLLineStyle(string n,Color c,int style,int width){_name=n;_color=c;_styleCode=style;_width=width;}

		/// <summary>
		/// 0xF0F0 reads as "----    ----    ". Leading zero bits are dropped, so codes below 0x8000
		/// give shorter strings. The setter maps "&lt;None&gt;" to code 0, leaves the code
		/// unchanged on an empty string, and any character other than '-' or ' ' makes
		/// Convert.ToInt32 throw FormatException.
		/// </summary>
		public string LineStyle
		{
			get
			{
				if(_styleCode==0)
					return "<None>";
				return Convert.ToString(_styleCode,2).Replace("1","-").Replace("0"," ");
			}
			set
			{
				if(value=="<None>")
					value=" ";
				string str=value.Replace("-","1").Replace(" ","0");
				if(string.IsNullOrEmpty(str))
					return;
				_styleCode=Convert.ToInt32(str,2);
			}

		}
			
		public Color Color{get{return _color;}set{_color=value;}}
		public int Width{get{return _width;}set{_width=value;}}
		public int StyleCode{get{return _styleCode;}set{_styleCode=value;}}


		

		/// <summary>
		/// Stipple factor 4 stretches each pattern bit over 4 pixels, and the ushort cast keeps
		/// only the low 16 bits of StyleCode.
		/// </summary>
		public void ApplyAssociationLineStyle()
		{
			eGl.glColor(Color.R,Color.G,Color.B);
			GL.LineWidth(Width);
			GL.Enable(EnableCap.LineStipple);
			GL.LineStipple(4,(ushort)StyleCode);
		}
        /// <summary>
        /// Applies the full style, then overrides the pattern when lineStyle has a value.
        /// </summary>
        public void ApplyAssociationLineStyle(ushort? lineStyle)
        {
            ApplyAssociationLineStyle();
            GL.LineStipple(4, lineStyle ?? (ushort)StyleCode);
        }


		/// <summary>
		/// The string arguments "LineStyle", "_color" and "_width" name members of this class, so
		/// renaming those members breaks the binding. The style list is read-only while
		/// AsUnconnectedDots is set.
		/// </summary>
		public void GetDynamicGrid(dynamicGridContent dgc)
		{
            if (ShowCatagory)
                dgc.addCategory(_name + " Settings");

            
			dgc.addList("Style","LineStyle",GetTrackStyles(),"Style to draw the track with").setReadOnly(AsUnconnectedDots);
			dgc.addColor("Color","_color","Color of the track");
			dgc.addInt("Thickness","_width",string.Empty,1,"Width of track line");
			if(extraOptions)
				dgc.addBool("As Unconnected Dots","AsUnconnectedDots","");
			
		}
		
		/// <summary>
		/// The style is edited as a string copy and written back through LineStyle only when
		/// DirtyCheck, keyed on this object and the "eGlLineStyle" tag, reports the text changed.
		/// Color and thickness are edited in place.
		/// </summary>
		public void AutoFormEdit(AutoControl.Handler v)
		{
			string trackStyle=LineStyle;
			v.Color("Color",ref _color);
			v.Combo("Style",ref trackStyle,GetTrackStyles(),null,false,null,true,true);
            if (DirtyCheck.begin(this, "eGlLineStyle").add(trackStyle).isDirty())
                LineStyle = trackStyle;

			v.Int("Thickness",ref _width);
		}

		/// <summary>
		/// A new list on each call; each 16-character entry is the LineStyle text of a code whose
		/// top bit is set, and "&lt;None&gt;" stands for code 0.
		/// </summary>
		List<string> GetTrackStyles()
		{
			return new List<string>(){"<None>","----------------","--------        ","----    ----    ","--  --  --  --  ","- - - - - - - - ","---     ---     ","------  ------  "};
		}
		
		/// <summary>
		/// Apart from the name, which defaults to Constants.TRACK, each value's current field value
		/// is passed as its default.
		/// </summary>
		public void Serialize(ESerializer ser)
		{
			ser.SerializeString(ref _name,"Name",Constants.TRACK);
			ser.SerializeInt(ref _styleCode,"TrackStyle",_styleCode);
			ser.SerializeColor(ref _color,"TrackColor",_color);
			ser.SerializeInt(ref _width,"TrackWidth",_width);
			ser.SerializeBool(ref extraOptions,"ExtraOptions",false);
			ser.SerializeBool(ref AsUnconnectedDots,"AsUnconnectedDots",false);
		}

		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
		{
		}

		/// <summary>
		/// Type name used for this class when serialized, kept exactly as spelled.
		/// </summary>
		public string GetTypeName(){return "AssosiationLine";}
	}
}
