using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OpenTK;

namespace CaltaTec.Controls
{
    /// <summary>
    /// The WinForms control the 3D and 2D views draw in: every paint makes its GL context current, runs the
    /// render function set with SetRenderFunction and shows the frame.
    /// </summary>
    public class OpenGLWinFormsControl : GLControl
    {
        /// <summary>Told when a screen shot has been written.</summary>
        public interface IScreenShotHandler
        {
            void onScreenShotSaved(string fn, int w, int h);
        }

        private Action _renderFunc;

        public OpenGLWinFormsControl()
        {
            Paint += OnPaintGL;
        }

        public virtual void SetRenderFunction(Action renderFunc)
        {
            _renderFunc = renderFunc;
        }

        private void OnPaintGL(object sender, PaintEventArgs e)
        {
            if (_renderFunc == null || Width <= 0 || Height <= 0)
                return;
            MakeCurrent();
            _renderFunc();
            SwapBuffers();
        }

        /// <summary>Renders a frame and writes it to fn (format from the extension, JPEG otherwise).</summary>
        public void createScreenShot(string fn, IScreenShotHandler handler)
        {
            MakeCurrent();
            _renderFunc?.Invoke();
            SwapBuffers();
            using (Bitmap bmp = GrabScreenshot())
            {
                string ext = System.IO.Path.GetExtension(fn).ToLowerInvariant();
                bmp.Save(fn, ext == ".png" ? ImageFormat.Png : ext == ".bmp" ? ImageFormat.Bmp : ImageFormat.Jpeg);
                handler?.onScreenShotSaved(fn, bmp.Width, bmp.Height);
            }
        }
    }
}
