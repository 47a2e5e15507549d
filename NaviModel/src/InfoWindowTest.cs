/*
 * Adds a test object to the project whose info panel lists many integer rows grouped under
 * categories, so long and short groups can be viewed together. The static entry point creates the
 * object and registers it with the project.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using CaltaTec;
using Alvetro.Common.ESerializer;
using OpenTK.Graphics.OpenGL;
using SelroNor;
using NaviModel.Pointcloud;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
	class InfoWindowTest : ENMSelectable
	{
		static public void s_onInfoWindowTest()
		{
				new InfoWindowTest().addToProject();
		}

		/// <summary>
		/// Fills five categories of 20, 5, 40, 50 and 3 items to test scrolling and grouping of the
		/// info window.
		/// </summary>
		public override void getInfo(SelroNor.InfoWindow.InfoWindowItems iw)
		{
			// Base entries are added first, so the test categories follow them.
			base.getInfo(iw);

			iw.addCategory("Some category 1");
			// Labels restart at zero in every category, so names repeat across categories and each
			// value equals its index.
			for (int i = 0; i < 20; i++)
				iw.addInt("Integer index " + i, i);

			iw.addCategory("Some category 2");
			for (int i = 0; i < 5; i++)
				iw.addInt("Integer index " + i, i);

			iw.addCategory("Some category 3");
			for (int i = 0; i < 40; i++)
				iw.addInt("Integer index " + i, i);

			iw.addCategory("Some category 4");
			for (int i = 0; i < 50; i++)
				iw.addInt("Integer index " + i, i);

			iw.addCategory("Some category 5");
			for (int i = 0; i < 3; i++)
				iw.addInt("Integer index " + i, i);

		}
	}
}
