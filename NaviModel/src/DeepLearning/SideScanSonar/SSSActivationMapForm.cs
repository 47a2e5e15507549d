/*
 * Docked window that stacks activation-map images in a scrolling panel above a status label. Each
 * image has its bottom _imageOverlap rows cut off. The copy is shown stretched in a 600x240 box
 * docked to the top, and the decoded source is disposed. If the crop leaves no height or width,
 * the image is dropped.
 */
using SelroNor;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.DeepLearning.SideScanSonar
{
    public class SSSActivationMapForm : EDockForm
    {
        private Panel _panel;
        private Label _statusLabel;
        private readonly SSSActivationMapViewNode _owner;
        private const int _picBoxWidth = 600;
        private const int _picBoxHeight = 240;
        private readonly int _imageOverlap;
        private List<PictureBox> _pictureBoxs = new List<PictureBox>();

        public SSSActivationMapForm(SSSActivationMapViewNode owner, int imageOverlap)
        {
            _owner = owner;
            _imageOverlap = imageOverlap;
            InitializeComponent();
            MainForm.setDocking(this, DockState.DockRight);
        }

        public override ESelectable getOwner()
        {
            return _owner;
        }

        public void AddImage(Stream stream)
        {
            if (stream != null)
            {
                int cnt = _pictureBoxs.Count;

                PictureBox pictureBox = new PictureBox();

                // Take out the overlapping part of the image
                var img = Image.FromStream(stream);
                // For a 1000-pixel-high image with an overlap of 40, rows 0 to 959 are kept. If
                // the overlap is at least the height, CropImage returns null.
                pictureBox.Image = CropImage(img, new Rectangle(0, 0, img.Width, img.Height - _imageOverlap));
                // The crop is a separate bitmap, so the source can be released here.
                img.Dispose();

                if (pictureBox.Image != null)
                {
                    pictureBox.Dock = DockStyle.Top;
                    if (cnt > 0)
                        pictureBox.Location = new Point(0, 0);
                    else
                        pictureBox.Location = new Point(cnt * _picBoxHeight, 0);
                        
                    // The count makes each box name unique within this form.
                    pictureBox.Name = string.Format("deeplearningPictureBox_{0}", cnt);
                    pictureBox.Size = new Size(_picBoxWidth, _picBoxHeight);
                    pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                    _pictureBoxs.Add(pictureBox);
                    _panel.Controls.Add(pictureBox);
                }
            }
        }

        public void UpdateStatusLabel(string message)
        {
            _statusLabel.Text = message;
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        /// <summary>
        /// The panel fills the space left above the bottom-docked label.
        /// </summary>
        private void InitializeComponent()
        {
            _panel = new Panel()
            {
                AutoScroll = true,
                Dock = DockStyle.Fill,
            };

            _statusLabel = new Label()
            {
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Bottom,
            };

            ClientSize = new Size(318, 60);
            Name = "_deeplearningImageBox";
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_panel);
            Controls.Add(_statusLabel);
        }

        /// <summary>
        /// Copies the image into a new Bitmap and clones the given rectangle with the same pixel
        /// format. Returns null for an empty rectangle.
        /// </summary>
        private System.Drawing.Image CropImage(System.Drawing.Image im, System.Drawing.Rectangle rec)
        {
            if (rec.Height > 0 && rec.Width > 0)
            {
                using (Bitmap b = new Bitmap(im))
                    return b.Clone(rec, b.PixelFormat);
            }
            return null;
        }
    }
}
