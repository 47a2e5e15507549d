/*
 * Colors cells by how many points fall in them, taking the counts from the mesh's first
 * colorModeData array. The model's mode selects between raw points per cell and points per square
 * meter. Points per cell are spread over a palette whose span grows with the model's step; points
 * per square meter are indexed against the model's maximum density. Both paths skip invalid cells,
 * shade with the light function and store the value they colored by in colorMapValues, which is
 * allocated first. setPaletteRange tunes the step from a range maximum and relies on numcolors,
 * which the per-cell path sets.
 */
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_CountDisplayer : ColorMapDisplayer
    {
        ColorModeDensity CModel { get; set; }

        /// <summary>
        /// Holds the palette size from the last per-cell texture; it stays 0 until one has been
        /// built, and setPaletteRange divides by it.
        /// </summary>
        int numcolors;

        public ColMode_CountDisplayer(ColorModeDensity model)
        {
            CModel = model;
        }

        public override void CreateTextureMap(NaviModelBaseDB db,
                                              DBMeshInfo mesh,
                                              out int[] textureData, 
                                              out int textureSize,
                                              int[] colors,
                                              int[] angleMap,
                                              Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            mesh.allocateColorMapValues();

            if (CModel.mode == ColorModeDensityConstants.PtsPerSquareMeter)
            {
                createPointsPerSquareMeterTexture(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc);
            }
            else
            {
                createPointsPerCellTexture(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc);
            }
        }

        // Minimum 1 pts/cell, max {colors.Length}pts/cell
        void createPointsPerCellTexture(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {

            numcolors = colors.Length;

            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];

            // The clamp writes back into the model, so a step below 1 is corrected in the model
            // itself.
            if (CModel.step < 1) CModel.step = 1;

            int i = 0;

            // Missing count data makes every valid cell count as 0.
            int[] countMap = mesh != null ? mesh.colorModeData?[0] : null;
            // The palette runs from 0 to colors.Length * step; for example, 16 colors with step 2
            // cover counts 0 to 32.
            double cellsPerColor = colors.Length * CModel.step;


            for (int row = 0; row < db.m_mapInfo.mapsize; row++)
            {
                for (int column = 0; column < db.m_mapInfo.mapsize; column++)
                {
                    if (mesh.geometryMap[i] != pixelHandler.invalidPixel)
                    {
                        int value = countMap == null ? 0 : countMap[i];
                        // A count stored as the invalid marker is shown as zero points.
                        if (value == pixelHandler.invalidPixel)
                            value = 0;

                        double colorizerVal = value;
                        EVector3D coord = ColorMapDisplayer.getPaletteColor(colorizerVal, colors, 0, cellsPerColor, CModel.Fade);

                        coord = applyLightFunc(coord, (double)angleMap[i]);

                        int opaque = unchecked((int)0xff000000);

                        textureData[i] = coord.GetColor() | opaque;
                        mesh.colorMapValues[i] = colorizerVal;

                    }
                    i++;
                }

            }
        }

        void createPointsPerSquareMeterTexture(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];



            int opaque = unchecked((int)0xff000000);


            EVector3D coord = new EVector3D();

            int i = 0;

            double celldist_m = db.cellSize * 0.01;
            // db.cellSize is in cm: 50 cm gives 0.5 m cells and a factor of 4, so 3 points become
            // 12 pts/m2.
            double area_factor = 1.0 / (celldist_m * celldist_m);

            for (int row = 0; row < db.m_mapInfo.mapsize; row++)
            {
                for (int column = 0; column < db.m_mapInfo.mapsize; column++)
                {
                    if (mesh.geometryMap[i] != pixelHandler.invalidPixel)
                    {
                        int ncnt = 0;
                        // Counts are read only when exactly one data array exists; otherwise the
                        // density is 0.
                        if (mesh.colorModeData != null && mesh.colorModeData.Count == 1)
                            ncnt = mesh.colorModeData[0][i];

                        double density_sqm = area_factor * ncnt;


                        int coloridx = 0;
                        // The index into the palette is linear and truncated: 12 pts/m2 with 16
                        // colors and a 48 pts/m2 maximum gives index 4, and a zero maximum leaves
                        // index 0.
                        if (CModel.dMax_ppm2 != 0) coloridx = ((Int32)(density_sqm * colors.Length / CModel.dMax_ppm2));

                        if (coloridx < 0) coloridx = 0;
                        if (coloridx >= colors.Length)
                            coloridx = colors.Length - 1;

                        coord.SetColor(colors[coloridx]);

                        coord = applyLightFunc(coord, (double)angleMap[i]);
                        textureData[i] = coord.GetColor() | opaque;
                        // Stores the density, not the raw count, as the cell's value.
                        mesh.colorMapValues[i] = density_sqm;

                    }
                    i++;
                }

            }
        }


        public override string ColorMap()
        {
            return "count.map";
        }

        /// <summary>
        /// Only the upper bound v2 is used: the step becomes FindNiceStep of v2 per color, at least
        /// 1, and any exception resets it to 1. Per-square-meter mode leaves the step alone.
        /// </summary>
        public void setPaletteRange(double v1, double v2)
        {
            try
            {
                if (CModel.mode == ColorModeDensityConstants.PtsPerSquareMeter) return;

                double optimalStepval = (double)Geometry.FindNiceStep(v2 / (double)numcolors, 1);
                if (optimalStepval < 1) optimalStepval = 1;
                CModel.step = (int)optimalStepval;
            }
            catch (Exception)
            {
                CModel.step = 1;
            }
        }

    }

}
