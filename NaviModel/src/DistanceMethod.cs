using System.Windows.Forms;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using Alvetro.Common.ESerializer;

namespace NaviModel {
  abstract partial class DistanceMethod : dynamicGridContent.IPropertyHost, Alvetro.Common.ESerializer.ESerializable {

    protected DistanceMethod() { }

    /// <summary>
    /// Each record pairs a reference point with a target point; xy holds the along-track value and
    /// the signed sideways offset.
    /// </summary>
    public abstract List<DistanceRecord> calc(List<EVector3D> v0, List<double> vs, List<EVector3D> v1);

    public virtual void DrawGL(GLParameters glp) {
    }

    public virtual void GetDynamicGrid(dynamicGridContent dgc) {

    }
    public virtual void Serialize(ESerializer ser) {

    }

    /// <summary>A distance method keeps no lists.</summary>
    public virtual void SerializeList(string sListName, List<ESerializable> v, bool bSaving) {
    }

    /// <summary>The class name, which the project file stores to make the method again.</summary>
    public virtual string GetTypeName() {
      return GetType().Name;
    }
    public virtual bool isDirty() {
      return false;
    }
  }

  class DistanceRecord {
    public EVector3D p0;// On the curve
    public EVector3D p1;// Target
    /// <summary>
    /// x is the along-track value from vs, y is the signed sideways offset.
    /// </summary>
    public EVector2D xy;// Measurements
  };
}
