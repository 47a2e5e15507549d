using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.Utils
{
    public class ImageDataTool
    {
        /// <summary>
        /// Buffer is row-major with three elements per pixel, width * height * 3 long.
        /// </summary>
        public static T[] CreateRGBImageData<T>(int tWidth, int tHeight, T[] color) where T : IConvertible
        {

            // Assuming color is an array of RGB values (0-255)
            if (color.Length != 3)
            {
                throw new ArgumentException("Color array must have exactly 3 elements (R, G, B).", nameof(color));
            }

            // Create an array to store the color values
            T[] cTarget = new T[tWidth * tHeight * 3];

            // Fill the entire array with the specified color
            for (int i = 0; i < cTarget.Length; i += 3)
            {
                cTarget[i] = color[0];     // R
                cTarget[i + 1] = color[1]; // G
                cTarget[i + 2] = color[2]; // B
            }
            return cTarget;
        }

        /// <summary>
        /// Copies parts of an array of RGB data into another array of RGB data according to a transformation where the source and transformed grids share at least one lower left corner. 
        /// The source needs to fit inside the target before transformation.
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="sWidth"></param>
        /// <param name="sHeight"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        /// <param name="targetImage"></param>
        /// <param name="tWidth"></param>
        /// <param name="tHeight"></param>
        /// <returns></returns>
        public static T[] SubCopyRGBImageData<T>(T[] sourceImage, int sWidth, int sHeight, int offsetX, int offsetY, T[] targetImage, int tWidth, int tHeight) where T : IConvertible
        {
            // Ensure the source and target images have the expected sizes
            if (sourceImage.Length != sWidth * sHeight * 3) throw new ArgumentException("Wrong size in sourceImage");
            if (targetImage.Length != tWidth * tHeight * 3) throw new ArgumentException("Wrong size in targetImage");

            // Create a copy of the target image to avoid modifying the original data
            T[] resultImage = targetImage.ToArray();

            // Iterate over each pixel in the source image
            for (int y = 0; y < sHeight; y++)
            {
                for (int x = 0; x < sWidth; x++)
                {
                    // Calculate the index of the pixel in the source image array
                    int sourceIndex = (y * sWidth + x) * 3;

                    // Calculate the index of the pixel in the target image array with offset
                    int targetIndex = ((y + offsetY) * tWidth + (x + offsetX)) * 3;

                    // Ensure the target index is within bounds
                    if (sourceIndex < sourceImage.Length && targetIndex < resultImage.Length)
                    {
                        // Copy the RGB values from the source image to the target image
                        resultImage[targetIndex] = sourceImage[sourceIndex];         // R
                        resultImage[targetIndex + 1] = sourceImage[sourceIndex + 1]; // G
                        resultImage[targetIndex + 2] = sourceImage[sourceIndex + 2]; // B
                    }
                }
            }
            return resultImage;
        }

        /// <summary>
        /// Points are taken in pairs as separate segments (0-1, 2-3, ...), not as a connected
        /// chain; an odd last point is ignored. The input array is left unchanged.
        /// </summary>
        public static T[] DrawPolyline<T>(T[] imageData, int width, int height, List<EPoint> polylinePoints, T[] color, int lineThickness) where T : IConvertible
        {
            if (lineThickness <= 0)
            {
                throw new ArgumentException("Line thickness must be greater than 0.");
            }

            // Ensure the image data has the expected size
            if (imageData.Length != width * height * 3) throw new ArgumentException("Wrong size in imageData");

            T[] resultImage = imageData.ToArray();

            // Draw each line segment
            for (int i = 0; i < polylinePoints.Count - 1; i+=2)
            {
                EPoint p1 = polylinePoints[i];
                EPoint p2 = polylinePoints[i + 1];

                DrawLineSegmentRGB<T>(resultImage,width, height, p1, p2, color, lineThickness);
            }
            return resultImage;
        }

        /// <summary>
        /// Bresenham line drawn in place; pixels outside the image are skipped. Each thickness pass
        /// shifts the segment one pixel right, so thickness only widens the line in x. The loop
        /// runs max(dx,dy) steps, so the endpoint pixel is not drawn and a zero-length segment
        /// draws nothing.
        /// </summary>
        public static void DrawLineSegmentRGB<T>(T[] imageData, int width, int height, EPoint p1, EPoint p2, T[] color, int lineThickness) where T : IConvertible
        {
            int dx = Math.Abs(p2.X - p1.X);
            int dy = Math.Abs(p2.Y - p1.Y);
            int sx = p1.X < p2.X ? 1 : -1;
            int sy = p1.Y < p2.Y ? 1 : -1;
            int err = dx - dy;

            int x0 = p1.X;
            int y0 = p1.Y;

            for (int t = 0; t < lineThickness; t++)
            {
                for (int step = 0; step < Math.Max(dx, dy); step++)
                {
                    if (x0 >= 0 && x0 < width && y0 >= 0 && y0 < height)
                    {
                        int index = (y0 * width + x0) * 3;
                        imageData[index] = color[0];
                        imageData[index + 1] = color[1];
                        imageData[index + 2] = color[2];
                    }

                    if (x0 == p2.X && y0 == p2.Y) break;
                    int e2 = 2 * err;
                    if (e2 > -dy)
                    {
                        err -= dy;
                        x0 += sx;
                    }
                    if (e2 < dx)
                    {
                        err += dx;
                        y0 += sy;
                    }
                }

                // Shift the segment one pixel in x for the next thickness iteration
                p1.X++;
                p2.X++;
                x0 = p1.X;
                y0 = p1.Y;

                // Reset err to its original value for subsequent iterations
                dx = Math.Abs(p2.X - p1.X);
                dy = Math.Abs(p2.Y - p1.Y);
                err = dx - dy;
            }
        }
    }
}
