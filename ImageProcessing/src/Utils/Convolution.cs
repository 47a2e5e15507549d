using System.Threading.Tasks;

namespace ImageProcessing.Utils
{
  /// <summary>
  /// Various 1D convolution algorithms
  /// </summary>
  public static class Convolution
  {
    #region 1D convolution

    /// <summary>
    /// 1D convolution in parallel using one for loop
    /// </summary>
    /// <param name="image">Image as float array</param>
    /// <param name="k">1D Kernel</param>
    /// <param name="iWidth">Image width</param>
    /// <param name="iHeight">Image height</param>
    public static float[] c1DParallel(float[] image, double[] k, int iWidth, int iHeight, bool rowMajor = true)
    {
      var convoluted = new float[iWidth * iHeight];
      // The kernel is assumed to have odd length. With an even length the last tap is never used.
      var filterRadius = (k.Length - 1) / 2;

      var outerSize = rowMajor ? iHeight : iWidth;
      var innerSize = rowMajor ? iWidth : iHeight;
      Parallel.For(0, outerSize, (i) =>
      {
        for (int j = 0; j < innerSize; j++)
        {
          // In column-major mode the roles are swapped: i is the column and j walks down the rows.
          var rowSize = rowMajor ? i * iWidth : j * iWidth; //This defines if its both row major and column major
          var convolutedIndex = rowMajor ? rowSize + j : rowSize + i;

          double convolvedPtValue = 0;
          for (int jf = -filterRadius; jf <= filterRadius; jf++)
          {
            var u = j + jf;
            // Indices are mirrored around the edge, repeating the edge sample: -1 maps to 0, and
            // innerSize maps to innerSize-1. The loop repeats until the index is in range, so a
            // kernel wider than the line still folds back inside.
            while (u < 0 || u >= innerSize) //Add reflective boundary condition
            {
              if (u < 0) u = -u - 1;
              if (u >= innerSize) u = innerSize + (innerSize - u) - 1;
            }

            var imageIndex = rowMajor ? rowSize + u : i + u * iWidth;
            // The kernel is indexed in reverse, which makes this a true convolution rather than a
            // correlation.
            convolvedPtValue += image[imageIndex] * k[-jf + filterRadius];
          }

          convoluted[convolutedIndex] = (float)convolvedPtValue;
        }
      });
      return convoluted;
    }

    /// <summary>
    /// 1D convolution in parallel using one for loop
    /// </summary>
    /// <param name="image">Image as byte array</param>
    /// <param name="k">1D Kernel</param>
    /// <param name="iWidth">Image width</param>
    /// <param name="iHeight">Image height</param>
    public static float[] c1DParallel(byte[] image, double[] k, int iWidth, int iHeight, bool rowMajor = true)
    {
      var convoluted = new float[iWidth * iHeight];
      var filterRadius = (k.Length - 1) / 2;

      var outerSize = rowMajor ? iHeight : iWidth;
      var innerSize = rowMajor ? iWidth : iHeight;
      Parallel.For(0, outerSize, (i) =>
      {
        for (int j = 0; j < innerSize; j++)
        {
          var rowSize = rowMajor ? i * iWidth : j * iWidth; //This defines if its both row major and column major
          var convolutedIndex = rowMajor ? rowSize + j : rowSize + i;

          double convolvedPtValue = 0;
          for (int jf = -filterRadius; jf <= filterRadius; jf++)
          {
            var u = j + jf;
            while (u < 0 || u >= innerSize) //Add reflective boundary condition
            {
              if (u < 0) u = -u - 1;
              if (u >= innerSize) u = innerSize + (innerSize - u) - 1;
            }

            var imageIndex = rowMajor ? rowSize + u : i + u * iWidth;
            convolvedPtValue += image[imageIndex] * k[-jf + filterRadius];
          }

          convoluted[convolutedIndex] = (float)convolvedPtValue;
        }
      });
      return convoluted;
    }

    /// <summary>
    /// 1D convolution in sequence using only two for loops. The image will be traversed in row major format
    /// </summary>
    public static float[] c1DSequential(float[] image, double[] k, int iWidth, int iHeight)
    {
      var convoluted = new float[iWidth * iHeight];

      var filterRadius = (k.Length - 1) / 2;
      for (int i = 0; i < iHeight; i++)
      {
        for (int j = 0; j < iWidth; j++)
        {
          var convolutedIndex = i * iWidth + j;


          double convolvedPtValue = 0;
          for (int jf = -filterRadius; jf <= filterRadius; jf++)
          {
            var u = j + jf;
            // The edge is mirrored only once. If the filter radius exceeds the width, the index
            // can still fall out of range.
            if (u < 0) u = -u - 1;
            if (u >= iWidth) u = iWidth + (iWidth - u) - 1;

            convolvedPtValue += image[i * iWidth + u] * k[-jf + filterRadius];
          }

          convoluted[convolutedIndex] = (float)convolvedPtValue;
        }
      }

      return convoluted;
    }

    /// <summary>
    /// Reflective Padding
    /// </summary>
    private static void getReflectionIndex(ref int val, int lLimit, int uLimit)
    {
      if (val < lLimit) val = -val - 1;
      if (val >= uLimit) val = uLimit + (uLimit - val) - 1;
    }

    #endregion 
  }
}
