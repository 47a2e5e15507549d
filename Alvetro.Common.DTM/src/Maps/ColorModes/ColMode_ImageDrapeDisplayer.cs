/*
 * Drapes a georeferenced image over the terrain mesh and falls back to an elevation palette where
 * the image has no coverage. CreateTextureMap asks m_GeoProvider, which must be assigned before
 * the call, for a block of image colours aligned to the tile. At zoom level 32 that block can be
 * finer than the mesh grid. Each texel is mapped back to its mesh cell to test for geometry and to
 * pick a lighting angle and, where needed, an elevation.
 */
using System;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_ImageDrapeDisplayer : ColorMapDisplayer
    {
        public bool m_LastshowInfo;
        public GeoTiffProvider m_GeoProvider;

        private ColorModeImageDrape CModel { get; set; }

        public ColMode_ImageDrapeDisplayer(ColorModeImageDrape model)
        {
            this.CModel = model;
        }

        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData,
                                              out int textureSize, int[] colors, int[] angleMap,
                                              Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            // Extra texels per cell are used only at level 32; every other level uses one texel
            // per cell.
            var resolution = mesh.pZ == 32 ? CModel.MResolution : 1;
            var size = resolution*db.m_mapInfo.mapsize;

            textureSize = size;
            textureData = new int[textureSize*textureSize];

            const int alp = unchecked((int) 0xff000000);

            int count = 0, empty = 0, rowStart = 0;

            EVector2D origin = new EVector2D(mesh.m_nE0_cm, mesh.m_nN0_cm);
            // Each texel covers cellSize_cm / resolution centimetres, stepping east along x and
            // north along y from the tile origin. For example, 200 cm cells at resolution 4 give
            // 50 cm texels.
            var cellSize = (double)mesh.cellSize_cm / resolution;
            EVector2D xVector = new EVector2D(cellSize, 0);
            EVector2D yVector = new EVector2D(0, cellSize);

            var colorImage = m_GeoProvider.GetGeoTiffColors(origin, xVector, yVector, size, size);

            // With no image, an all-zero array has alpha 0 everywhere, so every valid cell takes
            // the elevation palette.
            if (colorImage == null)
                colorImage = new int[size,size];

            for (int i = 0; i < size; i++)
            {
                // rowStart moves down one mesh row every resolution texture rows, and count moves
                // one cell right every resolution columns, so each cell covers a resolution ×
                // resolution block. With resolution 2 and mapsize 64, texture row 3, column 5
                // reads cell 64 + 2 = 66.
                if (i % resolution == 0 && i > 0)
                    rowStart += db.m_mapInfo.mapsize;
                count = rowStart;
                for (var j = 0; j < size; j++)
                {
                    var col = colorImage[i, j];
                    var codel = mesh.geometryMap[count];

                    if (!isTransparent(col) && codel != int.MinValue)
                    {
                        EVector3D dia = new EVector3D();
                        dia.SetColor(col);
                        EVector3D l = applyLightFunc(dia, angleMap[count]);
                        textureData[empty++] = l.GetColor() | alp;
                        if ((j + 1) % resolution == 0)
                            ++count;
                    }
                    else if (codel != int.MinValue)
                    {
                        EVector3D dia = new EVector3D();

                        // Elevation palette for valid cells the image leaves transparent, with
                        // From_m and To_m converted to centimetres. For example, 0 to 10 m, an
                        // elevation of 250 cm and 16 colours give index 16 × 250 / 1000 = 4, which
                        // is then clamped to the palette.
                        var min_cm = CModel.From_m * 100;
                        var max_cm = CModel.To_m * 100;

                        dia.SetColor(0x007F7F7F);

                        var cmapindex = (int)((colors.Length) * (codel - min_cm) / (max_cm - min_cm));
                        if (cmapindex < 0)
                            cmapindex = 0;
                        if (cmapindex >= colors.Length)
                            cmapindex = colors.Length - 1;

                         dia.SetColor(colors[cmapindex]);

                        EVector3D l = applyLightFunc(dia, angleMap[count]);
                        textureData[empty++] = l.GetColor() | alp;
                        if ((j + 1) % resolution == 0)
                            ++count;
                    }
                    else
                    {
                        // Cells without geometry get flat grey with alpha 0 and no lighting.
                        textureData[empty++] = 0x007F7F7F;
                        if ((j + 1) % resolution == 0)
                            ++count;
                    }
                }
            }
        }

        private bool isTransparent(int colorval)
        {
            // Only the top (alpha) byte is tested, so any nonzero alpha counts as image coverage.
            if (((colorval >> 24) & 0xff) == 0) { return true; };
            return false;
        }

        #region Nested type: GeoTiffProvider

        /// <summary>
        /// CreateTextureMap reads the result as [row, column] and passes the east step as
        /// bottomVector and the north step as topVector. A null return is accepted.
        /// </summary>
        public interface GeoTiffProvider
        {
            int[,] GetGeoTiffColors(EVector2D position, EVector2D bottomVector, EVector2D topVector, int numberOfPixel_H, int numberOfPixel_W);
        }

        #endregion
    }
}
