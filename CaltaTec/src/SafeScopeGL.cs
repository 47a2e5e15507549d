using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    /// <summary>
    /// This is a convenience class that records the current GL attribute and modelview stack depths
    /// when created, so that pop can later restore the GL state to those depths.
    /// </summary>
    public class SafeScopeGL
    {
        //store the current attribute stack depth, used to pop them in case the user does not do it
        int att_stackdepth;
        //store the current modelview matrix deph, used to pop them in case the user does not do it
        int mod_stackdepth;

        public static SafeScopeGL push()
        {
            return new SafeScopeGL();
        }

        /// <summary>
        /// This call records the current attribute and modelview stack depths,
        /// which are restored when you invoke pop.
        /// </summary>
        private SafeScopeGL()
        {
            // The depths are read when the scope is created; pop returns to these values, not to
            // zero.
            GL.GetInteger(GetPName.AttribStackDepth, out att_stackdepth);
            GL.GetInteger(GetPName.ModelviewStackDepth, out mod_stackdepth);
        }

        /// <summary>
        /// This function restores the GL state by popping attributes and matrices down to the recorded depths
        /// </summary>
        public void pop()
        {
            // Pops one level at a time and reads the depth again, stopping as soon as it is at or
            // below the recorded depth, so a stack already shallower is left untouched.
            while (true)
            {
                int curr_pstack;
                GL.GetInteger(GetPName.AttribStackDepth, out curr_pstack);

                if (curr_pstack <= att_stackdepth)
                    break;
                else
                    eGl.PopAttributes();
            }
            // Only the modelview stack is counted here, so pops reach the right stack only while
            // the matrix mode is modelview.
            while (true)
            {
                int curr_mstack;
                GL.GetInteger(GetPName.ModelviewStackDepth, out curr_mstack);

                if (curr_mstack <= mod_stackdepth)
                    break;
                else
                    GL.PopMatrix();
            }

        }
    }
}
