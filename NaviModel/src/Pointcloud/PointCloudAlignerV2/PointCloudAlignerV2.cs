/*
 * Estimates a similarity transform that carries source points onto paired target points, and
 * measures how well it fits. The two point lists are matched by index. Preprocess centres each
 * list on its mean and stores the centred matrices and centroids in public fields.
 * PointCloudAligner then solves rotation, optional scale and translation from an SVD of their
 * cross-covariance. CalcError applies the returned 4x4 matrix to each source point and reports its
 * distance to the target point at the same index.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using System.Linq;
using System;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    public class PointCloudAlignerV2 : IAlignModel
    {
        
        /// <summary>
        /// Filled by Preprocess, where each row is one point minus its centroid. These fields only
        /// change when ConvertPC or PointCloudAligner runs.
        /// </summary>
        public EMatrix srcCloud;
        public EVector3D srcCentroid;
        public EMatrix tgtCloud;
        public EVector3D tgtCentroid;

        eList<EVector3D> _srcPC = new eList<EVector3D>();
        eList<EVector3D> _targetPC = new eList<EVector3D>();
        public eList<EVector3D> srcPC => _srcPC;
        public eList<EVector3D> targetPC => _targetPC;
        public EVector3D SrcCentroid => srcCentroid;

        public EVector3D TgtCentroid => tgtCentroid;

        public EVector3D TranslationVector { get; private set; }
        public EMatrix RotationMatrix { get; private set; }
        public double Scale { get; private set; }
        /// <summary>
        /// False by default, which keeps Scale at 1 so the result is rotation plus translation
        /// only.
        /// </summary>
        public bool ApplyScaling { get; set; }

        public PointCloudAlignerV2()
        {
            
        }

        /// <summary>
        /// Both lists must hold the same number of points in matching order, since every later step
        /// pairs source row i with target row i.
        /// </summary>
        public void AddClouds(eList<EVector3D> src, eList<EVector3D> target)
        {
            this._srcPC = src;
            this._targetPC  = target;
        }

        public void AddSrcPoint(EVector3D point)
        {
            this._srcPC.Add(point);
        }

        public void UpdateSrcPointAt(int index, EVector3D point)
        {
            this._srcPC.setValueAt(index, point);
        }

        public void RemoveSrcPoint(int index)
        {
            this._srcPC.RemoveAt(index);
        }

        public void UpdateSrc(eList<EVector3D> src)
        {
            this._srcPC = src;
        }

        public void AddTargetPoint(EVector3D point)
        {
            this._targetPC.Add(point);
        }

        public void UpdateTargetPointAt(int index, EVector3D point)
        {
            this._targetPC.setValueAt(index, point);
        }

        public void RemoveTargetPoint(int index)
        {
            this._targetPC.RemoveAt(index);
        }

        public void UpdateTarget(eList<EVector3D> target)
        {
            this._targetPC = target;
        }

        public void ConvertPC()
        {
            
            Preprocess(_srcPC, _targetPC);
        }

       

        /// <summary>
        /// Each list must be non-empty, because Enumerable.Average throws on an empty sequence. For
        /// example, points (0,0,0) and (2,4,6) give centroid (1,2,3) and centred rows (-1,-2,-3)
        /// and (1,2,3).
        /// </summary>
        private void Preprocess(eList<EVector3D> cloud_1, eList<EVector3D> cloud_2)
        {
            EVector3D centorid1 = new EVector3D(cloud_1.Average(p => p.x), cloud_1.Average(p => p.y), cloud_1.Average(p => p.z));
            EMatrix tempClound1 = new EMatrix(cloud_1.Count, 3);
            EVector3D centorid2 = new EVector3D(cloud_2.Average(p => p.x), cloud_2.Average(p => p.y), cloud_2.Average(p => p.z));
            EMatrix tempClound2 = new EMatrix(cloud_2.Count, 3);

            for (int i = 0; i < cloud_1.Count; i++)
            {
                tempClound1[i, 0] = cloud_1[i].x - centorid1.x;
                tempClound1[i, 1] = cloud_1[i].y - centorid1.y;
                tempClound1[i, 2] = cloud_1[i].z - centorid1.z;
            }

            for (int i = 0; i < cloud_2.Count; i++)
            {
                tempClound2[i, 0] = cloud_2[i].x - centorid2.x;
                tempClound2[i, 1] = cloud_2[i].y - centorid2.y;
                tempClound2[i, 2] = cloud_2[i].z - centorid2.z;
            }

            this.srcCloud = tempClound1;
            this.srcCentroid = centorid1;
            this.tgtCloud = tempClound2;
            this.tgtCentroid = centorid2;


        }

        public EMatrix PointCloudAligner()
        {
            Preprocess(_srcPC, _targetPC);

            int nrows = srcCloud.Y;

            // This is the 3x3 cross-covariance of the centred clouds, averaged over the point
            // count; its SVD yields the rotation.
            EMatrix svdProduct = srcCloud.t() * tgtCloud / nrows;
            EMatrix U, S, V;
            svdProduct.SVD(out U, out S, out V);
            EMatrix d = EMatrix.Eye(3);
            // A negative determinant means the best orthogonal fit would be a reflection, so the
            // last diagonal entry of d is flipped.
            if (svdProduct.det() < 0)
            {
                d[2, 2] = -1;
            }

            double[] varr;
            double v_;
            EMatrix R;
            varr = new double[nrows];
            for (int idx = 0; idx < nrows; idx++)
            {
                var p1 = srcCloud.range(idx, 1, 0, 3);
                varr[idx] = Math.Pow(p1[0, 0], 2) + Math.Pow(p1[0, 1], 2) + Math.Pow(p1[0, 2], 2);
            }
            // v_ is the mean squared distance of the source points from their centroid. For
            // example, singular values 4, 2, 1 with a flipped d sum to 4+2-1 = 5, and with v_ = 2
            // the scale is 2.5.
            v_ = varr.Average();
            if (ApplyScaling)
            {
                Scale = (d * S).ToArray().Sum() / v_;
            }
            else
            {
                Scale = 1;
            }
            R = V * d * U.t();
            // If R has a determinant of exactly -1, its third column is negated so the determinant
            // becomes +1.
            if (R.det() == -1)
            {
                for (int index = 0; index < 3; index++)
                {
                    R[index, 2] = -1 * R[index, 2];
                }

            }
            RotationMatrix = R;
            EMatrix srcCen = new EMatrix(srcCentroid, true);
            EMatrix tgCen = new EMatrix(tgtCentroid, true);
            // t = target centroid - Scale*R*source centroid, so the transform maps the source
            // centroid exactly onto the target centroid.
            TranslationVector = (EVector3D)(tgCen.t() - Scale * R * srcCen.t());

            return new EMatrix3D(Scale * R).To4DTransformationMatrix(TranslationVector);
        }

        /// <summary>
        /// Each source point is made homogeneous, multiplied by the 4x4 matrix, and compared with
        /// the target point at the same index. The target list therefore needs at least as many
        /// points as the source list.
        /// </summary>
        public eList<double> CalcError(EMatrix tranformationMatrix)
        {
            eList<double> error_vector = new eList<double>(_srcPC.Count);
            for (int i = 0; i < _srcPC.Count; i++)
            {
                EMatrix p = new EMatrix(_srcPC[i], true);
                EMatrix p_K = new EMatrix(
                    tranformationMatrix * p.t().homogeneous()
                );
                EVector3D testP1 = new EVector3D(p_K[0, 0], p_K[1, 0], p_K[2, 0]);
                var err_sclr = Math.Sqrt(new EVector3D(targetPC[i] - testP1).SquaredLength);
                error_vector.Add(err_sclr);
            }

            return error_vector;
        }

        /// <summary>
        /// Wires a new aligner and a new alignment form together through an AlignPresenter. The
        /// presenter reference is discarded.
        /// </summary>
        public static void s_onAsl(ENMSelectable.logWindowParams parameters)
        {
            PointCloudAlignerV2 pointCloudAlignerV2 = new PointCloudAlignerV2();
           
            _ = new AlignPresenter(new PointCloudAlignForm(), pointCloudAlignerV2);
        }
    }
}
