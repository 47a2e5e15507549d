/*
 * Colours each terrain cell by how far its elevation differs from a reference surface that a
 * callback supplies. CreateTextureMap first collects the centre point of every valid cell in
 * row-major order and hands that list to the picker. It then walks the cells again in the same
 * order, reading each sample's z back as the reference elevation, so the two passes must stay
 * aligned. Differences are binned into the palette, and every cell is lit using the angle map.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_DifferenceDisplayer : ColorMapDisplayer
    {
        /// <summary>
        /// Called once per texture build with the valid cell centres. Samples are matched to cells
        /// by position, so the picker is expected to leave a reference elevation in each element's
        /// z without changing the list's length or order.
        /// </summary>
        private Action<List<EVector3D>> picker;

        private ColorModeDifference CModel { get; set; }

        public ColMode_DifferenceDisplayer(ColorModeDifference model, Action<List<EVector3D>> picker)
        {
            this.picker = picker;
            this.CModel = model;
        }

        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData,
                                              out int textureSize, int[] colors, int[] angleMap,
                                              Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            long mapN;
            long mapE;
            var count = 0;
            int alphaOver;

            var dia = new EVector3D();

            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize*textureSize];

            // Must come before the second loop, which stores each valid cell's difference in
            // metres into colorMapValues.
            mesh.allocateColorMapValues();

            const int alp = unchecked((int) 0xff000000);

            //reference map values
            var samples = new List<EVector3D>();

            // Sample points are cell centres in centimetres: the origin plus half a cell, then one
            // cell per step. For example, origin 1000 and cell size 200 give 1100, 1300, 1500.
            mapN = mesh.m_nN0_cm + (mesh.cellSize_cm / 2);
            for (var mz = 0; mz < db.m_mapInfo.mapsize; mz++)
            {
                mapE = mesh.m_nE0_cm + (mesh.cellSize_cm / 2);
                for (var nz = 0; nz < db.m_mapInfo.mapsize; nz++)
                {
                    // Only cells with geometry are sampled, and int.MinValue marks an empty cell.
                    // The second pass uses the same test so that its sample cursor cs stays in
                    // step.
                    if (mesh.geometryMap[count] != int.MinValue)
                        samples.Add(new EVector3D(mapE, mapN, 0));

                    mapE += mesh.cellSize_cm;
                    ++count;
                }
                mapN += mesh.cellSize_cm;
            }

            picker(samples);

            count = 0;
            var cs = 0;

            //this colormap needs different handling. Background map is the "true" value, and calculations is based on it.
            for (var mz = 0; mz < db.m_mapInfo.mapsize; mz++)
            {
                for (var nz = 0; nz < db.m_mapInfo.mapsize; nz++)
                {
                    alphaOver = 0;
                    // This grey is kept when the reference is int.MinValue or when min_m equals
                    // max_m. The second check also prevents a division by zero below.
                    dia.@set(192, 192, 192);

                    var pelt = mesh.geometryMap[count];
                    if (pelt != int.MinValue)
                    {
                        var mapele = (int) samples[cs++].z;
                        alphaOver = alp;

                        if (mapele != int.MinValue && CModel.min_m != CModel.max_m)
                        {
                            // The difference is mesh minus reference, scaled by 0.01, which treats
                            // both values as centimetres.
                            var meters = (pelt - mapele)*.01;

                            // Example: 10 colours, min_m -1, max_m 1 and a difference of 0.25 m
                            // give floor(10 × 1.25 / 2) = 6. Differences outside the range clamp
                            // to the first or last colour.
                            var cmapindex = (int) (Math.Floor(colors.Length*(meters - CModel.min_m)/
                                                              (CModel.max_m - CModel.min_m)));

                            if (cmapindex < 0)
                                cmapindex = 0;
                            if (cmapindex >= colors.Length)
                                cmapindex = colors.Length - 1;

                            dia.SetColor(colors[cmapindex]);
                            mesh.colorMapValues[count] = meters;
                        }
                    }

                    // Every cell is lit, including empty ones, which stay grey with alpha 0.
                    dia = applyLightFunc(dia, angleMap[count]);
                    textureData[count] = dia.GetColor() | alphaOver;

                    ++count;
                }
            }
        }
    }
}
