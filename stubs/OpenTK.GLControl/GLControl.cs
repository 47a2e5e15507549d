// Stands for OpenTK.GLControl (the OpenTK.GLControl package, which is not served): a WinForms control with an
// OpenGL context. This stand-in renders into a hidden OpenTK window of the control's size and, on SwapBuffers,
// copies the finished frame into the control, which paints it.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private readonly GraphicsMode _mode;
        private NativeWindow _window;
        private GraphicsContext _context;
        private Bitmap _frame;
        private bool _painting;

        public GLControl() : this(GraphicsMode.Default) { }

        public GLControl(GraphicsMode mode)
        {
            _mode = mode;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
            DoubleBuffered = false;
        }

        /// <summary>The control's GL context; created with the handle.</summary>
        public IGraphicsContext Context { get { return _context; } }

        public bool VSync { get; set; }

        protected override void OnHandleCreated(EventArgs e)
        {
            CreateContext();
            base.OnHandleCreated(e);
        }

        private void CreateContext()
        {
            if (_context != null)
                return;
            _window = new NativeWindow(Math.Max(1, Width), Math.Max(1, Height), "GLControl", GameWindowFlags.FixedWindow, _mode, DisplayDevice.Default);
            _context = new GraphicsContext(_mode, _window.WindowInfo);
            _context.MakeCurrent(_window.WindowInfo);
            _context.LoadAll();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            _context?.Dispose();
            _context = null;
            _window?.Dispose();
            _window = null;
            _frame?.Dispose();
            _frame = null;
        }

        protected override void OnResize(EventArgs e)
        {
            if (_window != null && Width > 0 && Height > 0)
                _window.ClientSize = new Size(Width, Height);
            base.OnResize(e);
        }

        public void MakeCurrent()
        {
            if (_context == null)
                CreateContext();
            _context.MakeCurrent(_window.WindowInfo);
        }

        /// <summary>Ends the frame: the back buffer is copied into the control.</summary>
        public void SwapBuffers()
        {
            if (_context == null)
                return;
            var old = _frame;
            _frame = ReadBuffer(ReadBufferMode.Back);
            old?.Dispose();
            _context.SwapBuffers();
            if (!_painting)
                Invalidate();
        }

        /// <summary>The last finished frame: the copy taken from the back buffer before the swap (the front
        /// buffer of the hidden, unmapped window holds no frame under X).</summary>
        public Bitmap GrabScreenshot()
        {
            MakeCurrent();
            return _frame != null ? (Bitmap)_frame.Clone() : ReadBuffer(ReadBufferMode.Back);
        }

        private Bitmap ReadBuffer(ReadBufferMode buffer)
        {
            int w = Math.Max(1, Width), h = Math.Max(1, Height);
            var bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.ReadBuffer(buffer);
            GL.PixelStore(PixelStoreParameter.PackAlignment, 4);
            GL.ReadPixels(0, 0, w, h, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
            bmp.UnlockBits(data);
            bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
            return bmp;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _painting = true;
            try { base.OnPaint(e); }
            finally { _painting = false; }
            if (_frame != null)
                e.Graphics.DrawImageUnscaled(_frame, 0, 0);
            else
                e.Graphics.Clear(BackColor);
        }
    }
}
