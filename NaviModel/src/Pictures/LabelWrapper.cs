using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.Pictures
{
    /// <summary>The box around the 3D models of the project, that pictures are projected onto.</summary>
    public static class LabelWrapper
    {
        public class ModelBoundingBox
        {
            public RayBox bb;
        }

        /// <summary>The bounding box of the children of the project's 3D model managers (east, north, height).</summary>
        public static ModelBoundingBox GetModelBoundingBox()
        {
            var box = new EBoundingBox();
            foreach (var m in GlobalSingleton.DataModel.getSelectables<global::NaviModel.ProjectTree.E3DModelManager>())
                foreach (var c in m.getSelectables<ENMSelectable>().Where(c => c != m))
                    if (c.GetBoundingBox() != null)
                        box.Add(c.GetBoundingBox());
            return new ModelBoundingBox { bb = new RayBox(box.MinVector, box.MaxVector) };
        }
    }
}
