/*
 * A touch widget container that hands all painting, sizing, mouse and selection handling for its
 * children to one of five layout objects: columns, horizontal tabs, vertical tabs, a vertical
 * stack or a horizontal row. The container creates every layout once, sets itself as each one's
 * owner, and forwards calls to whichever instance currentlayout holds. Layouts read the children
 * through owner.m_Children and exchange sizes where -1 means flexible or unknown, so a single -1
 * child makes the summed or maximum size -1 as well. Each layout keeps its own settings, such as
 * the selected tab or column definition, while another layout is active.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.SystemExtensions;

namespace NaviModel.Touchpad
{
	class UltimateContainer : Container
	{
		/// <summary>
		/// Base for the layout strategies. owner must be set before any call, because the shared
		/// helpers enumerate owner.m_Children.
		/// </summary>
		abstract class layout:DynamicGridOption
		{
			public UltimateContainer owner;
			public abstract double getWidth(PaintArgs pa);
			public abstract double getHeight(PaintArgs pa);
			public abstract int getDirtyHash();
			public abstract void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa);
			
			/// <summary>
			/// The gap is 1 pixel when any child is itself an UltimateContainer, and one cap height
			/// otherwise.
			/// </summary>
			protected double getSpacing(PaintArgs pa)
			{
				if(owner.HasContainers())
					return 1;
				return pa.caph;
			}
			
			public override void GetDynamicGrid(dynamicGridContent dgc)
			{
				
			}
			
			public override void Serialize(ESerializer ser)
			{
				
			}
			
			public virtual void mousedown(TouchMouseArgs e)
			{
				
			}
			
			/// <summary>
			/// Adds up the child sizes plus one spacing between each pair. For example, widths 40
			/// and 60 with spacing 10 give 40+60+1*10 = 110. Any child reporting -1, or having no
			/// children, makes the result -1.
			/// </summary>
			protected double sizeSum(Func<TouchWidget,double> getSize, double spacing_)
			{
				int num = 0;
				double totalsize = 0;
				
				foreach(var x in owner.m_Children.OfType<TouchWidget>(true))
				{
					double size = getSize(x);
					if(size == -1)
						return -1;
					totalsize += size;
					num++;
				}
				
				if(num == 0)
					return -1;
				
				return totalsize + (num-1)*spacing_;
			}
			
			/// <summary>
			/// Starts at -1, so having no children also gives -1. A single flexible child makes the
			/// whole result -1.
			/// </summary>
			protected double sizeMax(Func<TouchWidget,double> getSize)
			{
				double maxsize = -1;
				
				foreach(var x in owner.m_Children.OfType<TouchWidget>(true))
				{
					double size = getSize(x);
					if(size == -1)
						return -1;
					if(size > maxsize)
						maxsize = size;
				}
				return maxsize;
			}

			public virtual void onChildSelected(UltimateContainer ultimateContainer, TouchWidget w)
			{
			}
		}
		/// <summary>
		/// Tab strip down the left side that is tabsw caps wide, with each tab 3 caps tall and the
		/// selected child painted to its right.
		/// </summary>
		class vtabs:layout
		{
			double tabsw = 16;
			ERectangle[] tabs;
			int current = 0;
			
			public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
			{
				var vs = owner.m_Children.OfType<TouchWidget>(true);
				Skin skin = pa.skin;
				
				var parts = r.SplitHorizontal(new double[]{tabsw * pa.caph, -1});
				var tabarea = parts[0];
				var bodyarea = parts[1].deflateLeft(1);
				
				var ws = new List<double>();
				foreach(var x in vs)
				{
					ws.Add(pa.caph*3);
				}
				// The trailing -1 slot takes the leftover strip height below the tabs. Take then
				// drops it, so tabs holds exactly one rectangle per child.
				ws.Add(-1);
				
				tabs = tabarea.SplitVertical(ws, 1);
				tabs = tabs.Take(vs.Count).ToArray();
				
				for(int i=0; i<tabs.Length;i++)
				{
					if(i == current)
					{
						gw.FillRectangle(pa.bgbrush3,tabs[i]);
						gw.DrawRectangle(gw.CreatePen(Color.FromArgb(73,185,233)),tabs[i].Left,tabs[i].Top,tabs[i].Width-1,tabs[i].Height-1);
					}
					else
						gw.FillRectangle(pa.bgbrush2,tabs[i]);
					drawTab(gw,pa,tabs[i],vs[i].EModel.Name,pa.font,pa.textbrush,skin);
				}
				
				// current can point past the last child, for example after children are removed or
				// a stored index is loaded, so the body is painted only when current is in range.
				if(current < vs.Count)
					vs[current].onPaint(gw,bodyarea,pa);
			}
			
			void drawTab(GraphicsWrapper gw, PaintArgs pa, ERectangle r, string name, GraphicsWrapper.GraphicsFont font, GraphicsWrapper.GraphicsBrush textbrush, Skin skin)
			{
				gw.DrawStringCenteredClipped(name,font,textbrush,r,pa.caph);
			}
			
			/// <summary>
			/// Hit-tests against the rectangles stored by the last onPaint, so a paint must come
			/// before it.
			/// </summary>
			public override void mousedown(TouchMouseArgs e)
			{
				for(int i=0; i<tabs.Length; i++)
				{
					if(tabs[i].Contains(e.X,e.Y))
					{
						current = i;
						break;
					}
				}
			}
			
			public override double getWidth(PaintArgs pa)
			{
				return -1;
			}
			
			public override double getHeight(PaintArgs pa)
			{
				return -1;
			}

			public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);
				ser.SerializeInt(ref current, "CurrentTab", 0);
			}

			public override void GetDynamicGrid(dynamicGridContent dgc)
			{
				base.GetDynamicGrid(dgc);
				dgc.addDouble(name: "Tab width", property: "tabsw", unit: "caps", step: 1, description: "");
			}
			
			public override void onChildSelected(UltimateContainer ultimateContainer, TouchWidget w)
			{
				int i = ultimateContainer.m_Children.OfType<TouchWidget>(true).IndexOf(w);
				if(i >= 0)
					current = i;
			}
			
			public override string getOptionName()
			{
				return "Vertical tabs";
			}
			
			/// <summary>
			/// Combines the tab width and the selected tab so that a change in either one yields a
			/// different value.
			/// </summary>
			public override int getDirtyHash()
			{
				int hashCode = tabsw.GetHashCode();
				hashCode = (hashCode*397) ^ current;
				return hashCode;
			}
		}
		/// <summary>
		/// Tab strip across the top, with its height set by the tallest tab plus padding and the
		/// selected child painted below it.
		/// </summary>
		class htabs:layout
		{
			ERectangle[] tabrects;
			int current = 0;
			
			public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
			{
				var vs = owner.m_Children.OfType<TouchWidget>(true);
				var tabs = new List<tab>();
				foreach(var x in vs)
					tabs.Add(createstyle(x));
				
				var totalheight_caps = getTabHeight_caps(tabs);
				// Adds 2 caps of padding. A tab with a subtitle is 1+0.5+1 = 2.5 caps tall, so the
				// strip becomes 4.5 caps.
				totalheight_caps += 2;
				var parts = r.SplitVertical(new double[]{totalheight_caps * pa.caph,-1});
				var tabarea = parts[0];
				var bodyarea = parts[1].deflateTop(1);
				
				// At least three equal slots are made, so one or two tabs do not stretch across
				// the full width. The extra slots stay unpainted because the loop covers only
				// tabs.Count.
				tabrects = tabarea.SplitHorizontal(Math.Max(vs.Count,3),1);
				for(int i=0; i<tabs.Count; i++)
				{
					if(i == current)
					{
						gw.FillRectangle(pa.bgbrush3,tabrects[i]);
						gw.DrawRectangle(gw.CreatePen(Color.FromArgb(73,185,233)),tabrects[i].Left,tabrects[i].Top,tabrects[i].Width-1,tabrects[i].Height-1);
					}
					else
						gw.FillRectangle(pa.bgbrush2,tabrects[i]);
					tabs[i].paint(gw,pa,tabrects[i]);
				}
				
				if(current < vs.Count)
					vs[current].onPaint(gw,bodyarea,pa);
			}
			
			abstract class tab
			{
				public abstract double getheight_caps();
				
				public abstract void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r);
			}
			/// <summary>
			/// Single-line tab that is one cap tall and shows the name centered.
			/// </summary>
			class tab1:tab
			{
				string name;

				public tab1(string name)
				{
					this.name = name;
				}

				public override double getheight_caps()
				{
					return 1;
				}

				public override void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r)
				{
					gw.DrawStringCenteredClipped(name,pa.font,pa.textbrush,r,pa.caph);
				}
			}
			class tab2:tab
			{
				public tab2(IProjectState state, string name, string title)
				{
					this.name = name;
					this.title = title;
					this.state = state;
				}

				string name;
				string title;
				IProjectState state;
				
				double spacing_caps = 0.5;
				
				/// <summary>
				/// The name line is 1 cap. A subtitle adds spacing_caps plus a second line, giving
				/// 2.5.
				/// </summary>
				public override double getheight_caps()
				{
					double sum = 1;
					if(!string.IsNullOrEmpty(title))
					{
						sum += spacing_caps;
						sum += 1;
					}
					return sum;
				}

				/// <summary>
				/// Builds a row of cells from left to right: a leading space, an optional state
				/// indicator followed by a space, the text, and a trailing space. The row is then
				/// split with no gap.
				/// </summary>
				public override void paint(GraphicsWrapper gw, PaintArgs pa, ERectangle r)
				{
					var cells = new List<cell>();
					
					var hasstate = state != null;
					var hastitle = !string.IsNullOrEmpty(title);
					var hastwolines = hasstate || hastitle;
					var indicatorpadding = Math.Round(0.4*pa.caph);

					cells.Add(new spacecell(pa.caph));
					
					// The checks run in order and later matches overwrite earlier ones. Attributes
					// containing both "state=good" and "state=bad" therefore give the bad colour,
					// and no match keeps the unknown colour.
					if(hasstate)
					{
						Color c = pa.skin.tabstateunknown;
						string attributes = this.state.getAttributes();
						if(attributes.Contains("state=good"))
							c = pa.skin.tabstategood;
						if(attributes.Contains("state=warning"))
							c = pa.skin.tabstatewarning;
						if(attributes.Contains("state=bad"))
							c = pa.skin.tabstatebad;
						cells.Add(new indicatorcell(indicatorpadding,getheight_caps(),c));
						cells.Add(new spacecell(pa.caph));
					}
					var textcell = new textcell(hastwolines ? 0 : 1);
					
					// With a subtitle, the name is drawn in font2 above the subtitle in font1.
					// Otherwise the name alone uses font1.
					if(hastitle)
					{
						textcell.addline(name,pa.font2);
						textcell.addline(title,pa.font1);
					}
					else
					{
						textcell.addline(name,pa.font1);
					}
					// The -1 width lets the text cell take whatever width the fixed space and
					// indicator cells leave.
					textcell.w = -1;
					cells.Add(textcell);					

					cells.Add(new spacecell(pa.caph));

					var ws = cells.Select(k=>k.w).ToList();
					
					var rs = r.SplitHorizontal(ws,0);
					for(int i=0; i<cells.Count; i++)
						cells[i].paint(gw,pa,rs[i],true);
				}
			}
			
			tab createstyle(TouchWidget w)
			{
				var name = w.EModel.Name;
				var title = getTitle(w);
				return new tab2(getState(w),name,title);
			}
			
			/// <summary>
			/// An empty child list still gives a 2-cap strip. Otherwise the strip is as tall as the
			/// tallest tab.
			/// </summary>
			double getTabHeight_caps(List<tab> v)
			{
				if(v.Count == 0)
					return 2;
				return v.Max(k=>k.getheight_caps());
			}
			
			string getTitle(TouchWidget w)
			{
				var c = w as UltimateContainer;
				if(c == null)
					return null;
				return c.title;
			}
			
			/// <summary>
			/// Returns null, so no indicator is drawn, when the child is not a container or has no
			/// stateid. If a stateid is set but does not resolve to an IProjectState, it returns a
			/// NullState, so an indicator still appears.
			/// </summary>
			IProjectState getState(TouchWidget w)
			{
				var c = w as UltimateContainer;
				if(c != null && !string.IsNullOrEmpty(c.stateid))
				{
					var s = PropertyManager.getProperty(c.stateid) as IProjectState;
					if(s != null)
						return s;
					return new NullState();
				}
				return null;
			}
			
			/// <summary>
			/// Switches tabs only when both the old and the new index are valid, and calls
			/// hidecontrols on the outgoing child first. If current is out of range, for example 5
			/// with three children, clicks cannot change the tab until onChildSelected resets it.
			/// </summary>
			public override void mousedown(TouchMouseArgs e)
			{
				for(int i=0; i<tabrects.Length; i++)
				{
					if(tabrects[i].Contains(e.X,e.Y))
					{
						if(i != current)
						{
							var vs = owner.m_Children.OfType<TouchWidget>(true);
							
							if(	current < vs.Count && i < vs.Count)
							{
								vs[current].hidecontrols();
								current = i;
							}
						}
						break;
					}
				}
			}
			
			public override double getWidth(PaintArgs pa)
			{
				return -1;
			}
			
			public override double getHeight(PaintArgs pa)
			{
				return -1;
			}

			public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);
				ser.SerializeInt(ref current, "CurrentTab", 0);
			}

			public override void onChildSelected(UltimateContainer ultimateContainer, TouchWidget w)
			{
				int i = ultimateContainer.m_Children.OfType<TouchWidget>(true).IndexOf(w);
				if(i >= 0)
					current = i;
			}

			/// <summary>
			/// Only the selected tab affects the value.
			/// </summary>
			public override int getDirtyHash()
			{
				int hashCode = 0;
				hashCode = (hashCode*397) ^ current;
				return hashCode;
			}

			public override string getOptionName()
			{
				return "Horizontal tabs";
			}
		}
		/// <summary>
		/// Row layout: the width is the spaced sum of child widths and the height is the tallest
		/// child.
		/// </summary>
		class horizontal:layout
		{
			public override double getWidth(PaintArgs pa)
			{
				return sizeSum(w=>w.getwidth(pa),getSpacing(pa));
			}
			
			public override double getHeight(PaintArgs pa)
			{
				return sizeMax(w=>w.getheight(pa));
			}
			
			public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
			{
				var vs = owner.m_Children.OfType<TouchWidget>(true);
				var ws = vs.Select(k=>k.getwidth(pa)).ToList();
				var rs = r.SplitHorizontal(ws,getSpacing(pa));
				if(rs.Length > 0)
				{
					var x = rs[0];
					if(x.Left > r.Left)
					{
						var r2 = r.takeTop(x.Left - r.Left);
						gw.FillRectangle(pa.bgbrush3,r2);
					}
				}
				
				for(int i=0; i<vs.Count; i++)
				{
					// A child with a fixed height gets its rectangle adjusted to that height,
					// while a child reporting -1 keeps the full row height.
					double h = vs[i].getheight(pa);
					if(h != -1)
						rs[i].inflateToHeight(h);
				}
				
				for(int i=0; i<vs.Count; i++)
				{
					vs[i].onPaint(gw,rs[i],pa);
				}
			}

			public override int getDirtyHash()
			{
				return 0;
			}

			public override string getOptionName()
			{
				return "Horizontal";
			}
		}
		/// <summary>
		/// Stack layout: the height is the spaced sum of child heights and the width is the widest
		/// child.
		/// </summary>
		class vertical:layout
		{
			public override double getWidth(PaintArgs pa)
			{
				return sizeMax(w=>w.getwidth(pa));
			}
			
			public override double getHeight(PaintArgs pa)
			{
				return sizeSum(w=>w.getheight(pa),getSpacing(pa));
			}
			
			public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
			{
				var vs = owner.m_Children.OfType<TouchWidget>(true);
				var hs = getHeights(vs,pa);
				var rs = r.SplitVertical(hs,getSpacing(pa));
				
				for(int i=0; i<vs.Count; i++)
				{
					var width = vs[i].getwidth(pa);
					// A fixed-width child has its rectangle adjusted to its width, while a -1
					// child keeps the full width.
					if(width != -1)
						rs[i].inflateToWidth(width);
				}
				
				for(int i=0; i<vs.Count; i++)
				{
					vs[i].onPaint(gw,rs[i],pa);
				}
			}
			
			List<double> getHeights(List<TouchWidget> v, PaintArgs pa)
			{
				var l = new List<double>();
				foreach(var x in v)
				{
					l.Add(x.getheight(pa));
				}
				return l;
			}

			public override int getDirtyHash()
			{
				return 0;
			}

			public override string getOptionName()
			{
				return "Vertical";
			}
		}
		/// <summary>
		/// Optional outer margin, title and background panel around a body that distributes the
		/// children over the columns described by coldef.
		/// </summary>
		class columns:layout
		{
			bool margin;
			bool title = true;
			bool panel = true;
			string coldef = "2";
			/// <summary>
			/// Cached by onPaint and read by the spacing properties. Before the first paint they
			/// use a cap height of 10, giving 10 px grid spacing and a 20 px panel margin.
			/// </summary>
			PaintArgs pa;
			
			/// <summary>
			/// Root setup: outer margin on, no title, no panel and a single column.
			/// </summary>
			public void initroot()
			{
				margin = true;
				title = false;
				panel = false;
				coldef = "1";
			}
			
			double gridspacing_px {get{
				PaintArgs pa = this.pa;
				double caph = pa == null ? 10 : pa.caph;
				return 1*caph;
			}}
			
			double panelMargin_px {get{
				PaintArgs pa = this.pa;
				double caph = pa == null ? 10 : pa.caph;
				return 2*caph;
			}}
			
			public override int getDirtyHash()
			{
				int hashCode = 0;
				hashCode = (hashCode*397) ^ margin.GetHashCode();
				hashCode = (hashCode*397) ^ title.GetHashCode();
				hashCode = (hashCode*397) ^ panel.GetHashCode();

				// The derived pixel spacings are included, so a cap-height change picked up by
				// onPaint also changes the value.
				hashCode = (hashCode*397) ^ gridspacing_px.GetHashCode();
				hashCode = (hashCode*397) ^ panelMargin_px.GetHashCode();

				hashCode = (hashCode*397) ^ coldef.GetHashCode();
				return hashCode;
			}
			
			/// <summary>
			/// Wraps the body height with two margins, a title of twice the font2 cap height, and
			/// two panel margins. For example, with margin off, title and panel on, font2.caph 12,
			/// a cached caph of 10 and a body of 100, the result is 24+40+100 = 164.
			/// </summary>
			public override double getHeight(PaintArgs pa)
			{
				var bodyh = getBodyHeight(pa);
				if(bodyh == -1)
					return -1;
				double hSum = 0;
				if(margin)
					hSum += panelMargin_px*2;
				if(title)
					hSum += pa.font2.caph*2;
				if(panel)
					hSum += panelMargin_px*2;
				hSum += bodyh;
				return hSum;
			}
			
			double getBodyHeight(PaintArgs pa)
			{
				// The columns are rebuilt on every call, so the height always reflects the current
				// children.
				var cols = buildColumns(pa);
				return cols.getHeight(pa);
			}

			public override double getWidth(PaintArgs pa)
			{
				return -1;
			}
			
			public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
			{
				// Stored first so that the spacing properties used below follow this paint's cap
				// height.
				this.pa = pa;
				var cc = buildColumns(pa);
				
				if(margin)
					r = r.inflate(-panelMargin_px);
				if(title)
				{
					double titleheight = pa.font2.caph;
					double contentheight = cc.getHeight(pa);
					// A flexible body (-1) is passed to the split unchanged, without panel
					// padding.
					if(panel && contentheight != -1)
						contentheight += panelMargin_px*2;
					ERectangle titlerect,contentrect;
					r.SplitInTwoVertical(titleheight,contentheight,pa.font2.caph,out titlerect,out contentrect);
					drawHeader(gw,titlerect,pa);
					r = contentrect;
				}
				if(panel)
				{
					// Raising bglevel before drawing the panel and lowering it after the body
					// means children painted inside see the deeper background level.
					pa.bglevel++;
					pa.drawPanel(gw, r, pa.bgColorCurrent, pa.skin.panelBorderColor);
					r = r.inflate(-panelMargin_px);
				}
				drawBody(gw,r,pa,cc);
				if(panel)
					pa.bglevel--;
			}
			
			void drawHeader(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
			{
				gw.DrawStringLeftClipped(owner.EModel.Name,pa.font2.font,pa.textbrush,r,5);
			}
			
			/// <summary>
			/// The break guards against more column widths than filled columns, which happens when
			/// there are fewer children than columns.
			/// </summary>
			void drawBody(GraphicsWrapper gw, ERectangle r, PaintArgs pa, Cols cc)
			{
				var ws = cc.getWidths(pa);
				var rs = r.SplitHorizontal(ws,gridspacing_px);
				
				for(int i=0; i<rs.Length; i++)
				{
					if(i >= cc.cols.Count)
						break;
					drawColumn(gw, cc.cols[i].v,pa,rs[i]);
				}
			}
			
			Cols buildColumns(PaintArgs pa)
			{
				var vs = owner.m_Children.OfType<TouchWidget>(true);
				var cols = new Cols(coldef);
				for(int i=0; i<vs.Count; i++)
				{
					cols.add(vs[i],pa,gridspacing_px);
				}
				return cols;
			}
			
			/// <summary>
			/// Holds the parsed column widths and creates the columns only as children are added.
			/// </summary>
			class Cols
			{
				double[] colwidths;
				public List<Column> cols = new List<Column>();

				public Cols(string coldef)
				{
					colwidths = getWidthsFromUserDefinition(coldef);
				}
				/// <summary>
				/// "20,20,-1" gives explicit widths in caps. A single value n gives ceil(n)
				/// flexible columns, at least one, e.g. "2.5" gives 3. Text that fails to parse gives one
				/// flexible column.
				/// </summary>
				static double[] getWidthsFromUserDefinition(string s)
				{
					double[] result = new double[0];
					try
					{
						result = Geometry.parseLine(s,1).ToArray();
					}
					catch(Exception e)
					{
						GlobalSingleton.MF_BeginInvoke(()=>{GlobalSingleton.LogError("Failed to create columns of this size: \""+s+"\" with this error message: "+e.Message+". Instead only 1 flexible column will be generated.");});
					}
					
					if(result.Length == 0)
					{
						result = new double[1];
						result[0] = -1;
					}
					else if(result.Length == 1)
					{
						int exp = Math.Max(1,(int)Math.Ceiling(result[0]));
						result = new double[exp];
						for(int i=0; i<exp; i++)
							result[i] = -1;
					}
					return result;
				}
				
				/// <summary>
				/// The first children each open a new column in order. After that, each child goes
				/// to the column with the least accumulated height. With two columns and heights
				/// 50, 30 and 40, the third child joins the second column, which becomes
				/// 30+spacing+40.
				/// </summary>
				internal void add(TouchWidget w, PaintArgs pa, double spacing_px)
				{
					var h = w.getheight(pa);
					
					Column col = null;
					if(cols.Count < colwidths.Length)
					{
						col = new Column();
						cols.Add(col);
					}
					else
						col = cols.MinBy(k=>k.h);
					
					col.add(w,pa,spacing_px);
				}
				
				/// <summary>
				/// The body height is the tallest column, or -1 when there are no children.
				/// </summary>
				internal double getHeight(PaintArgs pa)
				{
					if(cols.Count == 0)
						return -1;
					return cols.MaxBy(k=>k.h).h;
				}
				
				/// <summary>
				/// Positive entries are cap counts turned into pixels. Zero and negative entries
				/// pass through as flexible markers. At caph 10, "20,-1" gives 200 and -1.
				/// </summary>
				internal List<double> getWidths(PaintArgs pa)
				{
					var r = new List<double>(colwidths.Length);
					
					foreach(var x in colwidths)
					{
						if(x > 0)
							r.Add(x*pa.caph);
						else
							r.Add(x);
					}
					
					return r;
				}
			}

			/// <summary>
			/// h accumulates the child heights with one spacing between neighbours.
			/// </summary>
			private class Column
			{
				public List<TouchWidget> v = new List<TouchWidget>();
				public double h;

				internal void add(TouchWidget w, PaintArgs pa, double spacing_px)
				{
					if(v.Count > 0)
						h += spacing_px;
					h += w.getheight(pa);
					v.Add(w);
				}

				internal double getWidth(PaintArgs pa)
				{
					var maxwidth = -1.0;
					foreach(var x in v)
					{
						var newwidth = x.getwidth(pa);
						if(newwidth > maxwidth)
							maxwidth = newwidth;
					}
					return maxwidth;
				}
			}

			void drawColumn(GraphicsWrapper gw, List<TouchWidget> subwidgets, PaintArgs pa, ERectangle r)
			{
				var hs = getHeights(subwidgets,pa);
				// When no child is flexible, an extra -1 slot takes the spare height, so each
				// child keeps its requested height. That slot is never painted.
				if(!hs.Contains(-1))
					hs.Add(-1);
				var rs = r.SplitVertical(hs,gridspacing_px);
				
				for(int i=0; i<subwidgets.Count; i++)
				{
					var width = subwidgets[i].getwidth(pa);
					if(width != -1)
						rs[i].inflateToWidth(width);
				}
				
				for(int i=0; i<subwidgets.Count; i++)
				{
					subwidgets[i].onPaint(gw,rs[i],pa);
					overlayPaintEnabledDisabled(gw,rs[i],pa,subwidgets[i].getModel());
				}
			}
			
			/// <summary>
			/// When the model is invalid or disabled, the widget is covered with the current
			/// background colour at alpha 200, grown by 1 px.
			/// </summary>
			void overlayPaintEnabledDisabled(GraphicsWrapper gw, ERectangle r, PaintArgs pa, IProjectProperty m)
			{
				if(m == null)
					return;
				if(!m.isValid() || !m.isEnabled())
				{
					var r2 = r.inflate(1);
					gw.FillRectangle(gw.CreateBrush(pa.bgColorCurrent.WithAlpha(200)),r2);
				}
			}

			List<double> getHeights(List<TouchWidget> v, PaintArgs pa)
			{
				var l = new List<double>();
				foreach(var x in v)
				{
					var h = x.getheight(pa);
					l.Add(h);
				}
				return l;
			}

			public override void GetDynamicGrid(dynamicGridContent dgc)
			{
				base.GetDynamicGrid(dgc);
				dgc.addBool(name: "Margin", property: "margin", description: "");
				dgc.addBool(name: "Title", property: "title", description: "");
				dgc.addBool(name: "Panel", property: "panel", description: "");
				dgc.addString(name: "Columns", property: "coldef", description: "Comma separated list of column widths, eg 20,20,-1. The -1 means flexible width. One value alone eg 5, gives you 5 flexible columns.");
			}

			public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);
				ser.SerializeBool(ref margin, "Margin", false);
				ser.SerializeBool(ref title, "Title", true);
				ser.SerializeBool(ref panel, "Panel", true);
				// The column definition is stored under the key "NumColumns". The defaults match
				// the field initializers.
				ser.SerializeString(ref coldef, "NumColumns", "2");
			}

			public override string getOptionName()
			{
				return "Columns";
			}
		}

		/// <summary>
		/// Subtitle that a parent htabs layout shows under this container's tab name.
		/// </summary>
		string title = "";
		/// <summary>
		/// All five layouts live for the container's lifetime, so switching keeps each layout's
		/// settings. columns is first and is used by default.
		/// </summary>
		layout[] layouts = new layout[]{new columns(),new htabs(),new vtabs(),new vertical(),new horizontal()};
		layout currentlayout;
		/// <summary>
		/// Id of the project property that a parent htabs layout resolves to draw this container's
		/// state indicator.
		/// </summary>
		public string stateid;

		public UltimateContainer()
		{
			EModel.Name = "Container";
			currentlayout = layouts[0];
			
			foreach(var x in layouts)
				x.owner = this;
		}

		public static string s_GetTypeName()
		{
			return "LayoutContainer|UltimateContainerQQ|VerticalContainer|TabContainer|HorizontalContainer";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		
		/// <summary>
		/// Has an effect only while the current layout is columns.
		/// </summary>
		public void initroot()
		{
			(currentlayout as columns)?.initroot();
		}
		
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addString(name: "Subtitle", property: "title", description: "");
			dgc.addTextButton(name: "State indicator", text: ()=>{return stateid;}, onClick: onSelectStateProperty, description: "");
			dgc.addList(name: "Layout", property: "currentlayout", listitems: layouts, description: "");
			dgc.addClass(currentlayout);
		}
		
		void onSelectStateProperty()
		{
			// Cancelling the picker leaves the existing stateid unchanged.
			var r = PropertyManager.getProjectPropertyFromUser(new string[]{"State"});
			if(r == null)
				return;
			stateid = r.id;
		}

		public override void onLeftMouseDown(TouchMouseArgs e)
		{
			base.onLeftMouseDown(e);
			currentlayout.mousedown(e);
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeOptions("Layout", ref currentlayout, layouts);
			ser.SerializeString(ref title, "Subtitle", "");
			ser.SerializeString(ref stateid, "stateid", "");
		}

		public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
		{
			// The base paints first, then the layout paints the children on top.
			base.onPaint(gw, r, pa);
			currentlayout.onPaint(gw,r,pa);
		}

		public override double getwidth(PaintArgs pa)
		{
			return currentlayout.getWidth(pa);
		}

		public override double getheight(PaintArgs pa)
		{
			return currentlayout.getHeight(pa);
		}

		public override void onChildSelected(TouchWidget w)
		{
			base.onChildSelected(w);
			currentlayout.onChildSelected(this,w);
		}

		/// <summary>
		/// Consulted by getSpacing to choose between a 1 pixel gap and a cap-height gap.
		/// </summary>
		bool HasContainers()
		{
			return m_Children.OfType<UltimateContainer>(true).Any();
		}

		public override bool isGroup()
		{
			return true;
		}

		public override string type()
		{
			return "Container";
		}
	}
}
