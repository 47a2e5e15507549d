/*
 * Loads georeferenced pictures with their world-file placement and fills a screen raster with
 * their colours. The constructor gathers file paths and queues a loading command. That command
 * reads each picture's placement, converts it from metres to centimetres, loads the bitmap,
 * numbers the accepted pictures and then builds a fine and a coarse grid index keyed by each
 * picture's corner. getListPicColor picks candidate pictures from those grids, maps every raster
 * pixel into picture pixel coordinates and passes the matches to GetPictureColor, which reads the
 * colours one picture at a time. SetInUse narrows the working list to the pictures ticked in the
 * window from onShowPictureInformation, renumbers them and rebuilds both grids.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.BasicStructure;
using Color = Alvetro.Common.MGeometry.EColor;

namespace NaviModel
{
    class GeoTiffSeries
    {

        /// <summary>
        /// m_TempListofGeoTiffInformation is the working list whose positions match PictureID and
        /// which lookups index. m_ListofGeoTiffInformation holds every loaded picture in the order
        /// shown in the selection window. After loading, both refer to the same list; SetInUse
        /// makes the working list a subset.
        /// </summary>
        public List<GeoTiffInfomation> m_TempListofGeoTiffInformation = new List<GeoTiffInfomation>();
        public List<GeoTiffInfomation> m_ListofGeoTiffInformation = new List<GeoTiffInfomation>();
        /// <summary>
        /// Both constants are grid cell sizes in centimetres that coordinates are divided by. 60000
        /// cm gives 600 m cells, and 3e9 cm gives cells so large that most data falls into a single
        /// cell.
        /// </summary>
        const double m_quadMapInvCellSizeHighResolution = 60000;
        const double m_quadMapInvCellSizeLowResolution = 3e9;

        /// <summary>
        /// Both grids stay null until loading finishes, and getListPicColor uses a null low grid to
        /// tell that nothing is ready.
        /// </summary>
        QuadMap<List<int[]>> m_quadMap_Low;   // This Quadmap is used for the high resolution of pictures if possible. If not it uses the low resolution
        QuadMap<List<int[]>> m_quadMap_High;  // This Quadmap is to draw seasiced pictures
        public Alvetro.Utils.ListSelectWindow lsw;
        /// <summary>
        /// Set to true only after both lists and both grids have been assigned.
        /// </summary>
        public bool fisishedLoading = false;

        /// <summary>
        /// When folderPath is non-empty, its recursive file list is used and paths is ignored.
        /// Explicit paths are only used when folderPath is "", in which case paths must be
        /// non-null. If both are empty, nothing is loaded.
        /// </summary>
        public GeoTiffSeries(string folderPath, List<string> paths)
        {
            // Finding picture file paths
            var picturePaths = getPictureList(folderPath);
            if (picturePaths == null && paths.Count > 0)
            {
                picturePaths = paths;
            }
            GetGeoTiffInformation(picturePaths);
        }

        /// <summary>
        /// Loads and imports pictures, from a list of picture file names.
        /// </summary>
        /// <param name="picturePaths"></param>
        void GetGeoTiffInformation(List<string> picturePaths)
        {
            var TempGeoList = new List<GeoTiffInfomation>();
            List<Alvetro.Utils.EBitmap> imageDatas = new List<Alvetro.Utils.EBitmap>();

            int pictureID = 0;
            // A null list (empty folderPath and no paths) returns before any command is queued.
            if (picturePaths == null)
            {
                return;
            }
            int pictures = picturePaths.Count;
            // Loading runs inside a command added to CmdManager, so the constructor returns after
            // queueing it. The lists and grids are filled only when the command body runs, which
            // callers can detect through fisishedLoading.
            GlobalSingleton.CmdManager.Add("Loading georeferenced images", new Alvetro.Utils.simpleCommand((object o, Alvetro.Common.MGeometry.progressCallback callback) =>
            {
                for (int i = 0; i < pictures; i++)
                {
                    // For every picture load world file and picture
                    callback.Invoke((double)i / pictures, i.ToString() + "/" + pictures.ToString() + " images loaded");
                    // A picture that fails at any step below is not added and does not consume a
                    // PictureID.
                    GeoTiffInfomation geoTiffInfomation = new GeoTiffInfomation();
                    geoTiffInfomation.PictureName = picturePaths[i];
                    string pictureWorldFile = picturePaths[i];
                    // Names shorter than two characters are skipped entirely.
                    if (pictureWorldFile.Length - 2 >= 0)
                    {
                        // Generate wordfile name
                        pictureWorldFile = pictureWorldFile.Substring(0, pictureWorldFile.Length - 2) + pictureWorldFile[pictureWorldFile.Length - 1].ToString() + "w";

                        double[] readArray = new double[6];
                        //Load world-file
                        if (NMGeoTif.readWorldReference(picturePaths[i], out var x1, out var x2, out var x3, out var y1, out var y2, out var y3))
                        {
                            readArray[0] = x1; //this values must be in meter
                            readArray[1] = x2;
                            readArray[2] = x3;
                            readArray[3] = y1;
                            readArray[4] = y2;
                            readArray[5] = y3;

                        #region Process raw data
                            // Top vector
                            EVector2D tempTopVector = new EVector2D(readArray[2] * 100, readArray[3] * 100);
                            geoTiffInfomation.TopVector = tempTopVector;
                            // Bottom vector
                            EVector2D tempBottomVector = new EVector2D(readArray[0] * 100, readArray[1] * 100);
                            geoTiffInfomation.BottomVector = tempBottomVector;
                            // Position on top left corner
                            EVector2D tempPosition = new EVector2D(readArray[4] * 100, readArray[5] * 100);
                            // Subtracting half of each step moves the reference point back half a
                            // pixel in both directions. Example: reference (100000, 200000) cm
                            // with Bottom (5,0) and Top (0,-5) gives Position (99997.5, 200002.5).
                            geoTiffInfomation.Position = tempPosition -
                                                         geoTiffInfomation.BottomVector * 0.5 -
                                                         geoTiffInfomation.TopVector * 0.5;
                            #endregion

                            // Saving time
                            if (geoTiffInfomation.BottomVector.len() > 0) geoTiffInfomation.invBottomVectorLenSqr = 1.0 / geoTiffInfomation.BottomVector.SquaredLength;
                            else geoTiffInfomation.invBottomVectorLenSqr = double.MaxValue;
                            // Storing 1/|v|² lets the per-pixel projections in getListPicColor
                            // multiply instead of divide. A zero-length vector gets MaxValue
                            // instead of a division by zero.
                            if (geoTiffInfomation.TopVector.len() > 0) geoTiffInfomation.invTopVectorLenSqr = 1.0 / geoTiffInfomation.TopVector.SquaredLength;
                            else geoTiffInfomation.invTopVectorLenSqr = double.MaxValue;

                            // Saving for cropping in later version.
                            geoTiffInfomation.PixelArea = Math.Abs(geoTiffInfomation.BottomVector.x * geoTiffInfomation.TopVector.y
                                                                    - geoTiffInfomation.BottomVector.y * geoTiffInfomation.TopVector.x);

                            geoTiffInfomation.InUse = true;


                            //loading picture to bitmap
                            Alvetro.Utils.EBitmap b;
                            // createBitmap throwing ArgumentException skips this picture, and the
                            // remaining files still load.
                            try
                            {
                                b = Alvetro.Utils.EBitmap.createBitmap(geoTiffInfomation.PictureName);
                            }
                            catch (ArgumentException ex)
                            {
                                // An unreadable image is skipped and the remaining files still load.
                                continue;
                            }
                            // The pixel counts stored here bound the picture coordinates that
                            // getListPicColor accepts.
                            if (b != null)
                            {
                                System.Windows.Point ApictureDrawinPosition = new System.Windows.Point(geoTiffInfomation.Position.x, geoTiffInfomation.Position.y);
                                geoTiffInfomation.imageHightPixelNumber = b.Height;
                                geoTiffInfomation.imageWidthPixelNumber = b.Width;

                                var jpegPosition = geoTiffInfomation.Position
                                                   + geoTiffInfomation.BottomVector * b.Width
                                                   + geoTiffInfomation.TopVector * b.Height;

                                var corner =
                                    geoTiffInfomation.BottomVector * b.Width + geoTiffInfomation.TopVector * b.Height;

                                System.Windows.Point jpegPositionP = new System.Windows.Point(jpegPosition.x, jpegPosition.y);

                                geoTiffInfomation.imageData = b;
                                // IDs are only handed out to pictures that are actually added, so
                                // PictureID equals the index in TempGeoList. Lookups rely on this
                                // because they index the working list with the ID.
                                geoTiffInfomation.PictureID = pictureID;
                                pictureID++;
                                TempGeoList.Add(geoTiffInfomation);
                            }
                        }
                    }
                }
                // The lists are assigned before the grids. Each grid is built fully in a local
                // variable before being assigned, so a non-null m_quadMap_Low always comes with
                // complete lists.
                m_TempListofGeoTiffInformation = TempGeoList;
                m_ListofGeoTiffInformation = TempGeoList;

                QuadMap<List<int[]>> m_quadMap_Low_temp = new QuadMap<List<int[]>>(null);
                SetupQuadmapFromPicturePositionLow(TempGeoList, m_quadMap_Low_temp, m_quadMapInvCellSizeLowResolution);
                m_quadMap_Low = m_quadMap_Low_temp;

                QuadMap<List<int[]>> m_quadMap_High_temp = new QuadMap<List<int[]>>(null);
                SetupQuadmapFromPicturePositionLow(TempGeoList, m_quadMap_High_temp, m_quadMapInvCellSizeHighResolution);
                m_quadMap_High = m_quadMap_High_temp;

                // save 
                fisishedLoading = true;
            }
            ));

        }


        /// <summary>
        /// Converts centimetre coordinates to a cell by dividing by the cell size and truncating.
        /// Truncation toward zero puts everything from −59999 to 59999 into cell 0 of the fine
        /// grid. An unset cell yields an empty list, so callers can test Count.
        /// </summary>
        public List<int[]> GetPicturesInsideZone(int e_cm, int n_cm, QuadMap<List<int[]>> m, double InvQuadMapCellSize)
        {
            int x = (int)(e_cm / InvQuadMapCellSize);
            int y = (int)(n_cm / InvQuadMapCellSize);


            var ps = m.getPixel(x, y);


            return (ps != null) ? ps : new List<int[]>();
        }

        /// <summary>
        /// Registers each picture in the cell holding its Position corner and in all eight
        /// neighbouring cells. A query therefore finds a picture only when its corner lies in the
        /// queried cell or one next to it. An empty input list leaves the grid empty.
        /// </summary>
        void SetupQuadmapFromPicturePositionLow(List<GeoTiffInfomation> geoTiffInfomation, QuadMap<List<int[]>> m, double InvQuadMapCellSize)
        {

            if (geoTiffInfomation.Count == 0)
            {
                return;
            }

            foreach (GeoTiffInfomation g in geoTiffInfomation)
            {
                int x = (int)( (g.Position.x) / InvQuadMapCellSize);
                int y = (int)( (g.Position.y) / InvQuadMapCellSize);


                int i = g.PictureID;
                // The size key is sqrt(PixelArea × 10⁶), the pixel edge length in cm times 1000 as
                // an integer; 25 cm² gives 5000. getListPicColor sorts by it so pictures with
                // smaller pixels come first.
                int j = (int)Math.Sqrt(g.PixelArea * 1000000);

                AddPictureToQuadMap(x, y, i, j, m);

                AddPictureToQuadMap(x + 1, y, i, j, m);
                AddPictureToQuadMap(x - 1, y, i, j, m);
                AddPictureToQuadMap(x, y + 1, i, j, m);
                AddPictureToQuadMap(x, y - 1, i, j, m);

                AddPictureToQuadMap(x + 1, y + 1, i, j, m);
                AddPictureToQuadMap(x + 1, y - 1, i, j, m);
                AddPictureToQuadMap(x - 1, y + 1, i, j, m);
                AddPictureToQuadMap(x - 1, y - 1, i, j, m);

            }
        }
        // METHOD TO SET VALUE IN QUADMAP
        void AddPictureToQuadMap(int x, int y, int i, int j, QuadMap<List<int[]>> m)
        {

            // Each cell holds a list of {PictureID, size key} pairs, and an unset cell starts a
            // new list. setPixel writes the list back so that new lists are stored. Duplicates are
            // not checked: registering the same picture twice in a cell adds two entries.
            List<int[]> resultList = m.getPixel(x, y);
            int[] result = new int[] { i, j };
            if (resultList == null)
            {
                resultList = new List<int[]>();
            }
            resultList.Add(result);

            m.setPixel(x, y, resultList);
        }

        /// <summary>
        /// Builds one row per picture in m_ListofGeoTiffInformation order. The checkbox of row i
        /// shows InUse of picture i, which is the same index SetInUse reads its flags by.
        /// </summary>
        public void onShowPictureInformation()
        {
            List<GeoTiffInfomation> anObjList = m_ListofGeoTiffInformation;
            List<String> headers = new List<String>();
            headers.Add("Name");
            headers.Add("Easting [m]");
            headers.Add("Northing [m]");
            headers.Add("Picture Height [cm]");
            headers.Add("Picture Width [cm]");
            headers.Add("Pixel Number Hight");
            headers.Add("Pixel Number Width");
            headers.Add("Pixel Area [cm^2]");
            List<List<string>> Content = new List<List<string>>();
            for (int j = 0; j < anObjList.Count; j++)
            {
                List<string> tempObjList = new List<string>();
                // All eight columns are added once, one value per header.
                {
                    string aPictureNameWithPath = anObjList[j].PictureName;
                    // Keeps the part after the last backslash. With no backslash, LastIndexOf
                    // gives −1 and pos becomes 0, so the whole string is kept.
                    int pos = aPictureNameWithPath.LastIndexOf("\\", StringComparison.Ordinal) + 1;
                    string aPictureNamewithoutpath = aPictureNameWithPath.Substring(pos, aPictureNameWithPath.Length - pos);
                    tempObjList.Add(aPictureNamewithoutpath);
                    tempObjList.Add(anObjList[j].Position.x.ToString("F", CultureInfo.InvariantCulture)); //result
                    tempObjList.Add(anObjList[j].Position.y.ToString("F", CultureInfo.InvariantCulture)); //result
                    double PictureHeight = anObjList[j].imageHightPixelNumber * anObjList[j].BottomVector.len();
                    double PictureWidth = anObjList[j].imageWidthPixelNumber * anObjList[j].TopVector.len();
                    tempObjList.Add(PictureHeight.ToString("F", CultureInfo.InvariantCulture) + " cm");
                    tempObjList.Add(PictureWidth.ToString("F", CultureInfo.InvariantCulture) + " cm");
                    tempObjList.Add(anObjList[j].imageHightPixelNumber.ToString("F", CultureInfo.InvariantCulture));
                    tempObjList.Add(anObjList[j].imageWidthPixelNumber.ToString("F", CultureInfo.InvariantCulture));
                    tempObjList.Add(anObjList[j].PixelArea.ToString("F", CultureInfo.InvariantCulture));
                }
                Content.Add(tempObjList);
            }
            // The window is kept in the public lsw field and shown non-modally below.
            lsw = new Alvetro.Utils.ListSelectWindow(headers, Content, true, "Select Items");


            if (anObjList.Count > 0)
            {
                for (int i = 0; i < anObjList.Count; i++)
                {
                    if (!anObjList[i].InUse)
                    {
                        lsw.deselectCheckBox(i);
                    }
                    else
                    {
                        lsw.selectCheckBox(i);
                    }
                }
            }
            lsw.Show(GlobalSingleton.MF);
        }
        /// <summary>
        /// An empty string returns null, which the constructor treats as "use the explicit paths".
        /// Any other string is searched recursively.
        /// </summary>
        private List<string> getPictureList(string folderpath)
        {
            if (folderpath == "")
            {
                return null;
            }
            else
            {
                return DirSearch(folderpath);
            }
        }
        /// <summary>
        /// Leaves both grids null, so getListPicColor returns null for an instance built this way.
        /// </summary>
        public GeoTiffSeries()
        {
            m_ListofGeoTiffInformation = new List<GeoTiffInfomation>();
        }
        /// <summary>
        /// Collects every file in sDir, with no extension filter, then recurses into each
        /// subdirectory. An exception shows its message and returns what was collected so far at
        /// that level. Because each recursive call catches its own exceptions, a failing subfolder
        /// does not stop its siblings.
        /// </summary>
        List<string> DirSearch(string sDir)
        {
            List<string> files = new List<string>();
            try
            {
                foreach (string f in Directory.GetFiles(sDir))
                {
                    files.Add(f);
                }
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    files.AddRange(DirSearch(d));
                }
            }
            catch (Exception excpt)
            {
                MessageBox.Show(excpt.Message);
            }
            return files;
        }

        /// <summary>
        /// Main method for returning the color of the pixel collection.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="bottomVector"></param>
        /// <param name="topVector"></param>
        /// <param name="numberOfPixel_H"></param>
        /// <param name="numberOfPixel_W"></param>
        /// <returns></returns>
        public int[,] getListPicColor(EVector2D position, EVector2D bottomVector, EVector2D topVector, int numberOfPixel_H, int numberOfPixel_W)
        {
            // The raster's corner is position. The output pixel in row i, column j lies at
            // position + i·bottomVector + j·topVector, all in centimetres.
            double e_cm = position.x;
            double n_cm = position.y;

            double bs_Eastin = bottomVector.x;
            double bs_Northing = bottomVector.y;
            double ts_Easting = topVector.x;
            double ts_Northing = topVector.y;

            double canvasPositionLeftX_Easting = e_cm;
            double canvasPositionRightY_Northing = n_cm;

            //Load picture if started after or rerun
            if (m_quadMap_Low == null)
            {
                // The low grid is assigned only at the end of loading, so null means nothing has
                // been loaded yet.
                return null;
            }


            // This is the working list, because grid entries hold PictureIDs that index into it.
            var picturesWindow = m_TempListofGeoTiffInformation;

            var resolutionMap = m_quadMap_High;
            var fallBackMap = m_quadMap_Low;

            List<int[]> pictures = new List<int[]>();
            // Candidates are chosen once for the cell of the raster's corner, not per pixel.
            if (resolutionMap != null)
            {
                pictures = GetPicturesInsideZone((int)e_cm, (int)n_cm, resolutionMap, m_quadMapInvCellSizeHighResolution);   // analyse if no picturesInside
            }

            // With no fine-grid hits, the coarse grid is used. One or two hits are also replaced
            // by the coarse list, which covers a much wider area. Three or more fine hits are
            // kept.
            if (pictures.Count == 0)
            {
                if (fallBackMap != null)
                {
                    pictures = GetPicturesInsideZone((int)e_cm, (int)n_cm, fallBackMap, m_quadMapInvCellSizeLowResolution);   // analyse if no picturesInside
                }
            }
            else if (pictures.Count < 3)
            {
                pictures = GetPicturesInsideZone((int)e_cm, (int)n_cm, fallBackMap, m_quadMapInvCellSizeLowResolution);   // analyse if no picturesInside
            }
            if (pictures.Count == 0)
            {
                return null;
            }
            // Sorting ascending by the size key makes the per-pixel search try the pictures with
            // the finest pixels first.
            pictures.Sort((x, y) => x[1].CompareTo(y[1]));
            List<List<int>> PictureInformationList = new List<List<int>>();
            // One list of pixel numbers per PictureID. It is sized by the full list, which is at
            // least as long as the working list, so every working ID has a slot.
            for (int i = 0; i < m_ListofGeoTiffInformation.Count; i++)
            {
                List<int> newPictureWindowPosition = new List<int>();
                PictureInformationList.Add(newPictureWindowPosition);
            }
            ushort[] pictureWindowPosition_X_Y_ia_ib;
            int index = 0;
            int amountOfPictures = picturesWindow.Count;

            // Four ushorts per covered raster pixel: raster column, raster row, picture column,
            // picture row, so raster and picture dimensions must stay within 65535. index counts
            // only covered pixels, so uncovered ones take no slot.
            pictureWindowPosition_X_Y_ia_ib = new ushort[4 * numberOfPixel_H * numberOfPixel_W]; //new method
            // Starts with a null Position, so the first pixel skips the cached-picture check.
            GeoTiffInfomation lastPicture = new GeoTiffInfomation();
            for (int i = 0; i < numberOfPixel_H; i++)
            {
                for (int j = 0; j < numberOfPixel_W; j++)
                {
                    // j is easting (x) and i is northing corelate to the size settings
                    #region looviong
                    double pixelEasting = canvasPositionLeftX_Easting + bs_Eastin * i + ts_Easting * j;
                    double pixelNorthing = canvasPositionRightY_Northing + bs_Northing * i + ts_Northing * j;

                    // The last matching picture is tried first because neighbouring pixels usually
                    // fall in it. When it covers the pixel, the sorted search is skipped, so a
                    // finer candidate is not considered for that pixel.
                    if (lastPicture.Position != null)
                    {
                        double transId_X = pixelEasting - lastPicture.Position.x;
                        double transId_Y = pixelNorthing - lastPicture.Position.y;
                        // Projecting the offset onto each step and dividing by its squared length
                        // gives the offset in pixel steps, which is exact when the steps are
                        // perpendicular. Example: Position (1000,2000), Bottom (5,0), Top (0,-5),
                        // pixel at (1012,1990): the offset is (12,−10), width 12·5/25 = 2.4,
                        // height (−10·−5)/25 = 2.
                        double pixelHightConverter = (lastPicture.TopVector.x * transId_X + lastPicture.TopVector.y * transId_Y) * lastPicture.invTopVectorLenSqr;
                        double pixelWidthConverter = (lastPicture.BottomVector.x * transId_X + lastPicture.BottomVector.y * transId_Y) * lastPicture.invBottomVectorLenSqr;

                        // Upper bounds are strict here and in the search below.
                        if ((pixelHightConverter >= 0) && (pixelHightConverter < lastPicture.imageHightPixelNumber) &&
                            (pixelWidthConverter >= 0) && (pixelWidthConverter < lastPicture.imageWidthPixelNumber))
                        {
                            pictureWindowPosition_X_Y_ia_ib[4 * index] = (ushort)j;
                            pictureWindowPosition_X_Y_ia_ib[4 * index + 1] = (ushort)i;
                            // The casts truncate to whole picture pixels, so a width of 2.4
                            // becomes column 2.
                            pictureWindowPosition_X_Y_ia_ib[4 * index + 2] = (ushort)pixelWidthConverter;
                            pictureWindowPosition_X_Y_ia_ib[4 * index + 3] = (ushort)pixelHightConverter;
                            PictureInformationList[lastPicture.PictureID].Add(index);
                            index++;
                            continue;
                        }
                    }
                    // The first candidate in size order that covers the pixel wins. If none does,
                    // the pixel gets no entry and stays 0 in the result.
                    foreach (int[] tempPicture in pictures) // Iterate through each picture stored as Picture ID and size.
                    {

                        GeoTiffInfomation aPicture = picturesWindow[tempPicture[0]];
                        // Calculation of transformation
                        double transId_X = pixelEasting - aPicture.Position.x;
                        double transId_Y = pixelNorthing - aPicture.Position.y;
                        double pixelHightConverter = (aPicture.TopVector.x * transId_X + aPicture.TopVector.y * transId_Y) * aPicture.invTopVectorLenSqr;
                        double pixelWidthConverter = (aPicture.BottomVector.x * transId_X + aPicture.BottomVector.y * transId_Y) * aPicture.invBottomVectorLenSqr;

                        if ((pixelHightConverter >= 0) && (pixelHightConverter < aPicture.imageHightPixelNumber) &&
                            (pixelWidthConverter >= 0) && (pixelWidthConverter < aPicture.imageWidthPixelNumber))
                        {

                            pictureWindowPosition_X_Y_ia_ib[4 * index] = (ushort)j;
                            pictureWindowPosition_X_Y_ia_ib[4 * index + 1] = (ushort)i;
                            pictureWindowPosition_X_Y_ia_ib[4 * index + 2] = (ushort)pixelWidthConverter;
                            pictureWindowPosition_X_Y_ia_ib[4 * index + 3] = (ushort)pixelHightConverter;
                            PictureInformationList[aPicture.PictureID].Add(index);
                            lastPicture = aPicture;
                            index++;
                            break;
                        }
                    }
                    #endregion
                }
            }

            return GetPictureColor(PictureInformationList, pictureWindowPosition_X_Y_ia_ib, numberOfPixel_H, numberOfPixel_W);

        }

        /// <summary>
        /// takes the defined raster of the screen, including sea- ice- and non data. The returns it with pictures.
        /// </summary>
        /// <param name="PictureInformation">For every picture, the list of pixel numbers drawn from it.</param>
        /// <param name="pictureInfo">
        /// Four values per pixel number:
        /// X - pixel position on the screen
        /// Y - pixel position on the screen
        /// Width position of the pixel in the picture
        /// Height position of the pixel in the picture
        /// </param>
        /// <returns></returns>
        public int[,] GetPictureColor(List<List<int>> PictureInformation, ushort[] pictureInfo, int numberOfPixel_H, int numberOfPixel_W)
        {
            // Indexed [column, row], that is [W,H], and any raster pixel without an entry keeps
            // the value 0.
            int[,] pixelColorArray = new int[numberOfPixel_W, numberOfPixel_H];
            List<List<int>> PictureList = PictureInformation;        //List of the pictures
            if (PictureList == null) // avoid crashes
            {
                return pixelColorArray;
            }
            if (PictureList.Count == 0)
            {
                return pixelColorArray;
            }
            // Iterates through picture and not pixel. Meaning that it reads all pixels for single picture at a time.
            for (int i = 0; i < PictureList.Count; i++)
            {
                List<int> innindex = PictureList[i];// List of pixel
                if (innindex.Count == 0)
                {
                    continue;
                }

                // Finds the picture whose PictureID is i in the working list; pictures without
                // bitmap data are skipped.
                var aPicture = m_TempListofGeoTiffInformation.Where(x => x.PictureID == i).ToList();
                if (aPicture[0].imageData == null)
                {
                    continue;
                }

                for (int j = 0; j < innindex.Count; j++)
                {
                    // PixelNumber selects a four-value group in pictureInfo. The colour at the
                    // picture column and row is written to the raster column and row.
                    int PixelNumber = innindex[j]; // Pixel number in the list to get the information from the array pictureInfo
                    //WITH THIS VERISON MULTIPLE PICTURES CAN BE ON THE SAME POSITION
                    pixelColorArray[pictureInfo[4 * PixelNumber], pictureInfo[4 * PixelNumber + 1]] = aPicture[0].imageData.GetPixel(pictureInfo[4 * PixelNumber + 2], pictureInfo[4 * PixelNumber + 3]);

                }

            }
            return pixelColorArray;
        }

        /// <summary>
        /// True when dir exists and has at least one top-level file matching "*@*.jpg". Any
        /// exception counts as false.
        /// </summary>
        static bool isPhotoSeriesFolder(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                {
                    return false;
                }
                if (Directory.GetFiles(dir, "*@*.jpg").Length > 0)
                {
                    return true;
                }

            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks dir and then its subdirectories down to searchDepthRemaining levels: 0 checks dir
        /// only, and 1 also checks its direct children. A negative value never reaches 0, so the
        /// depth is unlimited. Exceptions count as false.
        /// </summary>
        static bool containsPhotoSeriesImages(string dir, int searchDepthRemaining)
        {
            try
            {
                if (isPhotoSeriesFolder(dir))
                {
                    return true;
                }

                if (searchDepthRemaining == 0)
                {
                    return false;
                }

                if (Directory.Exists(dir))
                {
                    foreach (string dir2 in Directory.GetDirectories(dir))
                    {
                        if (containsPhotoSeriesImages(dir2, searchDepthRemaining - 1))
                        {
                            return true;
                        }
                    }


                }

            }
            catch (Exception e)
            {
            }

            return false;
        }



        /// <summary>
        /// Flags are applied by index to the full list, which must have at least indexs.Count
        /// entries. Ticked pictures are collected in order into a new working list and renumbered
        /// from 0, so PictureID keeps matching position. Renumbering changes the shared objects,
        /// and unticked pictures keep their old IDs. Example: {true,false,true} turns pictures 0
        /// and 2 into IDs 0 and 1.
        /// </summary>
        public void SetInUse(List<bool> indexs)
        {
            List<GeoTiffInfomation> idf2 = m_ListofGeoTiffInformation;
            var idf = m_ListofGeoTiffInformation;
            List<GeoTiffInfomation> idft = new List<GeoTiffInfomation>();
            for (int i = 0; i < indexs.Count; i++)
            {
                idf[i].InUse = indexs[i];
                if (indexs[i] == true)
                {
                    idf2[i].InUse = indexs[i];
                    idft.Add(idf2[i]);
                }
            }
            for (int i = 0; i < idft.Count; i++)
            {
                idft[i].PictureID = i;
            }

            // Both grids are rebuilt from the ticked pictures only. With none ticked, the grids
            // are empty but not null, so getListPicColor finds no candidates and returns null.
            QuadMap<List<int[]>> m_quadMap_Low_temp = new QuadMap<List<int[]>>(null);
            SetupQuadmapFromPicturePositionLow(idft, m_quadMap_Low_temp, m_quadMapInvCellSizeLowResolution);
            m_quadMap_Low = m_quadMap_Low_temp;

            QuadMap<List<int[]>> m_quadMap_High_temp = new QuadMap<List<int[]>>(null);
            SetupQuadmapFromPicturePositionLow(idft, m_quadMap_High_temp, m_quadMapInvCellSizeHighResolution);
            m_quadMap_High = m_quadMap_High_temp;

            m_TempListofGeoTiffInformation = idft;
            m_ListofGeoTiffInformation = idf2;
        }

        #region new model for pictures
        /// <summary>
        /// One loaded picture: its placement, derived factors and bitmap. PictureID doubles as its
        /// position in the working list.
        /// </summary>
        public class GeoTiffInfomation
        {
            public bool InUse;                          // Is the picture in use?
            public int PictureID;                       // ID of the picture
            public string PictureName;                  // Picture name
            public EVector2D Position;                 // Position of top left corner [cm] Easting, Northing
            /// <summary>
            /// Also the one-pixel step along the image width, which is matched against
            /// imageWidthPixelNumber.
            /// </summary>
            public EVector2D BottomVector;             // Bottom vector [cm]
            /// <summary>
            /// Also the one-pixel step along the image height, which is matched against
            /// imageHightPixelNumber.
            /// </summary>
            public EVector2D TopVector;                // Top vector [cm]
            public double invBottomVectorLenSqr;          // Inverse squared length of bottom vector
            public double invTopVectorLenSqr;             // Inverse squared length of top vector
            public double PixelArea;                     // Pixel Area [cm^2]
            public int imageWidthPixelNumber;            // Number of pixels width
            public int imageHightPixelNumber;            // Number of pixels hight
            public Alvetro.Utils.EBitmap imageData;                        // Information containing the image information
        }

        #endregion
    }


}
