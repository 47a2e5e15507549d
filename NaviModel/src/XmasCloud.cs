/*
 * A scene node with three context-menu actions. It generates a point sphere drawn by DrawGL, saves
 * all child Cloud objects, and turns an image file into a coloured point Cloud. In that cloud each
 * visible pixel is placed along the camera ray through its screen position, at a random depth.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
	public class XmasCloud : ENMSelectable
	{
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("new sphere");
			items.Add("add text image");
			items.Add("save clouds");
		}

		/// <summary>
		/// The value returned by the base call is treated as an index among the three items added
		/// here. If it is 1, the first test fails and decrements it to 0, so onAddTextImage runs.
		/// The returned value has been lowered by three, ready for a further derived class.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) onNewSphere();
			if (nIndex-- == 0) onAddTextImage();
			if (nIndex-- == 0) onSaveClouds();
			return nIndex;
		}

		private void onSaveClouds()
		{
			var clouds = getSelectables<Cloud>();

			foreach(var cloud in clouds)
			{
				cloud.save();
			}
		}

		double[] sphere;

		private void onNewSphere()
		{
			var xyz = new List<double>();
			var rnd = new Random();
			// Builds 500 points as a flat x,y,z array. Each random integer point in the range
			// -1000 to 999 per axis is passed through normalize(1000) before it is stored.
			for(int i=0; i<500; ++i)
			{
				EVector3D pt = new EVector3D();
				pt.x = rnd.Next(-1000,1000);
				pt.y = rnd.Next(-1000,1000);
				pt.z = rnd.Next(-1000,1000);
				pt.normalize(1000);
				xyz.Add(pt.x);
				xyz.Add(pt.y);
				xyz.Add(pt.z);
			}
			sphere = xyz.ToArray();
		}

		private void onAddTextImage()
		{
			var fd = new OpenFileDialog();
			var ok = fd.ShowDialog();
			
			if (ok != DialogResult.OK)
				return;
				
			var imgPath = fd.FileName;

			var points   = new List<double>();
			var rgba     = new List<byte>();
			var imgOrg = System.Drawing.Image.FromFile(imgPath) as System.Drawing.Bitmap;

			var windowW = GlobalSingleton.glp.Camera.m_nWindowSizeX_px;
			var windowH = GlobalSingleton.glp.Camera.m_nWindowSizeY_px;
			
			var CD      = GlobalSingleton.glp.Camera.CameraDistance_cm;
			// Depths span 0.2 to 1.8 times the camera distance. With a distance of 1000, near is
			// 200 and far is 1800.
			var near	= CD - CD*0.8;
			var far		= CD + CD*0.8;
			var imgW    = imgOrg.Width;
			var imgH    = imgOrg.Height;
			var rnd     = new Random();
			
			for(int y=0; y<imgH; y++)
			{
				for(int x=0; x<imgW; x++)
				{
					var color = imgOrg.GetPixel(x,y);
							
					// Pixels with zero alpha produce no point. points gains three doubles and rgba
					// gains four bytes for each pixel that is kept, so the two arrays stay
					// aligned.
					if(color.A > 0)
					{
						// The offsets use integer halves of the image size, so for a width of 5
						// the centre column is x = 2. Adding half the window size centres the
						// image on the window.
						double dx = x - imgW/2;
						double dy = y - imgH/2;
						
						EVector3D org = null;
						EVector3D dir = null;
						GlobalSingleton.glp.Camera.getMouseRay(dx+windowW*0.5, dy+windowH*0.5, ref org, ref dir);
						double t = rnd.Next(1000);
						// t is an integer from 0 to 999, giving depth steps of (far - near)/1000.
						// With near 200 and far 1800, t = 500 gives z = 1000 along the ray.
						double z = near + t * (far-near)/1000;
						EVector3D pt = org+dir*z;
						
						points.Add(pt.x);
						points.Add(pt.y);
						points.Add(pt.z);
						
						rgba.Add(color.R);
						rgba.Add(color.G);
						rgba.Add(color.B);
						rgba.Add(color.A);
					}
				}
			}

			var child = new Cloud(imgPath, points.ToArray(), rgba.ToArray());
			AddChild(child);
			this.Refresh();
		}
		
		public override void DrawGL(GLParameters glp)
		{
			base.DrawGL(glp);
			var tgt = glp.Camera.TargetENZ_cm;
			
			if(sphere != null)
			{
				var org	= new EVector3D(0,0,0);
				CaltaTec.eGl.PointSize(2);
				CaltaTec.eGl.PushMatrix();
				// The translation subtracts the camera target, so the sphere is drawn at world
				// origin (0,0,0) relative to where the camera is looking.
				CaltaTec.eGl.glTranslate(org.x-tgt.x, org.y-tgt.y, org.z-tgt.z);
				CaltaTec.eGl.DrawVertexArray(sphere, null);
				CaltaTec.eGl.PopMatrix();
			}
		}

		private double[] getPoints()
		{
			List<double> list = new List<double>();
			Random rnd = new Random();

			for (int i = 0; i < 100; i++)
			{
			}

			for (int y = 0; y < 10; ++y)
            {
				for (int x = 0; x < 10; ++x)
				{
					list.Add(x);
					list.Add(y);
					list.Add(0);
				}
			}

			return list.ToArray();
		}
	}
}
