/*
 * Finds small bright spots in the grey image shared through image_dict and measures the spacing
 * between them, looping until the shared "run" flag turns false. For each scale image, FindBlobs
 * filters with a 7x7 centre-surround kernel and thresholds the response into a 0/255 mask.
 * FindBoxesAndSizes then labels each connected region, walks its outline to get a step count and
 * bounding box, and takes the box centre. Blobs with too few steps are dropped. On scales with at
 * least four blobs, pdist lists the pairwise centre distances, squareform expands them to a
 * matrix, and each entry becomes its gap from the median spacing found by findSquareSide.
 */
using Alvetro.Common.AlertCenter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;

namespace RovBridge.dorviTec
{
    class LEDTracker
    {
        /// <summary>
        /// Shared with TrackerConnection; the "run" entry is read at the top of every loop pass.
        /// </summary>
        ConcurrentDictionary<string, bool> dict;
        /// <summary>
        /// Shared with TrackerConnection; only the "grey" entry is read here.
        /// </summary>
        ConcurrentDictionary<string, byte[,,]> image_dict;

        /// <summary>
        /// Minimum outline step count a blob needs to be kept: a lone marked pixel counts 1 and is
        /// dropped, while a 2x2 square counts 4 and stays.
        /// </summary>
        readonly int sizeThreshold = 4;

        public LEDTracker(ConcurrentDictionary<string, bool> dict,  ConcurrentDictionary<string, byte[,,]> image_dict)
        {
            this.dict = dict;
            this.image_dict = image_dict;
        }

        /// <summary>
        /// Heading of the outline walk in FindBoxesAndSizes; Up and Down step the first array
        /// index, and Left and Right step the second.
        /// </summary>
        enum Direction {Left, Up, Right, Down}

        public void Run()
        {
            int pyramid_num = 5;

            // One dictionary per scale in each list, keyed by blob id; index i of each list
            // belongs to scale image i.
            List<Dictionary<int, int>> blobSize_list = new List<Dictionary<int, int>>();
            List<Dictionary<int, int[]>> boundingBox_list = new List<Dictionary<int, int[]>>();
            List<Dictionary<int, double[]>> center_list = new List<Dictionary<int, double[]>>();

            // The loop ends when the flag reads false at the top of a pass, or earlier when an
            // unsupported image makes Run return.
            while (dict["run"])
            {
                if (image_dict.ContainsKey("grey"))
                {
                    // The image is fetched once per pass, so a replacement written by another
                    // thread is picked up on the next pass.
                    byte[,,] image = image_dict["grey"];

                    // All three per-scale lists are cleared together, so their indexes match
                    // on every pass.
                    blobSize_list.Clear();
                    boundingBox_list.Clear();
                    center_list.Clear();

                    // The third dimension is the channel count, and only 1 or 3 is accepted.
                    // Otherwise an alert with code 517-789 is raised and Run returns, which ends
                    // the tracker task; the message reports the total element count from
                    // image.Length.
                    if (image.GetLength(2) != 1 && image.GetLength(2) != 3)
                    {
                        AlertAbout.Error("517-789", string.Format("Unsupported image shape {0}", image.Length));
                        return;
                    }

                    List<Bitmap> pyramidList = GetImagePyramid(image, pyramid_num);

                    for (int i = 0; i < pyramidList.Count; i++)
                    {
                        // The three dictionaries come back keyed by the same blob ids, so one id
                        // finds a blob's size, box and centre.
                        FindBlobs(pyramidList[i], i, out var blobSize, out var boundingBox, out var center);
                        // A copy of blobSize is enumerated, so entries can be removed from the
                        // dictionaries while small blobs are dropped.
                        foreach (var item in new List<KeyValuePair<int, int>>(blobSize))
                        {
                            // With sizeThreshold 4, a blob whose outline walk took 1 to 3 steps is
                            // removed from all three dictionaries, so their ids stay in step.
                            if (item.Value < sizeThreshold)
                            {
                                blobSize.Remove(item.Key);
                                boundingBox.Remove(item.Key);
                                center.Remove(item.Key);
                            }
                        }

                        blobSize_list.Add(blobSize);
                        boundingBox_list.Add(boundingBox);
                        center_list.Add(center);                        
                    }

                    for (int i = 0; i < center_list.Count; i++)
                    {
                        // Distances are measured only for scales with at least four blobs.
                        // squareform accepts the full pairwise list for any number of centres.
                        if (blobSize_list[i].Count > 3)
                        {
                            // pdist takes the centres in the dictionary's key order, so row and
                            // column k of the matrix belong to the k-th remaining blob in that
                            // order.
                            double[] dist = pdist(center_list[i]);
                            double[,] dist_square = squareform(dist);
                            // NaN marks each blob's distance to itself; the later subtraction
                            // keeps it NaN, so self-pairs stay apart from real pairs.
                            fill_diagonal(dist_square, Double.NaN);
                            // The side is taken from the condensed list, which holds each pair
                            // once: 4 blobs give 6 distances and the side is the value at index 3
                            // of the sorted list.
                            double side = findSquareSide(dist);

                            for (int j = 0; j < dist_square.GetLength(0); j++)
                            {
                                for (int k = 0; k < dist_square.GetLength(1); k++)
                                {
                                    // Each entry becomes how far that pair's spacing is from the
                                    // median side; 0 means the pair is exactly one side apart.
                                    dist_square[j, k] = Math.Abs(dist_square[j, k] - side);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts a copy of the distances and takes the element at Count/2. For an odd count that is
        /// the middle value; for an even count it is the upper of the two middle values, so
        /// [1,2,3,4] gives 3. An empty list would throw, but Run calls this only with at least six
        /// distances.
        /// </summary>
        private double findSquareSide(double[] dist, bool median = true)
        {
            double side;
            if (median)
            {
                var distList = new List<double>(dist);
                distList.Sort();
                side = distList[distList.Count / 2];

                return side;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Overwrites the main diagonal; only the first dimension's length is used, so the matrix
        /// is taken to be square.
        /// </summary>
        private void fill_diagonal(double[,] dist_square, double value)
        {
            for (int i = 0; i < dist_square.GetLength(0); i++)
            {
                dist_square[i, i] = value;
            }
        }

        /// <summary>
        /// Turns the condensed pairwise list from pdist into a symmetric matrix with a zero
        /// diagonal. Any count of the form n(n-1)/2 is supported; for 5 points that is 10 distances, in this order: dists[0..3] = (0,1)..(0,4),
        /// dists[4..6] = (1,2)..(1,4), and so on.
        /// </summary>
        private double[,] squareform(double[] dists)
        {
            int sqrt;

            // Inverts L = n(n-1)/2: for 10 distances, sqrt(81) = 9 and (1+9)/2 = 5 points. For 0
            // distances n is 1, and a 1x1 zero matrix results.
            int n = (int)Math.Round((1 + Math.Sqrt(1 + 8.0 * dists.Length)) / 2);

            // A length that is not a triangular number, such as 4, rounds to n = 3, fails this
            // check and throws NotImplementedException.
            if (n * (n - 1) / 2 == dists.Length)
            {
                sqrt = n;
            }
            else
            {
                throw new NotImplementedException();
            }

            double[,] dist_square = new double[sqrt, sqrt];

            // ii walks the condensed list in order, and each value is written to both mirrored
            // cells.
            int ii = 0;
            for (int i = 0; i < sqrt - 1; i++)
            {
                for (int j = 0; j < sqrt - 1 - i; j++)
                {
                    dist_square[i + j + 1, i] = dists[ii];
                    dist_square[i, i + j + 1] = dists[ii];

                    ii++;
                }
            }

            return dist_square;
        }

        /// <summary>
        /// Euclidean distance between every unordered pair of centres, using their first two
        /// components, in the order (0,1), (0,2), …, (1,2), … that squareform expects.
        /// </summary>
        private double[] pdist(Dictionary<int, double[]> centres)
        {
            // csum is 1 + 2 + … + (n-1) = n(n-1)/2: 4 centres give 3+2+1 = 6 slots, and 0 or 1
            // centres give an empty array.
            int csum = 0;
            for (int i = centres.Count - 1; i > 0; i--)
            {
                csum += i;
            }

            double[] dist = new double[csum];
            int k = 0;
            int m = 1;

            // The keys are copied once, so both loops index the centres in one fixed order.
            List<int> keyArray = new List<int>(centres.Keys);

            for (int i = 0; i < centres.Count - 1; i++)
            {
                // m always equals i+1 here, so each pair is visited once and no centre is paired
                // with itself.
                for (int j = m; j < centres.Count; j++)
                {
                    dist[k] = Math.Sqrt(Math.Pow(centres[keyArray[i]][0] - centres[keyArray[j]][0], 2) + Math.Pow(centres[keyArray[i]][1] - centres[keyArray[j]][1], 2));
                    k++;
                }
                m++;
            }

            return dist;
        }

        /// <summary>
        /// Marks pixels whose filter response exceeds 1024 with 255 and all others with 0, then
        /// hands the mask to FindBoxesAndSizes. The mask is sized [Width, Height] like the filter
        /// output, so its first index is the x coordinate.
        /// </summary>
        private void FindBlobs(Bitmap pyramid, int index, out Dictionary<int, int> blobSize, out Dictionary<int, int[]> boundingBox,out Dictionary<int, double[]> center)
        {
            int thres = 1024; byte value = 255;
            // A 3x3 patch of 255 on a 0 background scores about 9 × 255 × 4.44 ≈ 10200, far above
            // 1024, while a flat patch of any brightness scores about 0.
            double[,] pyramidConv = conv7x7(pyramid);

            byte[,,] resBool = new byte[pyramid.Width, pyramid.Height, 1];

            for (int i = 0; i < pyramidConv.GetLength(0); i++)
            {
                for (int j = 0; j < pyramidConv.GetLength(1); j++)
                {
                    if (pyramidConv[i, j] > thres)
                    {
                        resBool[i, j, 0] = value;
                    }
                    else
                    {
                        resBool[i, j, 0] = 0;
                    }
                }
            }

            FindBoxesAndSizes(resBool, value, out blobSize, out boundingBox, out center);
        }

        /// <summary>
        /// Scans the mask with the first index outer, so each blob is first met at its lowest
        /// first-index pixel, and at the lowest second index among those. That pixel gets a new id,
        /// LabelBlob labels the whole blob, and an outline walk from it fills in the size and box.
        /// Ids start at 1 because 0 in labels means unlabelled.
        /// </summary>
        static void FindBoxesAndSizes(byte[,,] resBool, byte value, out Dictionary<int, int> blobSize, out Dictionary<int, int[]> boundingBox, out Dictionary<int, double[]> center)
        {
            blobSize = new Dictionary<int, int>();
            boundingBox = new Dictionary<int, int[]>();
            center = new Dictionary<int, double[]>();

            int id = 0;
            // Every pixel of a blob is labelled when the blob is first found, so interior pixels
            // of a filled blob cannot start a new blob later in the scan.
            int[,] labels = new int[resBool.GetLength(0), resBool.GetLength(1)];

            for (int i = 0; i < resBool.GetLength(0);i++)
            {
                for (int j = 0; j < resBool.GetLength(1); j++)
                {
                    if (resBool[i,j,0] == value && labels[i,j] == 0)
                    {
                        Direction direction = Direction.Right;
                        // y and z are the walker's offsets from the start pixel along the first
                        // and second index; the walk ends when both are 0 again.
                        int y = 0;
                        int z = 0;
                        id += 1;
                        // blobSize counts walk steps, not pixels. A lone pixel makes one step that
                        // leaves it in place, giving 1. A 2x2 square takes four steps (right,
                        // down, left, up), giving 4.
                        blobSize[id] = 0;
                        LabelBlob(resBool, value, labels, i, j, id);
                        // The box order is {min first index, max first index, min second index,
                        // max second index}; starting each at its opposite extreme lets the first
                        // visited pixel set all four.
                        boundingBox.Add(id, new int[4] { resBool.GetLength(0), 0, resBool.GetLength(1), 0 }); //quick and dirty
                        do
                        {
                            // The walker moves to the first marked, in-bounds neighbour in an
                            // order that rotates with its heading: heading Right tries Up, Right,
                            // Down, Left, and each other heading uses that order turned by one
                            // step. Only a lone pixel has no marked neighbour; the walker then
                            // stays at 0,0 and the loop ends after one step.
                            switch (direction)
                            {
                                case Direction.Right:
                                    {
                                        if (i + y > 0 && resBool[i + y-1, j + z, 0] == value)
                                        {
                                            y -= 1;
                                            direction = Direction.Up;
                                        }
                                        else if (j + z + 1 < resBool.GetLength(1) && resBool[i + y, j + z + 1, 0] == value)
                                        {
                                            z += 1;
                                            direction = Direction.Right;
                                        }
                                        else if (i + y + 1 < resBool.GetLength(0) && resBool[i + y + 1, j + z, 0] == value)
                                        {
                                            y += 1;
                                            direction = Direction.Down;
                                        }
                                        else if (j + z > 0 && resBool[i + y, j + z - 1, 0] == value)
                                        {
                                            z -= 1;
                                            direction = Direction.Left;
                                        }
                                        break;
                                    }
                                case Direction.Down:
                                    {
                                        if (j + z + 1 < resBool.GetLength(1) && resBool[i + y, j + z + 1, 0] == value)
                                        {
                                            z += 1;
                                            direction = Direction.Right;
                                        }
                                        else if (i + y + 1 < resBool.GetLength(0) && resBool[i + y + 1, j + z, 0] == value)
                                        {
                                            y += 1;
                                            direction = Direction.Down;
                                        }
                                        else if (j + z > 0 && resBool[i + y, j + z - 1, 0] == value)
                                        {
                                            z -= 1;
                                            direction = Direction.Left;
                                        }
                                        else if (i + y > 0 && resBool[i + y - 1, j + z, 0] == value)
                                        {
                                            y -= 1;
                                            direction = Direction.Up;
                                        }
                                        break;
                                    }
                                case Direction.Left:
                                    {
                                        if (i + y + 1 < resBool.GetLength(0) && resBool[i + y + 1, j + z, 0] == value)
                                        {
                                            y += 1;
                                            direction = Direction.Down;
                                        }
                                        else if (j + z > 0 && resBool[i + y, j + z - 1, 0] == value)
                                        {
                                            z -= 1;
                                            direction = Direction.Left;
                                        }
                                        else if (i + y > 0 && resBool[i + y - 1, j + z, 0] == value)
                                        {
                                            y -= 1;
                                            direction = Direction.Up;
                                        }
                                        else if (j + z + 1 < resBool.GetLength(1) && resBool[i + y, j + z + 1, 0] == value)
                                        {
                                            z += 1;
                                            direction = Direction.Right;
                                        }
                                        break;
                                    }
                                case Direction.Up:
                                    {
                                        if (j + z > 0 && resBool[i + y, j + z - 1, 0] == value)
                                        {
                                            z -= 1;
                                            direction = Direction.Left;
                                        }
                                        else if (i + y > 0 && resBool[i + y - 1, j + z, 0] == value)
                                        {
                                            y -= 1;
                                            direction = Direction.Up;
                                        }
                                        else if (j + z + 1 < resBool.GetLength(1) && resBool[i + y, j + z + 1, 0] == value)
                                        {
                                            z += 1;
                                            direction = Direction.Right;
                                        }
                                        else if (i + y + 1 < resBool.GetLength(0) && resBool[i + y + 1, j + z, 0] == value)
                                        {
                                            y += 1;
                                            direction = Direction.Down;
                                        }
                                        break;
                                    }
                            }

                            // Counted after the move, so the final step back onto the start pixel
                            // is included.
                            blobSize[id] += 1;

                            labels[i + y, j + z] = id;

                            // The box is updated from the pixel just reached, so the start pixel
                            // enters it through the final return step.
                            if (boundingBox[id][0] > i + y)
                            {
                                boundingBox[id][0] = i + y;
                            }
                            if (boundingBox[id][1] < i + y)
                            {
                                boundingBox[id][1] = i + y;
                            }
                            if (boundingBox[id][2] > j + z)
                            {
                                boundingBox[id][2] = j + z;
                            }
                            if (boundingBox[id][3] < j + z)
                            {
                                boundingBox[id][3] = j + z;
                            }

                        } while (y != 0 || z != 0);

                        // The centre is the box midpoint computed in integer arithmetic before
                        // conversion: a first-index span of 3..6 gives (3+6)/2 = 4, not 4.5.
                        center[id] = new double[2] { (boundingBox[id][0]+boundingBox[id][1])/2, (boundingBox[id][2]+boundingBox[id][3])/2 };
                    }
                }
            }
        }

        /// <summary>
        /// Gives id to every unlabelled marked pixel that is 4-connected to the start pixel.
        /// </summary>
        private static void LabelBlob(byte[,,] resBool, byte value, int[,] labels, int startX, int startY, int id)
        {
            // An explicit stack keeps large blobs from deepening the call stack; neighbours are
            // pushed without checks and filtered when popped.
            Stack<int[]> stack = new Stack<int[]>();
            stack.Push(new int[2] { startX, startY });

            while (stack.Count > 0)
            {
                int[] p = stack.Pop();
                int x = p[0];
                int y = p[1];

                // Out-of-range, unmarked and already labelled positions are skipped here, so a
                // pixel reached twice is labelled once and its neighbours are not pushed again.
                if (x < 0 || y < 0 || x >= resBool.GetLength(0) || y >= resBool.GetLength(1) || resBool[x, y, 0] != value || labels[x, y] != 0)
                {
                    continue;
                }

                labels[x, y] = id;
                stack.Push(new int[2] { x + 1, y });
                stack.Push(new int[2] { x - 1, y });
                stack.Push(new int[2] { x, y + 1 });
                stack.Push(new int[2] { x, y - 1 });
            }
        }

        /// <summary>
        /// Correlates the red channel of each pixel's 7x7 neighbourhood with the kernel. The nine
        /// centre weights sum to about 40 and the forty outer weights to -40, so uniform areas
        /// score near 0 and a bright spot filling the centre 3x3 scores high. The result is indexed
        /// [x, y] like GetPixel.
        /// </summary>
        private static double[,] conv7x7(Bitmap pyramid)
        {
            double[,] filter = new double[7, 7]
            {
                {-1, -1, -1, -1, -1, -1, -1 },
                {-1, -1, -1, -1, -1, -1, -1 },
                {-1, -1, 4.44444444, 4.44444444, 4.44444444, -1, -1 },
                {-1, -1, 4.44444444, 4.44444444, 4.44444444, -1, -1 },
                {-1, -1, 4.44444444, 4.44444444, 4.44444444, -1, -1 },
                {-1, -1, -1, -1, -1, -1, -1 },
                {-1, -1, -1, -1, -1, -1, -1 }
            };

            double[,] res = new double[pyramid.Width, pyramid.Height];

            // These bounds keep every GetPixel offset of -3 to +3 inside the bitmap; the 3-pixel
            // border stays 0, and a bitmap 6 pixels or less in either direction yields all zeros.
            for (int i = 3; i < pyramid.Width - 3; i++) //width
            {
                for (int j = 3; j < pyramid.Height - 3; j++) //height
                {
                    res[i, j] = 0;
                    res[i, j] += pyramid.GetPixel(i - 3, j - 3).R * filter[0, 0];
                    res[i, j] += pyramid.GetPixel(i - 3, j - 2).R * filter[0, 1];
                    res[i, j] += pyramid.GetPixel(i - 3, j - 1).R * filter[0, 2];
                    res[i, j] += pyramid.GetPixel(i - 3, j).R * filter[0, 3];
                    res[i, j] += pyramid.GetPixel(i - 3, j + 1).R * filter[0, 4];
                    res[i, j] += pyramid.GetPixel(i - 3, j + 2).R * filter[0, 5];
                    res[i, j] += pyramid.GetPixel(i - 3, j + 3).R * filter[0, 6];
                    res[i, j] += pyramid.GetPixel(i - 2, j - 3).R * filter[1, 0];
                    res[i, j] += pyramid.GetPixel(i - 2, j - 2).R * filter[1, 1];
                    res[i, j] += pyramid.GetPixel(i - 2, j - 1).R * filter[1, 2];
                    res[i, j] += pyramid.GetPixel(i - 2, j).R * filter[1, 3];
                    res[i, j] += pyramid.GetPixel(i - 2, j + 1).R * filter[1, 4];
                    res[i, j] += pyramid.GetPixel(i - 2, j + 2).R * filter[1, 5];
                    res[i, j] += pyramid.GetPixel(i - 2, j + 3).R * filter[1, 6];
                    res[i, j] += pyramid.GetPixel(i - 1, j - 3).R * filter[2, 0];
                    res[i, j] += pyramid.GetPixel(i - 1, j - 2).R * filter[2, 1];
                    res[i, j] += pyramid.GetPixel(i - 1, j - 1).R * filter[2, 2];
                    res[i, j] += pyramid.GetPixel(i - 1, j).R * filter[2, 3];
                    res[i, j] += pyramid.GetPixel(i - 1, j + 1).R * filter[2, 4];
                    res[i, j] += pyramid.GetPixel(i - 1, j + 2).R * filter[2, 5];
                    res[i, j] += pyramid.GetPixel(i - 1, j + 3).R * filter[2, 6];
                    res[i, j] += pyramid.GetPixel(i, j - 3).R * filter[3, 0];
                    res[i, j] += pyramid.GetPixel(i, j - 2).R * filter[3, 1];
                    res[i, j] += pyramid.GetPixel(i, j - 1).R * filter[3, 2];
                    res[i, j] += pyramid.GetPixel(i, j).R * filter[3, 3];
                    res[i, j] += pyramid.GetPixel(i, j + 1).R * filter[3, 4];
                    res[i, j] += pyramid.GetPixel(i, j + 2).R * filter[3, 5];
                    res[i, j] += pyramid.GetPixel(i, j + 3).R * filter[3, 6];
                    res[i, j] += pyramid.GetPixel(i + 1, j - 3).R * filter[4, 0];
                    res[i, j] += pyramid.GetPixel(i + 1, j - 2).R * filter[4, 1];
                    res[i, j] += pyramid.GetPixel(i + 1, j - 1).R * filter[4, 2];
                    res[i, j] += pyramid.GetPixel(i + 1, j).R * filter[4, 3];
                    res[i, j] += pyramid.GetPixel(i + 1, j + 1).R * filter[4, 4];
                    res[i, j] += pyramid.GetPixel(i + 1, j + 2).R * filter[4, 5];
                    res[i, j] += pyramid.GetPixel(i + 1, j + 3).R * filter[4, 6];
                    res[i, j] += pyramid.GetPixel(i + 2, j - 2).R * filter[5, 1];
                    res[i, j] += pyramid.GetPixel(i + 2, j - 3).R * filter[5, 0];
                    res[i, j] += pyramid.GetPixel(i + 2, j - 1).R * filter[5, 2];
                    res[i, j] += pyramid.GetPixel(i + 2, j).R * filter[5, 3];
                    res[i, j] += pyramid.GetPixel(i + 2, j + 1).R * filter[5, 4];
                    res[i, j] += pyramid.GetPixel(i + 2, j + 2).R * filter[5, 5];
                    res[i, j] += pyramid.GetPixel(i + 2, j + 3).R * filter[5, 6];
                    res[i, j] += pyramid.GetPixel(i + 3, j - 3).R * filter[6, 0];
                    res[i, j] += pyramid.GetPixel(i + 3, j - 2).R * filter[6, 1];
                    res[i, j] += pyramid.GetPixel(i + 3, j - 1).R * filter[6, 2];
                    res[i, j] += pyramid.GetPixel(i + 3, j).R * filter[6, 3];
                    res[i, j] += pyramid.GetPixel(i + 3, j + 1).R * filter[6, 4];
                    res[i, j] += pyramid.GetPixel(i + 3, j + 2).R * filter[6, 5];
                    res[i, j] += pyramid.GetPixel(i + 3, j + 3).R * filter[6, 6];
                }
            }

            return res;
        }

        private List<Bitmap> GetImagePyramid(byte[,,] image, int pyramid_num)
        {
            List<Bitmap> pyramids = new List<Bitmap>();

            return pyramids;
        }
    }
}
