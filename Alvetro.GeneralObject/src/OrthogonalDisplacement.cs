/*
 * Holds the results of moving between a plane position and a KP on a line with a sideways offset.
 * OrthogonalProjection records a point projected onto the line, storing the foot point, normal,
 * KP, DAL and the offset vector. OrthogonalDisplacement works the other way, turning a KP and an
 * offset vector into a point on the line and the displaced point beside it. Both share
 * OrthogonalParameters, whose vector setters copy components into the existing instances instead
 * of keeping the caller's object.
 */
using Alvetro.Common.MGeometry;
using System;

namespace Alvetro.GeneralObject
{
	public abstract class OrthogonalParameters
	{
		#region Protected members

		protected uint _id;
		protected double _kp;
		protected EVector3D _displacedPoint = new EVector3D();
		protected EVector3D _projectedPoint = new EVector3D();
		protected EVector2D _dolv = new EVector2D();
		protected EVector2D _normal = new EVector2D();

		#endregion

		#region Public properties

		public uint ID
		{
			get => _id;
			set => _id = value;
		}

		public double KP
		{
			get => _kp;
			set => _kp = value;
		}

		public EVector3D DisplacedPoint
		{
			get => _displacedPoint;
			set
			{
				_displacedPoint.x = value.x;
				_displacedPoint.y = value.y;
				_displacedPoint.z = value.z;
			}
		}

		public EVector3D ProjectedPoint
		{
			get => _projectedPoint;
			set
			{
				_projectedPoint.x = value.x;
				_projectedPoint.y = value.y;
				_projectedPoint.z = value.z;
			}
		}

		public EVector2D DOLV
		{
			get => _dolv;
			set
			{
				if (value == null)
					_dolv.x = _dolv.y = 0.0;
				else
				{
					_dolv.x = value.x;
					_dolv.y = value.y;
				}
			}
		}

		public EVector2D Normal
		{
			get => _normal;
			set
			{
				if (value == null)
					_normal.x = _normal.y = 0.0;
				else
				{
					_normal.x = value.x;
					_normal.y = value.y;
					// A zero-length normal is left unchanged, and any other normal is scaled to
					// unit length.
					if (_normal.Length > 0.0)
						_normal.normalize(1.0);
				}

			}
		}

		#endregion

		protected OrthogonalParameters()
		{
		}
	}

	public class OrthogonalProjection : OrthogonalParameters
	{
		#region Enums

		public enum Orthogonality
		{
			Orthogonal,
			ExtrapolatedBefore,
			ExtrapolatedAfter,
			Clamped
		}

		#endregion

		#region Protected members

		protected OrthogonalProjection.Orthogonality _ot;
		protected double _dal;
		protected double _dod;
		/// <summary>
		/// Only the constructor that takes a direction sets this field; otherwise V returns null.
		/// </summary>
		protected EVector3D _displacedPointDirection;

		#endregion

		#region Constructors

		/// <summary>
		/// Only x and y are set here. z keeps the value from EVector3D's default constructor.
		/// </summary>
		public OrthogonalProjection(double x, double y)
		{
			this._displacedPoint.x = x;
			this._displacedPoint.y = y;
		}

		public OrthogonalProjection(EVector2D displacedPoint)
		{
			this.DisplacedPoint = (EVector3D)displacedPoint;
		}

		public OrthogonalProjection(uint targetID, EVector2D sourcePoint)
		{
			this._id = targetID;
			this.DisplacedPoint = (EVector3D)sourcePoint;
		}

		public OrthogonalProjection(EVector3D p, EVector3D v)
		{
			this.DisplacedPoint = p;
			this._displacedPointDirection = new EVector3D(v);
			this._displacedPointDirection.normalize(1.0);
		}

		#endregion

		#region Methods

		public void SetProjectionResults(EVector3D projectedPoint, EVector2D normal, OrthogonalProjection.Orthogonality ot, double dal, double kp)
		{
			this.ProjectedPoint = projectedPoint;
			this.Normal = normal;
			this._ot = ot;
			this._dal = dal;
			this._kp = kp;
			// The offset vector runs from the displaced point to the projected point, and its z
			// part becomes DOD. For example, a displaced z of 5 and a projected z of 2 give a DOD
			// of −3.
			EVector3D eVector3d = this._projectedPoint - this._displacedPoint;
			this._dolv = (EVector2D)eVector3d;
			this._dod = eVector3d.z;
		}

		#endregion

		#region Public properties

		public bool IsOrthogonal
		{
			get => this._ot == OrthogonalProjection.Orthogonality.Orthogonal;
		}

		public OrthogonalProjection.Orthogonality Projection
		{
			get => this._ot;
		}

		public double DAL
		{
			get => this._dal;
			set => this._dal = value;
		}

		public double DOL
		{
			// This is a signed offset whose magnitude equals Distance. It is positive when the
			// offset vector lies within π/2 of the normal and negative otherwise.
			get => Math.Abs(this._normal.angleRAD(this._dolv)) < 1.5707963267948966 ? this._dolv.Length : -this._dolv.Length;
		}

		public double Distance
		{
			get => this._dolv.Length;
		}

		public double DOD
		{
			get => this._dod;
		}

		public EVector3D V
		{
			get => this._displacedPointDirection;
		}

		#endregion
	}

	public class OrthogonalDisplacement : OrthogonalParameters
	{

		#region Constructors
		public OrthogonalDisplacement(double sourceKP, EVector2D sourceDOLV)
		{
			base._kp = sourceKP;
			base.DOLV = sourceDOLV;
		}

		public OrthogonalDisplacement(uint sourceID, double sourceKP, EVector2D sourceDOLV, double sourceBrgRAD)
		{
			base._id = sourceID;
			base._kp = sourceKP;
			base.DOLV = sourceDOLV;
			// A non-negative bearing b gives the vector (sin b, cos b), so b = 0 gives (0, 1) and
			// b = π/2 gives (1, 0); hat() then turns it into the normal. A negative bearing
			// derives the normal from the offset vector instead.
			if (sourceBrgRAD >= 0.0)
			{
				EVector2D eVector = new EVector2D(Math.Sin(sourceBrgRAD), Math.Cos(sourceBrgRAD));
				base.Normal = eVector.hat();
			}
			else
				base.Normal = base.DOLV.hat();
		}
		#endregion

		#region Methods
		public void SetDisplacementResults(EVector3D projectedPoint)
		{
			base.ProjectedPoint = projectedPoint;
			// The displaced point is the projected point plus the offset. It replaces
			// _displacedPoint with a new object rather than copying into it.
			EVector2D eVector = (EVector2D)base._projectedPoint + base._dolv;
			base._displacedPoint = (EVector3D)eVector;
		}

		public void SetDisplacementResults(EVector3D p0, double kp0, EVector3D p1, double kp1)
		{
			// This interpolates linearly by KP. For example, kp0 = 100, kp1 = 200 and KP = 150
			// give a factor of 0.5, which is the midpoint of p0 and p1. A KP outside that pair
			// extrapolates, and equal kp0 and kp1 make the factor non-finite.
			double factor = (base._kp - kp0) / (kp1 - kp0);
			base.ProjectedPoint = (p1 - p0) * factor + p0;
			EVector2D eVector = (EVector2D)base._projectedPoint + base._dolv;
			base._displacedPoint = (EVector3D)eVector;
			EVector2D eVector2 = new EVector2D(p1.x - p0.x, p1.y - p0.y);
			// The normal comes from the direction p0 to p1 through hat(), so it does not depend on
			// the factor.
			base.Normal = eVector2.hat();
		}
		#endregion
	}
}
