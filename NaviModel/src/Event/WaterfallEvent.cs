/*
 * Holds a sonar waterfall target: its image, sonar metadata and three pairs of pixel points that
 * mark length, width and height. The public Point properties pack and unpack the private int
 * fields, and Serialize reads and writes those fields by name. Reading TargetLength, TargetWidth
 * or TargetHeight converts the current pair to metres through CalculateActualPixelDistance and
 * writes the result into the inherited Length, Width or Height. The Reset methods zero a pair
 * together with its stored size. Serialize persists the sonar and measuring fields and carries the
 * image as base64 PNG text.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace NaviModel.Event
{
    /// <summary>
    /// Sonar waterfall event holding a target image and pixel points for measuring its length,
    /// width and height.
    /// </summary>
    public class WaterfallEvent : Event
    {
        /// <summary>
        /// Scratch text for Serialize: refreshed from TargetImage before saving and decoded into
        /// TargetImage after loading; when TargetImage is null on save, whatever text it already
        /// holds is written.
        /// </summary>
        private string _targetImageBase64;
        /// <summary>
        /// Multiplies both X and Y pixel coordinates in CalculateActualPixelDistance, so while it
        /// stays 0 every measured distance is 0.
        /// </summary>
        public float Sample2Meter = 0; // Sample -> Meters conversion (Waterfall: Range/NumberOfSamples, 1/SampleRate)
        public float Heading;
        /// <summary>
        /// Read only by the height calculation, where it is the vertical leg between the image
        /// centre line and the sonar.
        /// </summary>
        public float Altitude_m;
        public int EventImageLocX_pix;
        public int EventImageLocY_pix;
        public int EventReferenceX_pix;
        public int EventReferenceY_pix;
        /// <summary>
        /// Passed as imageWidth to all three measurements, but only the height calculation uses it,
        /// to place the centre line at half the width.
        /// </summary>
        public int OrgImageWidth;
        public int OrgImageHeight;
        public int TargetSccl = 0;
        public string Comments;

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "WaterfallEvent";
        }
        /// <summary>
        /// Fixed colours, one per measure; they are not serialized.
        /// </summary>
        public Color ColorLength => Color.Blue;

        public Color ColorWidth => Color.Red;

        public Color ColorHeight => Color.Green;

        public Color ColorCenter => Color.Cyan;

        /// <summary>
        /// Only TargetImage is saved and restored by Serialize; TargetImageWithPalette is not
        /// serialized.
        /// </summary>
        public Bitmap TargetImage { get; set; } = null;
        public Bitmap TargetImageWithPalette { get; set; } = null;

        // Measuring points in absolute coordinates (as per TargetImage coordinates).
        private int TargetLengthStartX;
        private int TargetLengthStartY;
        private int TargetLengthEndX;
        private int TargetLengthEndY;

        private int TargetWidthStartX;
        private int TargetWidthStartY;
        private int TargetWidthEndX;
        private int TargetWidthEndY;

        private int TargetHeightStartX;
        private int TargetHeightStartY;
        private int TargetHeightEndX;
        private int TargetHeightEndY;

        /// <summary>
        /// Point is a struct, so the getter hands out a copy; changing that copy does not move the
        /// stored measure, only assigning the property does.
        /// </summary>
        public Point TargetLengthStart
        {
            get { return new Point(TargetLengthStartX, TargetLengthStartY); }
            set
            {
                TargetLengthStartX = value.X;
                TargetLengthStartY = value.Y;
            }
        }

        public Point TargetLengthEnd
        {
            get { return new Point(TargetLengthEndX, TargetLengthEndY); }
            set
            {
                TargetLengthEndX = value.X;
                TargetLengthEndY = value.Y;
            }
        }

        public Point TargetWidthStart
        {
            get { return new Point(TargetWidthStartX, TargetWidthStartY); }
            set
            {
                TargetWidthStartX = value.X;
                TargetWidthStartY = value.Y;
            }
        }

        public Point TargetWidthEnd
        {
            get { return new Point(TargetWidthEndX, TargetWidthEndY); }
            set
            {
                TargetWidthEndX = value.X;
                TargetWidthEndY = value.Y;
            }
        }

        public Point TargetHeightStart
        {
            get { return new Point(TargetHeightStartX, TargetHeightStartY); }
            set
            {
                TargetHeightStartX = value.X;
                TargetHeightStartY = value.Y;
            }
        }

        public Point TargetHeightEnd
        {
            get { return new Point(TargetHeightEndX, TargetHeightEndY); }
            set
            {
                TargetHeightEndX = value.X;
                TargetHeightEndY = value.Y;
            }
        }

        /// <summary>
        /// Reading this getter also stores the result in Length; the width and height getters do
        /// the same for Width and Height.
        /// </summary>
        public double TargetLength
        {
            get
            {
                Length = CalculateActualPixelDistance(TargetLengthStart, TargetLengthEnd, OrgImageWidth);
                return Length;
            }
        }
        public double TargetWidth
        {
            get
            {
                Width = CalculateActualPixelDistance(TargetWidthStart, TargetWidthEnd, OrgImageWidth);
                return Width;
            }
        }

        public double TargetHeight
        {
            get
            {
                // Only the height pair passes true, so only it goes through the altitude scaling.
                Height = CalculateActualPixelDistance(TargetHeightStart, TargetHeightEnd, OrgImageWidth, true);
                return Height;
            }
        }

        public WaterfallEvent() : base() { }

        public WaterfallEvent(string name) : base(name) { }

        public WaterfallEvent(string name, EVector3D location_m) : base(name, location_m) { }

        /// <summary>
        /// Point.Empty is (0, 0), so a reset pair measures zero.
        /// </summary>
        public void ResetLength()
        {
            TargetLengthStart = Point.Empty;
            TargetLengthEnd = Point.Empty;
            Length = 0;
        }

        public void ResetWidth()
        {
            TargetWidthStart = Point.Empty;
            TargetWidthEnd = Point.Empty;
            Width = 0;
        }

        public void ResetHeight()
        {
            TargetHeightStart = Point.Empty;
            TargetHeightEnd = Point.Empty;
            Height = 0;
        }

        public void DeleteAllMeasures()
        {
            ResetLength();
            ResetWidth();
            ResetHeight();
        }

        /// <summary>
        /// Properties cannot be passed by ref, which is why the measuring points are kept as int
        /// fields and handed to SerializeInt one coordinate at a time.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            // Base class fields are serialized before this class's own fields.
            base.Serialize(ser);

            // Sonar partial
            ser.SerializeFloat(ref Sample2Meter, "Sample2Meter", 1);
            ser.SerializeFloat(ref Heading, "Heading", 0);
            ser.SerializeFloat(ref Altitude_m, "Altitude_m", 1);

            ser.SerializeInt(ref EventImageLocX_pix, "EventImageLocX_pix", 0);
            ser.SerializeInt(ref EventImageLocY_pix, "EventImageLocY_pix", 0);
            ser.SerializeInt(ref EventReferenceX_pix, "EventReferenceX_pix", 0);
            ser.SerializeInt(ref EventReferenceY_pix, "EventReferenceY_pix", 0);
            ser.SerializeInt(ref OrgImageWidth, "OrgImageWidth", 0);
            ser.SerializeInt(ref OrgImageHeight, "OrgImageHeight", 0);

            // Measuring points
            ser.SerializeInt(ref TargetLengthStartX, "TargetLengthStartX", 0);
            ser.SerializeInt(ref TargetLengthStartY, "TargetLengthStartY", 0);

            ser.SerializeInt(ref TargetLengthEndX, "TargetLengthEndX", 0);
            ser.SerializeInt(ref TargetLengthEndY, "TargetLengthEndY", 0);

            ser.SerializeInt(ref TargetWidthStartX, "TargetWidthStartX", 0);
            ser.SerializeInt(ref TargetWidthStartY, "TargetWidthStartY", 0);

            ser.SerializeInt(ref TargetWidthEndX, "TargetWidthEndX", 0);
            ser.SerializeInt(ref TargetWidthEndY, "TargetWidthEndY", 0);

            ser.SerializeInt(ref TargetHeightStartX, "TargetHeightStartX", 0);
            ser.SerializeInt(ref TargetHeightStartY, "TargetHeightStartY", 0);

            ser.SerializeInt(ref TargetHeightEndX, "TargetHeightEndX", 0);
            ser.SerializeInt(ref TargetHeightEndY, "TargetHeightEndY", 0);

            ser.SerializeInt(ref TargetSccl, "TargetSccl", 1);

            // A missing Comments value falls back to string.Empty rather than null.
            ser.SerializeString(ref Comments, "Comments", string.Empty);

            // The image is stored as base64 PNG text; on loading the text is turned back into a
            // bitmap after the string is read.
            if (ser.IsSaving() && TargetImage != null)
            {
                // Serialize as string
                using (MemoryStream m = new MemoryStream())
                {
                    // PNG is lossless, so the saved pixels are not altered by compression.
                    TargetImage.Save(m, ImageFormat.Png);
                    // GetBuffer returns the whole internal buffer, which may be longer than the
                    // written PNG data.
                    _targetImageBase64 = Convert.ToBase64String(m.GetBuffer());
                }
            }

            // TargetImage
            ser.SerializeString(ref _targetImageBase64, "TargetImageBase64", "");

            // Runs after SerializeString so the field holds the loaded text; an empty or null
            // string leaves TargetImage as it was.
            if (ser.IsLoading() && !string.IsNullOrEmpty(_targetImageBase64))
            {
                using (MemoryStream m = new MemoryStream(Convert.FromBase64String(_targetImageBase64)))
                {
                    m.Position = 0;
                    using (Image img = Image.FromStream(m))
                    {
                        // Copying into a new Bitmap lets the image stay usable after the stream
                        // and the decoded image are disposed.
                        TargetImage = new Bitmap(img);
                    }
                }
            }
        }

        /// <summary>
        /// Converts pixel distance to metres with Sample2Meter; for example 0.05 m per sample over
        /// 200 pixels gives 10 m.
        /// </summary>
        private double CalculateActualPixelDistance(Point start, Point end, int imageWidth, bool height = false)
        {
            // The same factor scales both axes; for example pixels (0, 0) to (30, 40) with
            // Sample2Meter 0.1 become (0, 0) and (3, 4), a length of 5 m.
            System.Windows.Point startPoint = new System.Windows.Point(Sample2Meter * start.X, Sample2Meter * start.Y);
            System.Windows.Point endPoint = new System.Windows.Point(Sample2Meter * end.X, Sample2Meter * end.Y);

            // Length w. Pythagoras in Meters
            double length = System.Windows.Point.Subtract(endPoint, startPoint).Length;

            // Height is scaled from the measured length by altitude over the distance to the image
            // centre line of the point farther from it; for example a 2 m length, 10 m altitude
            // and 20 m to that point gives 1 m.
            if (height == true)
            {
                // The centre line sits at half the image width in metres; for example 1000 pixels
                // at 0.05 m per sample puts it at 25 m.
                double halfWidth = Sample2Meter * imageWidth * 0.5;
                System.Windows.Point centrePoint = new System.Windows.Point(halfWidth, 0);
                System.Windows.Point heightPoint = new System.Windows.Point(halfWidth, Altitude_m);

                // Both points share X, so this distance is the absolute value of Altitude_m.
                double dToHeight = System.Windows.Point.Subtract(centrePoint, heightPoint).Length;
                double dCentreDistance = Math.Abs(startPoint.X - centrePoint.X);
                // Picks whichever end lies farther across from the centre line; on a tie the start
                // point is used.
                System.Windows.Point heightTargeter = (Math.Abs(endPoint.X - centrePoint.X) > dCentreDistance) ? endPoint : startPoint;
                double dCentreDistTarget = Math.Abs(heightTargeter.X - centrePoint.X);

                // When both points lie on the centre line the divisor is zero.
                return length * dToHeight / dCentreDistTarget;
            }
            // Without the height flag the result is the plain straight-line distance in metres.
            return length;
        }
    }
}
