/*
 * Draws a cube at the origin and a sphere three units along x, each in its own pushed matrix
 * translated by the negated camera target.
 */
using SelroNor;
using CaltaTec;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using System.Windows.Forms;
using static NaviModel.DataModel;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
	public class CubePainter : ENMSelectable
	{
		public override void DrawGL(GLParameters Glp)
		{
			EVector3D trans = Glp.Camera.TargetENZ_cm;

			eGl.PushMatrix();
			eGl.glTranslate((0) - trans.x, (0) - trans.y, 0 - trans.z);
			GLCube.start();
			GLCube.paint();
			GLCube.stop();
			// Popping here undoes the first translation, so the sphere's offset starts from the
			// untranslated matrix.
			eGl.PopMatrix();

			eGl.PushMatrix();
			eGl.glTranslate((3) - trans.x, (0) - trans.y, (0) - trans.z);
			GLSphere.start();
			GLSphere.paint();
			GLSphere.stop();
			eGl.PopMatrix();
		}

		static public void s_onCubePainter()
		{
				new CubePainter().addToProject();
		}
	}
}
