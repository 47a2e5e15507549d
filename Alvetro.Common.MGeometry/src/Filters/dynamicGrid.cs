/*
 * Stores a sparse grid of integers indexed by signed coordinates. The grid grows in any direction
 * on write, and reads outside it return 0. Rows are created on first write. getMaxVal finds the
 * cells that hold the largest value.
 */
using System;

namespace Alvetro.Common.MGeometry.Filters
{
  class dynamicGrid
  {
    /// <summary>
    /// An array window that begins at xmin; reads outside the window return default(T).
    /// </summary>
    class row<T>
    {
      private T[] vals = new T[10];
      private int xmin;

      /// <summary>
      /// Growing downward leaves 10 spare slots below x. Example: xmin 0, length 10 and x -5 give a
      /// new length of 35; the old values move to index 15 and xmin becomes -15, so x -5 sits at
      /// index 10.
      /// </summary>
      private void ensureValue(int x)
      {
        if (x < xmin)
        {
          T[] t = new T[xmin - x + vals.Length + 20];
          Array.Copy(vals, 0, t, xmin - x + 10, vals.Length);
          xmin = x - 10;
          vals = t;
        }
        if (x - xmin >= vals.Length)
        {
          Array.Resize(ref vals, x - xmin + 20);
        }
      }

      public T this[int x]
      {
        get
        {
          if (x < xmin)
            return default(T);
          if (x >= vals.Length + xmin)
            return default(T);
          return vals[x - xmin];
        }

        set
        {
          ensureValue(x);
          vals[x - xmin] = value;
        }
      }

      public int minx() => xmin;
      public int maxx() => xmin + vals.Length;
    }

    private row<row<int>> data = new row<row<int>>();

    internal void drain()
    {
      data = new row<row<int>>();
    }

    /// <summary>
    /// Scans every allocated cell, including unset zeros inside the windows. It records up to n
    /// coordinates of cells equal to the maximum and starts over when a larger value appears. It
    /// returns how many it recorded, at most n. iy and ix must hold n entries.
    /// </summary>
    internal int getMaxVal(int[] iy, int[] ix, int n)
    {
      int c = 0;
      int maxval = int.MinValue;
      for (int y = data.minx(); y < data.maxx(); y++)
      {
        row<int> row = data[y];
        if (row != null)
          for (int x = row.minx(); x < row.maxx(); x++)
          {
            int val = row[x];
            if (val >= maxval)
            {
              if (val > maxval)
              {
                c = 0;
                maxval = val;
              }
              if (c < n)
              {
                ix[c] = x;
                iy[c] = y;
                c++;
              }
            }
          }
      }
      return c;
    }

    public int this[int y, int x]
    {
      get
      {
        var row = this.data[y];
        if (row == null)
          return 0;
        return row[x];
      }

      set
      {
        var row = this.data[y];
        if (row == null)
        {
          row = new row<int>();
          this.data[y] = row;
        }
        row[x] = value;
      }
    }

    /// <summary>
    /// Creates the row on first touch, like the indexer's setter.
    /// </summary>
    public void inc(int y, int x)
    {
      var row = this.data[y];
      if (row == null)
      {
        row = new row<int>();
        this.data[y] = row;
      }
      row[x]++;
    }
  }



}
