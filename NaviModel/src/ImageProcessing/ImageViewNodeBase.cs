using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using ImageProcessing.Utils;
using SelroNor;

namespace NaviModel.ImageProcessing
{
    /// <summary>
    /// A view that plays the images of a folder as a sequence (in name order) for an image
    /// processing step: every _sequenceStepTime_ms seconds it moves one frame on, or a random
    /// 1.._randomStep frames with _useRandom, runs ProcessImage on the frame and shows it, with the
    /// derived view's drawing to the right of the image (DrawOtherStuff), in its own window.
    /// Frames are kept as RGB bytes (three per pixel, row by row) by their index.
    /// </summary>
    public abstract class ImageViewNodeBase : ENMSelectable, FreeDrawGraphicsForm.IOwner
    {
        protected Dictionary<int, byte[]> _imgByteRGBDict = new Dictionary<int, byte[]>();
        protected int _sequenceIndex;
        protected Bitmap _imageBitmap;
        protected bool _useRandom;
        protected int _randomStep = 10;
        protected double _sequenceStepTime_ms = 0.5;
        protected string _imageFolder = "";

        private List<string> _files = new List<string>();
        private DateTime _lastStep = DateTime.MinValue;
        private readonly Random _random = new Random();

        private static readonly string[] imageExtensions = { ".JPG", ".JPEG", ".PNG", ".BMP", ".TIF", ".TIFF" };

        protected ImageViewNodeBase(string name)
        {
            EModel.Name = name;
        }

        /// <summary>Works on the frame now in _imageBitmap and _imgByteRGBDict[_sequenceIndex].</summary>
        public abstract void ProcessImage();

        /// <summary>Draws beside (or over) the image, which is shown in r; offset is the frame index.</summary>
        public abstract void DrawOtherStuff(GraphicsWrapper gw, ERectangle r, int offset);

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Images");
            dgc.addTextButton("Image folder", () => _imageFolder, onSelectFolder, "Folder whose images are played as the sequence.");
        }

        private void onSelectFolder()
        {
            using (var fbd = new FolderBrowserDialog { SelectedPath = _imageFolder })
            {
                if (fbd.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
                    return;
                _imageFolder = fbd.SelectedPath;
            }
            _files = Directory.GetFiles(_imageFolder).Where(f => imageExtensions.Contains(Path.GetExtension(f).ToUpperInvariant())).OrderBy(f => f).ToList();
            _imgByteRGBDict.Clear();
            _sequenceIndex = -1;
            step(1);
        }

        /// <summary>Moves n frames on (wrapping round), reads the frame once and processes it.</summary>
        private void step(int n)
        {
            if (_files.Count == 0)
                return;
            _sequenceIndex = (_sequenceIndex + n) % _files.Count;
            using (var image = new Bitmap(_files[_sequenceIndex]))
            {
                _imageBitmap?.Dispose();
                _imageBitmap = new Bitmap(image);
            }
            if (!_imgByteRGBDict.ContainsKey(_sequenceIndex))
                _imgByteRGBDict[_sequenceIndex] = _imageBitmap.FlattenBitmapUnsafe(ImageType.RGB);
            ProcessImage();
            foreach (var f in Application.OpenForms.OfType<FreeDrawGraphicsForm>().Where(f => f.getOwner() == this))
                f.Invalidate();
        }

        public override bool OnTimer(int ticks)
        {
            bool changed = base.OnTimer(ticks);
            if (_files.Count > 0 && (DateTime.Now - _lastStep).TotalSeconds >= _sequenceStepTime_ms)
            {
                _lastStep = DateTime.Now;
                step(_useRandom ? _random.Next(1, Math.Max(1, _randomStep) + 1) : 1);
            }
            return changed;
        }

        public void onPaint(GraphicsWrapper gw)
        {
            gw.FillRectangle(gw.CreateBrush(Color.Black), new ERectangle(0, 0, gw.Width, gw.Height));
            if (_imageBitmap == null)
                return;
            // The image keeps its aspect ratio at the left, using the full height.
            double scale = Math.Min(gw.Height / (double)_imageBitmap.Height, gw.Width / (double)_imageBitmap.Width);
            var r = new ERectangle(0, 0, _imageBitmap.Width * scale, _imageBitmap.Height * scale);
            gw.DrawBitmap(_imageBitmap, r);
            DrawOtherStuff(gw, r, _sequenceIndex);
        }

        public void mousedown(MouseEventArgs e) { }
        public void mouseup(MouseEventArgs e) { }
        public void mousemove(MouseEventArgs e) { }
        public void mouseleave() { }
        public void keydown(KeyEventArgs e) { }
        public void mousewheel(MouseEventArgs e) { }
        public void keydown(PreviewKeyDownEventArgs e) { }
    }
}
