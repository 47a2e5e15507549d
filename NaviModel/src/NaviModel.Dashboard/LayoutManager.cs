using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;

namespace NaviModel.Dashboard
{
    /// <summary>
    /// How a dashboard view splits its area into one tile per widget (the view's "Strategy" option).
    /// SplitGrid returns the tiles in widget order; GetHash changes when the layout would change.
    /// </summary>
    public abstract class LayoutManager : ESerializable
    {
        public abstract ERectangle[] SplitGrid(ERectangle area, List<Widget> widgets, double spacing);

        public virtual int GetHash() => GetTypeName().GetHashCode();

        public abstract string GetTypeName();

        public override string ToString() => GetTypeName();

        public virtual void Serialize(ESerializer ser)
        {
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }

        /// <summary>cols x rows cells filling area, row by row, spacing between cells.</summary>
        protected static ERectangle[] Grid(ERectangle area, int count, int cols, double spacing, double cellW, double cellH)
        {
            var result = new ERectangle[count];
            for (int i = 0; i < count; i++)
            {
                int col = i % cols, row = i / cols;
                result[i] = new ERectangle(area.Left + col * (cellW + spacing), area.Top + row * (cellH + spacing), cellW, cellH);
            }
            return result;
        }

        protected static double CellSize(double length, int cells, double spacing) => Math.Max(0, (length - (cells - 1) * spacing) / cells);
    }

    /// <summary>Square tiles, as large as fit all widgets in the area.</summary>
    public class Squares : LayoutManager
    {
        public override string GetTypeName() => "Squares";

        public override ERectangle[] SplitGrid(ERectangle area, List<Widget> widgets, double spacing)
        {
            int n = widgets.Count;
            if (n == 0) return new ERectangle[0];
            double best = 0; int bestCols = 1;
            for (int cols = 1; cols <= n; cols++)
            {
                int rows = (n + cols - 1) / cols;
                double side = Math.Min(CellSize(area.Width, cols, spacing), CellSize(area.Height, rows, spacing));
                if (side > best) { best = side; bestCols = cols; }
            }
            return Grid(area, n, bestCols, spacing, best, best);
        }
    }

    /// <summary>Tiles of one size filling the whole area, in the grid whose cells are closest to square.</summary>
    public class Rectangles : LayoutManager
    {
        public override string GetTypeName() => "Rectangles";

        public override ERectangle[] SplitGrid(ERectangle area, List<Widget> widgets, double spacing)
        {
            int n = widgets.Count;
            if (n == 0) return new ERectangle[0];
            int cols = Math.Max(1, Math.Min(n, (int)Math.Round(Math.Sqrt(n * area.Width / Math.Max(1, area.Height)))));
            int rows = (n + cols - 1) / cols;
            return Grid(area, n, cols, spacing, CellSize(area.Width, cols, spacing), CellSize(area.Height, rows, spacing));
        }
    }

    /// <summary>One full-width row per widget.</summary>
    public class ListView : LayoutManager
    {
        public override string GetTypeName() => "ListView";

        public override ERectangle[] SplitGrid(ERectangle area, List<Widget> widgets, double spacing)
        {
            int n = widgets.Count;
            if (n == 0) return new ERectangle[0];
            return Grid(area, n, 1, spacing, area.Width, CellSize(area.Height, n, spacing));
        }
    }

    /// <summary>Rows of equal height; each row shares its width among its widgets (the last row takes the rest).</summary>
    public class AutoSize : LayoutManager
    {
        public override string GetTypeName() => "AutoSize";

        public override ERectangle[] SplitGrid(ERectangle area, List<Widget> widgets, double spacing)
        {
            int n = widgets.Count;
            if (n == 0) return new ERectangle[0];
            int cols = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(n * area.Width / Math.Max(1, area.Height))));
            int rows = (n + cols - 1) / cols;
            double cellH = CellSize(area.Height, rows, spacing);
            var result = new ERectangle[n];
            for (int row = 0, i = 0; row < rows; row++)
            {
                int inRow = Math.Min(cols, n - i);
                double cellW = CellSize(area.Width, inRow, spacing);
                for (int c = 0; c < inRow; c++, i++)
                    result[i] = new ERectangle(area.Left + c * (cellW + spacing), area.Top + row * (cellH + spacing), cellW, cellH);
            }
            return result;
        }
    }
}
