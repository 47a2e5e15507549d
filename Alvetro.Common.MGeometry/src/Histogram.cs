using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
	/// <summary>
	/// Represents a histogram of unique integer values.
	/// 2^32 different values stored in a tree like DS, to store values efficiently.
	/// </summary>
	public class Histogram
	{
		Node root;
		/// <summary>
		/// Initializes a new instance of the Histogram class.
		/// </summary>
		public Histogram()
		{
			this.resetAll();
		} // Histogram()

		
		/// <summary>
		/// Add a value to the histogram.
		/// </summary>
		public void add(int i)
		{
			lock (root)
			{
				root.add(i);
			}
		} // add()

		/// <summary>
		/// Add multiple values to the histogram.
		/// </summary>
		public void addRange(IList<int> dataArray)
		{
			lock (root)
			{
				root.addRange(dataArray);
			}
		} // addRange()

		/// <summary>
		/// Add multiple values to the histogram.
		/// </summary>
		public void addRange(List<int> dataArray)
		{
			lock (root)
			{
				root.addRange(dataArray);
			}
		} // addRange()

		/// <summary>
		/// Remove a value from the histogram.
		/// </summary>
		public void remove(int i)
		{
			lock (root)
			{
				root.remove(i);
			}
		} // remove()

		/// <summary>
		/// Get the average value of all values in the histogram.
		/// </summary>
		public double getAverage()
		{
			// An empty histogram reports 1e300 instead of dividing by zero.
			if (this.root.num == 0) return 1e300;
			long rootSum = 0;
			long rootNum = 0;
			lock (this.root)
			{
				root.sumAndNum(ref rootSum, ref rootNum);
			}
			if (rootNum == 0) return 1e300;
			return (double)rootSum / (double)rootNum;
		} // getAverage()

		/// <summary>
		/// Gets the value in the histogram that is at the index i when all values are sorted.
		/// </summary>
		public int getMedian(double fraction)
		{
			// An empty histogram returns int.MinValue.
			if (this.IsEmpty) return int.MinValue;

			int median = 0;
			// The fraction picks a rank in sorted order. A negative fraction gives rank 0, 1 or
			// more gives the last rank, and the 0.9999999999 factor keeps rank num * fraction
			// below num.
			if (fraction >= 0)
			{
				if (fraction >= 1)
					median = (int)this.root.num - 1;
				else
					median = (int)(this.root.num * fraction * 0.9999999999);
			}
			lock (this.root) { return root.getMedio(median, 0); }
		} // getMedian()

		/// <summary>
		/// Data from this <see cref="Histogram"/> that is within the range from-to is spread
		/// uniformly over the given <see cref="System.UInt32"/> array.
		/// This function fails if from and to are not integer values.
		/// </summary>
		public void getRange(double from, double to, ref uint[] outputArray)
		{
			// A missing output array gets one cell per integer from "from" to "to". A supplied
			// array is cleared and reused at its own length.
			if (outputArray == null)
				outputArray = new uint[(int)((to - from) + 1)];
			else
				Array.Clear(outputArray, 0, outputArray.Length);

			if (this.IsEmpty) return;
			lock (this.root) { this.root.getRange(from, to, ref outputArray); }
		} // getRange()

		/// <summary>
		/// If the number of values becomes too large this function can be used to free memory.
		/// The returned list contains all unique values and the amount of their occurrence in
		/// the histogram at the time the function was called.
		/// </summary>
		public List<Entry> GetData()
		{
			List<Entry> v = new List<Entry>();
			try
			{
				// An empty root has no children and yields an empty list. Any exception during the
				// walk is swallowed and the entries gathered so far are returned.
				if (this.root.children != null)
				{
					this.root.getData(v);
				}
			}
			catch (Exception) { }
			return v;
		} // getData()

		/// <summary>
		/// Reset this <see cref="Histogram"/> so it appears empty.
		/// </summary>
		public void resetAll()
		{
			// The root covers all 2^32 int values starting at int.MinValue. Each level splits its
			// range into 256 children, so the sizes go 2^32, 2^24, 2^16, 2^8, and 256-wide nodes
			// are the leaves holding counts.
			this.root = new Node(int.MinValue, (long)uint.MaxValue + 1);
		} // resetAll()

		public uint MaxCount { get { return IsEmpty ? 0 : this.root.MaxCount; } }
		public uint MinCount { get { return IsEmpty ? 0 : this.root.MinCount; } }
		public long MaxRange { get { return IsEmpty ? long.MinValue : this.root.MaxRange; } }
		public long MinRange { get { return IsEmpty ? long.MaxValue : this.root.MinRange; } }
		public bool IsEmpty { get { return this.root.num == 0; } }

		public uint getCount(int v)
		{
			if (IsEmpty) return 0;
			Node n = this.root;
			int index;
			// Descends the same path that add uses. A missing child means the value was never
			// added, so its count is 0.
			while (n.size != 256)
			{
				long childSize = n.size / (long)256;
				index = (int)((v - n.i0) / childSize);
				if (n.children[index] == null) return 0;
				n = n.children[index];
			}

			// n.size == 256
			index = (int)(v - n.i0);
			return n.values[index];

		} // getCount()

		/// <summary>
		/// Number of values in the histogram.
		/// </summary>
		public uint numValues()
		{
			return this.root.numValues();
		} // numValues()

		/// <summary>
		/// Percentage of the values in the histogram that are below p.
		/// </summary>
		public double getPercentBelow(int p)
		{
			uint total = numValues();
			if (total == 0) return 0;
			uint below = 0;
			this.root.numBelow(p, ref below);
			return 100.0 * below / total;
		} // getPercentBelow()

		/// <summary>
		/// Number of distinct values in the histogram.
		/// </summary>
		public int numUniqueValues()
		{
			return this.root.numUniqueValues();
		} // numUniqueValues()

		[System.Diagnostics.DebuggerDisplay("value={value}, count={count}")]
		public class Entry
		{
			public long value;
			public uint count;
		}

		class Node
		{
			/// <summary>
			/// How many values are stored in this node or below.
			/// </summary>
			public uint num;

			uint m_nMinCount = 0;
			uint m_nMaxCount = 0;

			/// <summary>
			/// The first value of the range covered by this node.
			/// </summary>
			internal long i0;

			/// <summary>
			/// The number of values in the range covered by this node.
			/// </summary>
			internal long size;

			/// <summary>
			/// Child nodes.
			/// </summary>
			internal Node[] children;

			/// <summary>
			/// Values stored in this node.
			/// </summary>
			internal uint[] values;

			public Node(long i0, long size)
			{
				this.i0 = i0;
				this.size = size;
			} // Node()

			public void sumAndNum(ref long sum, ref long num)
			{
				if (children != null)
				{
					for (int c = 0; c < children.Length; c++)
					{
						var child = children[c];
						if (child != null)
							child.sumAndNum(ref sum, ref num);
					}
				}
				else
				{
					var v = i0;
					for (int c = 0; c < values.Length; c++)
					{
						num += values[c];
						// The product is computed in long, so large counts times large values do
						// not wrap in 32 bits.
						sum += values[c] * v;
						v++;
					}
				}
			}

			public void add(int v)
			{
				// num counts every stored occurrence in this subtree and is raised before
				// descending, so every ancestor includes the new value.
				num++;
				if (this.size == 256)
				{
					if (this.values == null)
						this.values = new uint[256];

					int index = (int)(v - this.i0);
					this.values[index]++;
					if (this.values[index] > m_nMaxCount)
								this.m_nMaxCount = this.values[index];
					this.updateMinCount();

				}
				else
				{
					if (this.children == null)
						this.children = new Node[256];

					long childSize = this.size / (long)256;
					// The child slot is the offset from the node start divided by the child width.
					// For example, in the root the width is 2^24, so v = int.MinValue + 2^24 goes
					// to slot 1.
					int index = (int)((v - this.i0) / childSize);
					if (this.children[index] == null)
						this.children[index] = new Node(this.i0 + index * childSize, childSize);

					this.children[index].add(v);
					// The maximum count propagates upward on add, so the root always holds the
					// largest single-value count after adds.
					if (this.children[index].m_nMaxCount > this.m_nMaxCount)
						this.m_nMaxCount = this.children[index].m_nMaxCount;
					this.updateMinCount();
				}
			} // add()

			internal void addRange(IList<int> dataArray)
			{
				if (dataArray == null)
					return;
				for (int p = 0, n = dataArray.Count; p < n; p++)
				{
					this.add(dataArray[p]);
				}
			} // addRange()

			public void remove(int v)
			{
				if (this.num <= 0)
					return;

				this.num--;

				if (this.children == null)
				{
					// Se é uma folha (não existem filhos dela) e esta foi inicializada
					//  Remove valor do array na posição correta.
					// Senão nada há para remover (Node esta vazia!)
					if (this.values != null)
					{
						int index = (int)(v - this.i0);
						this.values[index]--;

						// After a removal the maximum is rebuilt from scratch, because the removed
						// value may have been the one holding it.
						this.m_nMaxCount = 0;
						this.m_nMinCount = 0;
						for (int x = 0; x < this.values.Length; x++)
							if (this.values[x] > this.m_nMaxCount)
								this.m_nMaxCount = this.values[x];
						this.updateMinCount();
					}
				}
				else
				{
					this.m_nMaxCount = 0;
					this.m_nMinCount = 0;
					for (int x = 0; x < this.children.Length; x++)
					{
						var child = this.children[x];
						if (child != null)
						{
							if (v >= child.i0 && v < (child.i0 + child.size))
								child.remove(v);

							if (child.m_nMinCount < this.m_nMinCount)
								this.m_nMinCount = child.m_nMinCount;

							if (child.m_nMaxCount > this.m_nMaxCount)
								this.m_nMaxCount = child.m_nMaxCount;
						}
					}
					this.updateMinCount();
				}
			} // remove()

			private void updateMinCount()
			{
				this.m_nMinCount = 0;
				if (this.children == null)
				{
					if (this.values == null) return;
					for (int x = 0; x < this.values.Length; x++)
						if (this.values[x] > 0 && (this.m_nMinCount == 0 || this.values[x] < this.m_nMinCount))
							this.m_nMinCount = this.values[x];
				}
				else
				{
					for (int x = 0; x < this.children.Length; x++)
					{
						var child = this.children[x];
						if (child != null && child.num > 0 && (this.m_nMinCount == 0 || child.m_nMinCount < this.m_nMinCount))
							this.m_nMinCount = child.m_nMinCount;
					}
				}
			} // updateMinCount()

			public int getMedio(int index, uint numbefore)
			{
				if (this.children != null)
				{
					for (int x = 0; x < 256; x++)
					{
						var child = this.children[x];
						if (child != null)
						{
							// Children are visited in ascending value order, so the first child
							// whose cumulative count passes the index holds the value of that
							// rank.
							if (numbefore + child.num > index)
								return child.getMedio(index, numbefore);

							numbefore += child.num;
						}
					}
				}
				else
				{
					for (int x = 0; x < 256; x++)
					{
						if (numbefore + values[x] > index)
							return (int)this.i0 + x;

						numbefore += values[x];
					}
				}
				return 0; // nao existem valores na arvore
			} // getMedio()

			internal void getRange(double from, double to, ref uint[] outputArray)
			{
				// A Node's data can not be inside this range!
				if (this.i0 > to)
					return;

				if (this.i0 + this.size - 1 < from)
					return;

				if (this.children != null)
				{
					foreach (Node child in this.children)
					{
						if (child != null)
							child.getRange(from, to, ref outputArray);
					}
					return;
				}

				long vMin = this.i0; // node's data minimum value

				// Values in from..to are mapped linearly onto the output cells. Each cell keeps
				// the largest count landing in it, not the sum.
				double scaleFactor = (double)(outputArray.Length - 1) / (to - from);
				for (int m = 0; m < this.values.Length; m++)
				{
					if (this.values[m] != 0)
					{
						//convert x, based on x = x - min / (max - min);
						int x = (int)(((m + vMin) - from) * scaleFactor);
						if (0 <= x && x < outputArray.Length)
							if (this.values[m] > outputArray[x])
								outputArray[x] = this.values[m];
					}
				}
			} // getRange()

			public uint MaxCount { get { return this.m_nMaxCount; } }
			public uint MinCount { get { return this.m_nMinCount; } }
			public long MinRange { get { return MinRangeValue; } }
			long MinRangeValue
			{
				get
				{
					if (this.children == null)
					{
						for (int c = 0, n = values.Length; c < n; c++)
							if (values[c] > 0)
								return c + i0;
					}
					else
					{
						foreach (Node child in this.children)
							if (child != null && child.num > 0)
								return child.MinRangeValue;
					}
					return long.MaxValue;
				}
			}
			public long MaxRange { get { return MaxRangeValue; } }
			long MaxRangeValue
			{
				get
				{
					if (this.children == null)
					{
						for (int c = values.Length - 1; c >= 0; c--)
							if (values[c] > 0)
								return c + i0;
					}
					else
					{
						for (int c = children.Length - 1; c >= 0; c--)
							if (children[c] != null && children[c].num > 0)
								return children[c].MaxRangeValue;
					}
					return long.MinValue;
				}
			}

			internal void getData(List<Entry> v)
			{
				if (this.children != null)
				{
					foreach (Node child in children)
					{
						if (child != null)
							child.getData(v);
					}
				}
				else
				{
					for (int c = 0; c < this.values.Length; c++)
					{
					if (this.values[c] > 0)
					{
						Entry e = new Entry();
						e.value = this.i0 + c;
						e.count = this.values[c];
						v.Add(e);
					}
				    }
				}
			} // getData()

			internal uint numValues()
			{
				return this.num;
			}

			internal void numBelow(int p, ref uint numBelow)
			{
				if (this.i0 > p)
				{
					// dados deste node estão acima de p
					return;
				}

				if (this.children != null)
				{
					// este node é composto por filhos
					foreach (Node child in children)
					{
						if (child != null)
							child.numBelow(p, ref numBelow);
					}
				}
				else
				{
					if (this.values != null)
					{
						// este node tem valores associados
						for (int c = 0; c < this.values.Length; c++)
							if (this.i0 + c < p)
								numBelow += this.values[c];
					}
				}
			} // numBelow()

			internal int numUniqueValues()
			{
				int n = 0;
				if (this.children != null)
				{
					foreach (Node child in children)
					{
						if (child != null)
							n += child.numUniqueValues();
					}
				}
				else
				{
					if (this.values != null)
					{
						// this node is made up of values
						for (int c = 0; c < this.values.Length; c++)
							if (this.values[c] > 0)
								n++;
					}
				}
				return n;
			} // numUniqueValues()

		} // class Node
	}
}
