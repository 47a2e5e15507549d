using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace ImageProcessing.Utils
{
    /// <summary>
    /// A labelled object segmented in an image: its centroid and contour in pixels, and the
    /// principal axes of the contour (EigenVector1 the major axis), from Geometry.PCA. Derived
    /// objects may replace the eigenvalues and bounding box with world values.
    /// </summary>
    public class SegmentationObject2D
    {
        public EVector2D ImageCentroid { get; protected set; }
        public int LabelId { get; protected set; }
        public int ImageWidth { get; protected set; }
        public int ImageHeight { get; protected set; }
        public List<(int iCol, int iRow)> ContourIndices2D { get; protected set; } = new List<(int iCol, int iRow)>();
        public EVector2D EigenVector1 { get; protected set; }
        public EVector2D EigenVector2 { get; protected set; }
        public double EigenValue1 { get; protected set; }
        public double EigenValue2 { get; protected set; }
        public EBoundingBox MinBoundingBox { get; protected set; }

        /// <summary>1 for a line-like object, 0 for a round one: (EigenValue1 - EigenValue2) / EigenValue1.</summary>
        public double Linearity => EigenValue1 == 0 ? 0 : (EigenValue1 - EigenValue2) / EigenValue1;

        public SegmentationObject2D()
        {
        }

        public SegmentationObject2D(EVector2D imageCentroid, int labelId, int imageWidth, int imageHeight, List<(int, int)> contourIndices)
        {
            ImageCentroid = imageCentroid;
            LabelId = labelId;
            ImageWidth = imageWidth;
            ImageHeight = imageHeight;
            ContourIndices2D = contourIndices.Select(c => (c.Item1, c.Item2)).ToList();

            var contour = ContourIndices2D.Select(c => new EVector3D(c.iCol, c.iRow, 0)).ToList();
            var pca = Geometry.PCA(contour);
            EigenVector1 = pca.Item1[0].to2D();
            EigenVector2 = pca.Item1[1].to2D();
            EigenValue1 = pca.Item2[0];
            EigenValue2 = pca.Item2[1];
            MinBoundingBox = new EBoundingBox();
            MinBoundingBox.Add(contour);
        }
    }
}
