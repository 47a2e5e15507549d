/*
 * Builds a fixed test polyline and draws it with a colour per vertex, so colour and dash handling
 * along a polyline can be checked by eye. The points are built once in the constructor; on every
 * draw the colour callback reads the slider "N", so vertices before N are red and the rest lime.
 */
using System.Collections.Generic;
using System.Drawing;
using CaltaTec;
using Alvetro.Common.MGeometry;

namespace NaviModel.RangeBearingTool
{
	/// <summary>
	/// Ment for testing polyline dash prosessing
	/// </summary>
	public class PolylineTest : ENMSelectable
	{
		EPolyline3D polyline;
		public PolylineTest()
		{

			
            List<EVector3D> p = new List<EVector3D>();

			double a = 0;

			EVector3D at = new EVector3D(0, 0, 0);
            p.Add(at);
			// Each step adds a vector built from the running value a, which rises by 1 over 70
			// steps, stays fixed over 270 and falls back over 70, giving 411 points including the
			// origin.
			for (int i = 0; i < 70; i++)
			{

                a = a + 1;
                at += new EVector3D(a);
                p.Add(at);
			}

			for (int i = 0; i < 270; i++)
			{

                a = a + 0;
                at += new EVector3D(a);
                p.Add(at);
			}

			for (int i = 0; i < 70; i++)
			{

                a = a - 1;
                at += new EVector3D(a);
                p.Add(at);
			}

            polyline = new EPolyline3D(p, 1);

            polyline.getColorAtIndexFunc = fff;
             
		}

		int fff(int i)
		{
			int N = (int)GlobalSingleton.DataModel.getSliderValue("N", 0, 500, 100, false);

			return i >= N ? Color.Lime.ToArgb() : Color.Red.ToArgb();


		}

        public static void s_onPolylineColorTest()
		{
			new PolylineTest().addToProject();
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="Glp"></param>
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);

			polyline.m_dPointSize_m = 1;
			polyline.DrawGL(Glp);

		}
	}
}
