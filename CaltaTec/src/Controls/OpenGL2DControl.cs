/*
 * A Windows Forms OpenGL control for the 2D view. It wraps whatever render delegate it is given,
 * so each frame first sets a fixed OpenGL state and then runs that delegate. SetRenderFunction
 * must be called to install a delegate, because RenderFunc2D calls the stored one on every frame.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec.Controls
{
   

    /// <summary>
    /// OpenGL2DControl is agreed upon with the graphical 2D window controlling
    /// the view in the 2D image
    /// </summary>
    public class OpenGL2DControl : OpenGLWinFormsControl
    {
        /// <summary>
        /// The delegate to OpenGL functions having to be executed!
        /// </summary>
        Action _renderFunc2D;

        
        /// <summary>
        /// Stores the caller's delegate and gives the base class RenderFunc2D instead. The base
        /// therefore only ever calls the wrapper, and the wrapper calls the stored delegate.
        /// </summary>
        public override void SetRenderFunction(Action renderFunc)
        {
            this._renderFunc2D = renderFunc;
            base.SetRenderFunction(RenderFunc2D);
        }
        private void RenderFunc2D()
        {
            // Saves the current, polygon, enable, colour-buffer and texture state groups before
            // the steps below change them; eGl.PopAttributes runs after the callback.
            GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit | AttribMask.EnableBit | AttribMask.ColorBufferBit | AttribMask.TextureBit);

            eGl.GlTextureMap.cleanup();

            GL.ClearColor(0.0f, 0.00f, 0.0f, 1.0f);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);


            GL.Color3(255, 255, 255);
            GL.Enable(EnableCap.Blend);

            GL.Viewport(0, 0, Width, Height);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            // With Lequal, fragments at the same depth pass the test, so later drawing at equal
            // depth covers earlier drawing.
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Enable(EnableCap.DepthTest);

            GL.LoadIdentity();
            // Resets the current matrix and shifts everything one unit along negative z before the
            // callback draws.
            GL.Translate(0, 0, -1f);

            this._renderFunc2D();


            eGl.PopAttributes();
        }

        



        #region Mouse/Keyboard Handling
        protected override void OnMouseMove(MouseEventArgs e)
        {
            
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            
            base.OnMouseUp(e);
        }
        #endregion
    }
}
