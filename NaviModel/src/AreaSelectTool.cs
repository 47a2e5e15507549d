using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// An area tool that starts at once and hands the area the user draws (cm) to a callback; the
    /// tool closes when the callback returns true.
    /// </summary>
    public class AreaSelectTool : AreaTool
    {
        private readonly Func<List<EVector3D>, bool> onArea;
        private readonly string name;

        public AreaSelectTool(Func<List<EVector3D>, bool> onArea, string name)
        {
            this.onArea = onArea;
            this.name = name;
            GlobalSingleton.DataModel.SetInputListener(this, this, "AddFix.cur");
        }

        protected override void execute(List<EVector3D> area_cm)
        {
            if (onArea(area_cm))
                CloseTool();
        }

        public override string ToString()
        {
            return name;
        }
    }
}
