/*
 * Current tool contract that draws in OpenGL in an opaque pass and a transparent pass.
 */
using CaltaTec;

namespace NaviModel
{
    public interface currenttool
    {
        void DrawGL(GLParameters Glp);
        void DrawTransparentGL(GLParameters Glp);
    }
}
