/*
 * Shows one image at a time from a shared list of intensity images in a docked window, draws an
 * overlay on it, and turns a mouse-selected rectangle into a polygon event backed by a cropped PNG
 * and a world file. Mouse positions are mapped from control pixels to image pixels according to
 * the picture box size mode and stored in the selection and cursor fields, which the paint handler
 * reads. Every redraw goes through updatePictureBoxImage, which sets needredraw so the paint
 * handler rebuilds the overlay once from the selected list entry. Event creation runs in order:
 * arm it with the menu or the E key, left-click to fix the first corner, move to set the opposite
 * corner, then double-click to save. The Up and Down keys step between images of the same head by
 * start time.
 */
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using static NaviModel.IntensityWaterfall.IntensityWaterfall;

namespace NaviModel.IntensityWaterfall
{
    public partial class IntensityWaterfallView : SelroNor.EDockForm
    {
        /// <summary>
        /// Images this view can show; the constructor replaces this empty list with the caller's
        /// list, and selectedImageIndex indexes into it everywhere below.
        /// </summary>
        private List<IntensityImage> _intensityImageList = new List<IntensityImage>();
        public bool createImage = false;
        public bool createEvent = false;
        public bool SelectingArea = false;
        public bool showInformation = false;
        /// <summary>
        /// When true, the next Paint rebuilds the overlay bitmap; Paint clears it first, so each
        /// request produces exactly one rebuild.
        /// </summary>
        public bool needredraw = false;
        private Point _rightClickLocation;
        /// <summary>
        /// In image pixels. A zero X or Y is treated as "no start corner yet", so a click on row 0
        /// or column 0 does not fix a corner.
        /// </summary>
        public Point SelectionStartPosition = new Point();
        public Point SelectionEndPosition = new Point();
        public int selectedImageIndex = 0;
        private Point _cursorLocation = new Point();
        /// <summary>
        /// The overlay currently shown in the picture box, kept so it can be disposed when the next
        /// overlay replaces it.
        /// </summary>
        private Bitmap _overlayImage;
        /// <summary>
        /// Row at which a horizontal marker line is drawn on stacked images; a value of 0 or below
        /// hides it.
        /// </summary>
        public int currentImageLine = 10;
        public IntensityWaterfallView(string Name, List<IntensityImage> imagesToDraw)
        {
            // The list is stored before InitializeComponent so any handler fired during setup
            // already has images to index.
            _intensityImageList = imagesToDraw;
            InitializeComponent();
            Text = Name;
            // Docking is configured after InitializeComponent because dockPanel1 is created there.
            this.dockPanel1.DocumentStyle = DocumentStyle.DockingWindow;
           
            MainForm.setDocking(this, DockState.DockRight);
        }

        /// <summary>
        /// Returns the type of the image at index, or griddedIntensity when the index is past the
        /// end of the list.
        /// </summary>
        public IntensityImage.imageType getImageType(int index)
        {
            if (index < _intensityImageList.Count)
                return _intensityImageList[index].intensityimageType;
            return IntensityImage.imageType.griddedIntensity;
        }
        /// <summary>
        /// Invalidate marks the box dirty, needredraw makes the coming Paint rebuild the overlay,
        /// and Update forces that Paint to run now instead of waiting for the message loop.
        /// </summary>
        public void updatePictureBoxImage()
        {
            pictureBox1.Invalidate();
            needredraw = true;
            pictureBox1.Update();
        }
        /// <summary>
        /// The next overlay rebuild draws from the selected list entry and replaces whatever is set
        /// here.
        /// </summary>
        public void setImage(Bitmap image)
        {
            this.pictureBox1.Image = image;
        }

        /// <summary>
        /// Opens the selected image's file path with the system's default handler, run on the main
        /// form thread; any failure is written to the crash log and shown as an error.
        /// </summary>
        private void openImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                GlobalSingleton.MF_Invoke(() =>
                {
                    Alvetro.Utils.EProcess.Start(_intensityImageList[selectedImageIndex].path);
                }
                );
            }
            catch (Exception ex)
            {
                Alvetro.Utils.ECrashLog.sLogMessage(ex.ToString());
                Alvetro.Utils.EMessageBox.ShowError(ex.Message, "Failed to open image");
            }
        }

        /// <summary>
        /// Arms event creation: the next left click fixes the start corner and mouse moves start
        /// tracking the opposite corner.
        /// </summary>
        private void createEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            createEvent = true;
            SelectingArea = true;
        }

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // A right click opens the context menu at the cursor and remembers where it was
            // pressed.
            if (e.Button == MouseButtons.Right)
            {
                _rightClickLocation = new Point(e.Location.X, e.Location.Y);
                this.contextMenuStrip1.Show(this, e.Location);
            }
            if (e.Button == MouseButtons.Left && createEvent)
            {
                // Only the first left click while armed sets the start corner; later clicks are
                // ignored until the selection is reset to zero.
                if (SelectionStartPosition.X == 0 || SelectionStartPosition.Y == 0)
                {
                    int x = 0;
                    int y = 0;
                    // In stretch mode each axis is scaled on its own; multiplying before dividing
                    // keeps integer precision, e.g. image width 1000, control width 500, e.X 100
                    // gives 1000*100/500 = 200.
                    if (pictureBox1.SizeMode == PictureBoxSizeMode.StretchImage)
                    {
                        x = pictureBox1.Image.Width * e.X / pictureBox1.Width;
                        y = pictureBox1.Image.Height * e.Y / pictureBox1.Height;
                    }
                    if (pictureBox1.SizeMode == PictureBoxSizeMode.Zoom)
                    {
                        var pos = GetZoomCoords(new Point(e.X, e.Y));
                        x = pos.X;
                        y = pos.Y;
                    }
                    Point point = new Point(x, y);
                    SelectionStartPosition = point;
                }
            }
        }
        /// <summary>
        /// Converts a control point to image pixels for Zoom mode, where the image is scaled by the
        /// smaller axis ratio and centred on the other axis. Example: image 1000x500 in a 500x500
        /// control gives scaleX 0.5, scaleY 1, zoom 0.5, offsetX 0 and offsetY (500-250)/2 = 125,
        /// so mouse (100,200) maps to (200,150).
        /// </summary>
        private Point GetZoomCoords(Point mousePosition)
        {
            int imageWidth = pictureBox1.Image.Width;
            int imageHeight = pictureBox1.Image.Height;

            int controlWidth = pictureBox1.ClientRectangle.Width;
            int controlHeight = pictureBox1.ClientRectangle.Height;

            double scaleX = (double)controlWidth / imageWidth;
            double scaleY = (double)controlHeight / imageHeight;

            double zoomFactor = Math.Min(scaleX, scaleY);

            // Only the axis that does not limit the zoom has empty bands, so only that axis gets a
            // centring offset.
            double offsetX = zoomFactor == scaleX ?
                0 : (controlWidth - zoomFactor * imageWidth) / 2;
            double offsetY = zoomFactor == scaleY ?
                0 : (controlHeight - zoomFactor * imageHeight) / 2;
            // Points in the empty bands map to negative or past-the-edge coordinates; nothing here
            // clamps them.
            int newX = (int)((mousePosition.X - offsetX) / zoomFactor);
            int newY = (int)((mousePosition.Y - offsetY) / zoomFactor);
            return new Point(newX, newY);
        }

        private void onStretch(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Both branches use the same size-mode mapping as the click handler, so cursor and
        /// selection coordinates are in image pixels.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // With the information overlay on, every move updates the cursor position that Paint
            // turns into coordinates.
            if (showInformation)
            {
                int x = 0;
                int y = 0;
                if (pictureBox1.SizeMode == PictureBoxSizeMode.StretchImage)
                {
                    x = pictureBox1.Image.Width * e.X / pictureBox1.Width;
                    y = pictureBox1.Image.Height * e.Y / pictureBox1.Height;
                }
                if (pictureBox1.SizeMode == PictureBoxSizeMode.Zoom)
                {
                    var pos = GetZoomCoords(new Point(e.X, e.Y));
                    x = pos.X;
                    y = pos.Y;
                }

                _cursorLocation = new Point(x, y);
                updatePictureBoxImage();
            }
            // While selecting, every move sets the opposite corner, so the rectangle follows the
            // mouse until the double-click.
            if (SelectingArea)
            {
                int x = 0;
                int y = 0;
                if (pictureBox1.SizeMode == PictureBoxSizeMode.StretchImage)
                {
                    x = pictureBox1.Image.Width * e.X / pictureBox1.Width;
                    y = pictureBox1.Image.Height * e.Y / pictureBox1.Height;
                }
                if (pictureBox1.SizeMode == PictureBoxSizeMode.Zoom)
                {
                    var pos = GetZoomCoords(new Point(e.X, e.Y));
                    x = pos.X;
                    y = pos.Y;
                }

                Point point = new Point(x, y);
                SelectionEndPosition = point;
                needredraw = true;

                updatePictureBoxImage();
            }

        }
        /// <summary>
        /// Rebuilds the displayed bitmap from the selected source image plus the selection
        /// rectangle, text and marker line. It always draws from the list entry rather than from
        /// pictureBox1.Image, so old overlays never pile up.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            if (_intensityImageList[selectedImageIndex].image != null && needredraw)
            {
                int cnt = 0;
                // Cleared before drawing because assigning pictureBox1.Image below invalidates the
                // box again; without this the repaint would rebuild endlessly.
                needredraw = false;
                Brush brush = Brushes.GreenYellow;
                Bitmap overlayImage =
                           new Bitmap(_intensityImageList[selectedImageIndex].image.Width,
                                      _intensityImageList[selectedImageIndex].image.Height);
                // Text and pen size grow with image size, e.g. a 2000x2000 image gives a factor of
                // 4000*0.00075 = 3.0 and a 45-point font.
                double fontSizeFactor = (_intensityImageList[selectedImageIndex].image.Width + _intensityImageList[selectedImageIndex].image.Height) * 0.00075;
                int fontSize = (int)(15.0 * fontSizeFactor);
                // Clamped to at least 1 because very small images give a font size of 0.
                Font fontHorizantal = new Font("Arial", Math.Max(fontSize, 1));

                using (Graphics g = Graphics.FromImage(overlayImage))
                {
                    g.Clear(Color.Black);

                    g.DrawImage(_intensityImageList[selectedImageIndex].image, new Rectangle(0, 0, _intensityImageList[selectedImageIndex].image.Width, _intensityImageList[selectedImageIndex].image.Height));

                    // The rectangle is drawn only after a start corner exists; the ternaries pick
                    // the smaller corner so dragging up or left still draws a positive-size
                    // rectangle.
                    if (SelectingArea && SelectionStartPosition.X != 0 && SelectionStartPosition.Y != 0)
                    {
                        Point topleft = SelectionStartPosition;
                        Point bottomright = SelectionEndPosition;
                        int width = bottomright.X - topleft.X;
                        int height = bottomright.Y - topleft.Y;
                        // For a 2000x2000 image, 4000*0.00125 = 5 pixels; small images round to 0,
                        // which is raised to 1.
                        int pensize = (int)((_intensityImageList[selectedImageIndex].image.Width + _intensityImageList[selectedImageIndex].image.Height) * 0.00125);
                        if (pensize == 0)
                            pensize = 1;
                        g.DrawRectangle(new Pen(Color.Yellow, pensize), width > 0 ? topleft.X : bottomright.X, height > 0 ? topleft.Y : bottomright.Y,
                                                                        Math.Abs(width), Math.Abs(height));
                    }

                    // Text lines stack downward through cnt; the first line sits at 0 and the rest
                    // step by fontSize+2.
                    if (showInformation)
                    {
                        g.DrawString("BlockID : " + _intensityImageList[selectedImageIndex].BlockID, fontHorizantal, brush, 3, cnt++ * fontSize);
                        // DateTime.MinValue marks an image without timing, so its start and end
                        // lines are left out.
                        if (_intensityImageList[selectedImageIndex].StarTime != DateTime.MinValue)
                        {
                            g.DrawString("Start : " + _intensityImageList[selectedImageIndex].StarTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                            g.DrawString("End : " + _intensityImageList[selectedImageIndex].EndTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                        }
                        if (_intensityImageList[selectedImageIndex].intensityimageType == IntensityImage.imageType.griddedIntensity)
                        {
                            // Image row 0 is the top while northing grows upward, so the row is
                            // flipped through image height. Example: corner easting 1000, cell
                            // size 10, cursor X 50 gives 1500, shown after scaling by 0.01 as 15.
                            double easting = (_intensityImageList[selectedImageIndex].mincornerEasting_m + _intensityImageList[selectedImageIndex].cellsize_cm * _cursorLocation.X);
                            double northing = (_intensityImageList[selectedImageIndex].mincornerNorthing_m + _intensityImageList[selectedImageIndex].cellsize_cm * (_intensityImageList[selectedImageIndex].image.Height - _cursorLocation.Y));

                           
                            g.DrawString("Easting : " +Alvetro.Utils.EUtil.FormatWithXYUnit(easting* 0.01,true), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                            g.DrawString("Northing : " + Alvetro.Utils.EUtil.FormatWithXYUnit(northing*0.01, true), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                        }
                        else
                        {
                            // Pixel Y is also counted from the bottom edge so it grows in the same
                            // direction as northing.
                            g.DrawString("Pixel X : " + _cursorLocation.X.ToString(), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                            g.DrawString("Pixel Y : " + (_intensityImageList[selectedImageIndex].image.Height - _cursorLocation.Y).ToString(), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                        }
                        if (SelectingArea && SelectionStartPosition.X != 0 && SelectionStartPosition.Y != 0)
                        {
                            if (_intensityImageList[selectedImageIndex].intensityimageType == IntensityImage.imageType.griddedIntensity)
                            {
                                g.DrawString("Width : " + Alvetro.Utils.EUtil.FormatWithXYUnit((Math.Abs(SelectionStartPosition.X - SelectionEndPosition.X) * _intensityImageList[selectedImageIndex].cellsize_cm*0.01),true), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                                g.DrawString("Height : " + Alvetro.Utils.EUtil.FormatWithXYUnit((Math.Abs(SelectionStartPosition.Y - SelectionEndPosition.Y) * _intensityImageList[selectedImageIndex].cellsize_cm * 0.01),true), fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                            }
                            else
                            {
                                g.DrawString("Width : " + Math.Abs(SelectionStartPosition.X - SelectionEndPosition.X).ToString() + " pixels", fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                                g.DrawString("Height : " + Math.Abs(SelectionStartPosition.Y - SelectionEndPosition.Y).ToString() + " pixels", fontHorizantal, brush, 3, cnt++ * (fontSize + 2));
                            }
                        }
                    }

                    // Draws the marker line at currentImageLine across the width of the image the
                    // box currently holds.
                    if (currentImageLine > 0 && _intensityImageList[selectedImageIndex].intensityimageType == IntensityImage.imageType.stackedIntensity)
                    {
                        g.DrawLine(new Pen(Color.GreenYellow), 0, currentImageLine, pictureBox1.Image.Width, currentImageLine);
                    }
                }

                // The old overlay is disposed only after the new one is assigned, so the picture
                // box never holds a disposed bitmap.
                this.pictureBox1.Image = overlayImage;
                if (_overlayImage != null)
                    _overlayImage.Dispose();
                _overlayImage = overlayImage;
            }
        }

        /// <summary>
        /// Maps the selection's vertical span to two track positions by time. Rows count down from
        /// the end time at the top, so a row's time is start + total*(1 - row/height). Example:
        /// height 1000, selection rows 200 to 400, 100 s total gives offsets 80 s and 60 s. Heading
        /// comes from the vector between the two positions.
        /// </summary>
        private void GetPositionForImage(ETrack track, out EVector3D startpoint, out EVector3D endpoint, out double heading_deg)
        {
            startpoint = new EVector3D();
            endpoint = new EVector3D();
            heading_deg = 0.0;
            var start = _intensityImageList[selectedImageIndex].StarTime;
            var end = _intensityImageList[selectedImageIndex].EndTime;
            int height = _intensityImageList[selectedImageIndex].image.Height;
            double startRatio = (Math.Min(this.SelectionStartPosition.Y, SelectionEndPosition.Y) * 1.0) / height;
            double endRatio = (Math.Max(this.SelectionStartPosition.Y, SelectionEndPosition.Y) * 1.0) / height;
            var totalTime = (end - start).TotalSeconds;

            var start_delta = totalTime * (1 - startRatio);
            var end_delta = totalTime * (1 - endRatio);

            var startTime = start.AddSeconds(start_delta);
            var endTime = start.AddSeconds(end_delta);
            // The track is looked up at both times; the results are cast to EVector3D and returned
            // through the out parameters.
            var ret = track.GetPositionForTime(startTime, true);
            var ret1 = track.GetPositionForTime(endTime, true);
            endpoint = (EVector3D)ret;
            double headingAngle = ((EVector3D)ret - (EVector3D)ret1).heading();

            startpoint = (EVector3D)ret1;
            heading_deg = headingAngle;
        }
        /// <summary>
        /// Finishes an armed event: crops the selection to a timestamped PNG, writes a world file
        /// beside it, and adds a polygon event to the first existing event type, or creates an
        /// event collection and type when none exist. Every exit path before the final reset leaves
        /// createEvent and the selection unchanged.
        /// </summary>
        private void pictureBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (createEvent)
            {
                string eventtypename = "IntensityPolyline";
                string eventcollectionName = "IntensityMarkers";

                string eventName = "Intensity";
                EventManager em = null;
                // The event manager and its children are read on the main form thread, and the
                // result is used from here on.
                GlobalSingleton.MF_Invoke(() =>
                {
                     em = GlobalSingleton.DataModel.GetEventManager(true);
                }
                );
                List<ENMSelectable> sourceList = new List<ENMSelectable>();
                GlobalSingleton.MF_Invoke(() =>
                {
                     sourceList = em.getChildsOfType(typeof(Event.EventType));
                }
                );
                EVector3D start = new EVector3D(), end = new EVector3D();
                // Each event image gets a file-time-stamped name in an IntensityEvents subfolder;
                // the folder is created if missing.
                string tmpDir = System.IO.Path.Combine(WaterfallManager.GetFolderPath(true), "IntensityEvents");
                string fileName = "intensity_" + System.DateTime.Now.ToFileTime().ToString() + ".png";
                System.IO.Directory.CreateDirectory(tmpDir);

                string fullFileName = System.IO.Path.Combine(tmpDir, fileName);
                EVector3D position = new EVector3D();
                List<EVector3D> pointsList = new List<EVector3D>();

                try
                {
                    var track = GlobalSingleton.DataModel.GetRovInfoProvider() as ETrack;
                    // Stacked images need a track to turn rows into positions; gridded images
                    // carry their own coordinates and work without one.
                    if (track == null && _intensityImageList[selectedImageIndex].intensityimageType == IntensityImage.imageType.stackedIntensity)
                    {
                        Alvetro.Utils.EMessageBox.ShowWarning("No valid track found, please add the track to the project", "Invalid track");
                        return;
                    }
                    IntensityNameSelection scs = new IntensityNameSelection();
                    var options = new SelroNor.AutoForm(scs, "Event name", 300, true, null, null, 600);

                    // Cancelling the name dialog leaves the selection active so the user can try
                    // again.
                    if (!(bool)options.ShowDialog(GlobalSingleton.MF))
                    {
                        return;
                    }
                    eventName = scs.EventName;

                    double ret_cog = 0.0;

                    if (_intensityImageList[selectedImageIndex].intensityimageType == IntensityImage.imageType.stackedIntensity)
                        GetPositionForImage(track, out start, out end, out ret_cog);

                    int width = Math.Abs(SelectionEndPosition.X - SelectionStartPosition.X);
                    int heigth = Math.Abs(SelectionEndPosition.Y - SelectionStartPosition.Y);
                    double cellsize_cm = 10;
                    double minHeight = 0.0;
                    // A zero-size selection cannot make a bitmap, so it is rejected here.
                    if (width == 0 || heigth == 0)
                    {
                        Alvetro.Utils.EMessageBox.ShowWarning("Invaid region for creating the event", "Invalid region");
                        return;
                    }

                    Bitmap overlayImage = new Bitmap(width, heigth);
                    // The source rectangle starts at the smaller corner so any drag direction
                    // crops the same region.
                    Rectangle src =
                        new Rectangle(Math.Min(SelectionStartPosition.X, SelectionEndPosition.X), Math.Min(SelectionStartPosition.Y, SelectionEndPosition.Y),
                        Math.Abs(width), Math.Abs(heigth));

                    Rectangle dest = new Rectangle(0, 0, width, heigth);
                    using (Graphics g = Graphics.FromImage(overlayImage))
                    {
                        g.Clear(Color.Black);
                        g.DrawImage(_intensityImageList[selectedImageIndex].image, dest, src, GraphicsUnit.Pixel);
                    }
                    overlayImage.Save(fullFileName, System.Drawing.Imaging.ImageFormat.Png);

                    //Write world file
                    var ll0 = (double)_intensityImageList[selectedImageIndex].mincornerEasting_m;
                    var ll1 = (double)_intensityImageList[selectedImageIndex].mincornerNorthing_m;
                    int height = _intensityImageList[selectedImageIndex].image.Height;
                    double startX = Math.Min(this.SelectionStartPosition.X, SelectionEndPosition.X) * _intensityImageList[selectedImageIndex].cellsize_cm;
                    // Rows are flipped through the image height, and the smaller flipped value is
                    // the bottom edge. Example: height 1000, rows 200 and 400 give 800 and 600, so
                    // the south edge lies 600 cells up from the corner.
                    double startY = Math.Min(height - this.SelectionStartPosition.Y, height - SelectionEndPosition.Y) * _intensityImageList[selectedImageIndex].cellsize_cm;
                    double ll0_1 = ll0 + startX;
                    double ll1_1 = ll1 + startY;
                    double width_cm = width * _intensityImageList[selectedImageIndex].cellsize_cm;
                    double height_cm = heigth * _intensityImageList[selectedImageIndex].cellsize_cm;

                    if (_intensityImageList[selectedImageIndex].intensityimageType == IntensityImage.imageType.griddedIntensity)
                    {


                        // Terrain height is sampled at the centre of the selection, and the
                        // int.MinValue result is replaced with 0.
                        double z = GlobalSingleton.DataModel.GetSurvey().GetDTMZ(ll0_1 + 0.5 * width_cm, ll1_1 + 0.5 * height_cm);
                        if (z == -2147483648.0)
                            z = 0.0;
                        // The event position is the centre scaled by 0.01; the four corner points
                        // stay in the unscaled units of ll0_1 and ll1_1.
                        position = new EVector3D((ll0_1 + 0.5 * width_cm) * 0.01, (ll1_1 + 0.5 * height_cm) * 0.01, (z) * 0.01);
                        pointsList.Add(new EVector3D(ll0_1, ll1_1, z));
                        pointsList.Add(new EVector3D(ll0_1 + width_cm, ll1_1, z));
                        pointsList.Add(new EVector3D(ll0_1 + width_cm, ll1_1 + height_cm, z));
                        pointsList.Add(new EVector3D(ll0_1, ll1_1 + height_cm, z));
                        cellsize_cm = _intensityImageList[selectedImageIndex].cellsize_cm;
                    }
                    else
                    {
                        // Scaling by 0.005 is the midpoint of start and end multiplied by 0.01.
                        position = (start + end) * 0.005;
                        minHeight = -ret_cog;
                    }
                    // For gridded images the world file gets the image's own cell size; stacked
                    // images keep the default of 10 and pass the negated heading as minHeight.
                    new WorldFileWriter().writeWorldFile(fullFileName,position.to2D(),minHeight, cellsize_cm, width, heigth);
                }
                catch (Exception)
                {
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        Alvetro.Utils.EMessageBox.ShowWarning("Couldn't save image\n\n" + fullFileName + "\n\nMaybe in use in another application?", "Couldn't save image!");
                    });
                    return;
                }
                // When event types exist, the new polygon goes into the first child only if that
                // child is an EventType.
                if (sourceList != null && sourceList.Count > 0)
                {
                    NaviModel.Event.PolygonEvent testPoly = new Event.PolygonEvent(eventName, position, pointsList, fullFileName);
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        if (sourceList[0] as NaviModel.Event.EventType != null)
                            (sourceList[0] as NaviModel.Event.EventType).AddEvent(testPoly);
                    }
                    );
                }
                else
                {
                    NaviModel.Event.PolygonEvent testPoly;
                    NaviModel.Event.EventType eventTp = null;
                    // eventTp is set to null just above, so this branch always builds a new
                    // collection and type and makes the collection the active child.
                    if (eventTp == null)
                    {
                         testPoly = new Event.PolygonEvent(eventName, position, pointsList, fullFileName);
                        GlobalSingleton.MF_Invoke(() =>
                        {
                            NaviModel.Event.EventCollection eventCollection = new Event.EventCollection(eventcollectionName); em.AddChildrenSafe(eventCollection);
                            eventTp = new Event.EventType(eventtypename);
                            eventCollection.AddChildrenSafe(eventTp);
                            GlobalSingleton.MF_Invoke(() =>
                            {
                                em.Refresh(em);
                                eventCollection.Refresh(eventCollection);
                            });
                            eventTp.AddEvent(testPoly);
                            EventManager.ActiveChild = eventCollection;
                        }
                        );
                    }

                }

                // Resetting the start corner to zero restores the "no start corner" state the
                // click handler checks.
                createEvent = false;
                SelectingArea = false;
                SelectionStartPosition.X = 0;
                SelectionStartPosition.Y = 0;
                updatePictureBoxImage();

            }
        }

        /// <summary>
        /// Chooses, among images with the same head number, the one whose start time is the
        /// smallest step later; for example, with starts at 10 s, 30 s and 20 s and the current one
        /// at 10 s, it picks 20 s. If none is later, it moves to the next list index.
        /// </summary>
        private void MoveToNextImageWithLaterStartTime()
        {
            var soruceStart = _intensityImageList[selectedImageIndex].StarTime;
            int headnumberofSelected = _intensityImageList[selectedImageIndex].headNumber;
            double min = double.MaxValue;
            int index = -1;
            for (int i = 0; i < _intensityImageList.Count; i++)
            {
                if (_intensityImageList[i].headNumber == headnumberofSelected)
                {
                    TimeSpan ts = _intensityImageList[i].StarTime - soruceStart;
                    if (ts.TotalSeconds > 0 && ts.TotalSeconds < min)
                    {
                        index = i;
                        min = ts.TotalSeconds;
                    }
                }

            }
            if (index > -1)
            {
                selectedImageIndex = index;
                updatePictureBoxImage();
            }
            else if (selectedImageIndex < _intensityImageList.Count - 1)
            {
                selectedImageIndex++;
                updatePictureBoxImage();
            }
        }
        /// <summary>
        /// Chooses, among images with the same head number, the one whose start time is the
        /// smallest step earlier. It then also steps back one index whenever the index is above 0
        /// and the first image has no start time.
        /// </summary>
        private void MoveToNextImageWithEalierStartTime()
        {
            var soruceStart = _intensityImageList[selectedImageIndex].StarTime;
            int headnumberofSelected = _intensityImageList[selectedImageIndex].headNumber;
            double min = double.MaxValue;
            int index = -1;
            for (int i = 0; i < _intensityImageList.Count; i++)
            {
                if (_intensityImageList[i].headNumber == headnumberofSelected)
                {
                    TimeSpan ts = _intensityImageList[i].StarTime - soruceStart;
                    if (ts.TotalSeconds < 0 && Math.Abs(ts.TotalSeconds) < min)
                    {
                        index = i;
                        min = Math.Abs(ts.TotalSeconds);
                    }
                }

            }
            if (index > -1)
            {
                selectedImageIndex = index;
                updatePictureBoxImage();
            }
            if (selectedImageIndex > 0 && _intensityImageList[0].StarTime == DateTime.MinValue)
            {
                selectedImageIndex--;
                updatePictureBoxImage();
            }
        }
        /// <summary>
        /// Escape and Delete cancel selection and event creation; E arms it; O opens the image
        /// file; Up and Down move by start time.
        /// </summary>
        private void IntensityWaterfallView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Delete)
            {
                createEvent = false;
                SelectingArea = false;
                SelectionStartPosition.X = 0;
                SelectionStartPosition.Y = 0;
                updatePictureBoxImage();
            }
            if (e.KeyCode == Keys.E)
            {
                createEvent = true;
                SelectingArea = true;
            }
            if (e.KeyCode == Keys.O)
            {
                GlobalSingleton.MF_Invoke(() =>
                {
                    Alvetro.Utils.EProcess.Start(_intensityImageList[selectedImageIndex].path);
                }
                );
            }
            if (e.KeyCode == Keys.Up)
            {
                MoveToNextImageWithLaterStartTime();
            }
            if (e.KeyCode == Keys.Down)
            {
                MoveToNextImageWithEalierStartTime();
            }
        }

        private void pictureBox1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        private void IntensityWaterfallView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marks every key as an input key so arrow keys reach KeyDown instead of being used to
            // move focus.
            e.IsInputKey = true;
        }

        /// <summary>
        /// Toggles the information text; the redraw shows or removes it at once.
        /// </summary>
        private void showInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showInformation = !showInformation;
            updatePictureBoxImage();
        }

        /// <summary>
        /// Switches between Zoom and StretchImage and renames the menu item; the mouse handlers
        /// pick their coordinate mapping from whichever mode is active.
        /// </summary>
        private void strechToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as ToolStripDropDownItem;
            if (pictureBox1.SizeMode == PictureBoxSizeMode.Zoom)
            {
                pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
                if (item != null)
                {
                    item.Text = "Unstretch";
                }
            }
            else
            {
                pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                if (item != null)
                {
                    item.Text = "Stretch";
                }
            }
        }

        /// <summary>
        /// Host for the event name dialog; the dialog edits EventName, which starts as "intensity".
        /// </summary>
        class IntensityNameSelection : SelroNor.AutoForm.Host
        {
            public string EventName = "intensity";
            public IntensityNameSelection()
            {

            }
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // Binding by ref lets the dialog write the typed name back into EventName.
                v.String("Name ", ref EventName);
            }

        }
    }
}
