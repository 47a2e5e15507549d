/*
 * Project folder node; addToProject places each NMWaterColumn under it.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel.Watercolumn
{
  class NMWaterColumnFolder : ENMSelectable
  {
    public NMWaterColumnFolder()
    {
      EModel.Name = "Water Column";
    }
  }
}
