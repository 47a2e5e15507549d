/*
 * Treats an int[] of x, y and level as a tile address and derives its parent, its packed x-y key
 * and the quadrant a child occupies. TileToolsQuickTest checks parent and child against fixed
 * cases.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
	public static class TileTools
	{
		/// <summary>
		/// True only when both arrays exist, have three entries and match. The three-number
		/// overload below does no such checks.
		/// </summary>
		public static bool equals(this int[]a, int[] b){
			return (a != null)&&(b != null)&&(a.Length==3 && b.Length==3)&& (a[0] == b[0]) && (a[1] == b[1]) && (a[2] == b[2]);
		}
		public static bool equals(this int[]map, int x, int y, int z){
			return map [0] == x && map [1] == y && map [2] == z;
		}

		public static int[] parent(this int[]xyz)
		{
			// C# division truncates toward zero, so -11 and -10 both give -5, and -1 and 0 both
			// give 0.
			int x = xyz[0] / 2;
			int y = xyz[1] / 2;
			int z = xyz[2] - 1;
			return new int[]{ x,y,z};
		}


		public static long pack(this int[]xyz) {
			return Geometry.pack(xyz [0], xyz [1]);
		}
		public static int child(this int[]parentmap, int[]childmap)
		{
			int ret = 0;
			// At level 0 the quadrant comes from the child's sign, with x >= 0 adding 1 and y >= 0
			// adding 2. This fits the children -1 and 0 that parent() maps to 0. Deeper, an odd
			// coordinate adds 1 or 2, and because C# % keeps the sign, -11 % 2 is -1 and still
			// counts as odd.
			if (parentmap [2] == 0) {
				if (childmap [0] >= 0) {
					ret++;
				}
				if (childmap [1] >= 0) {
					ret += 2;
				}
			} else {
				if (childmap [0] % 2 != 0) {
					ret++;
				}
				if (childmap [1] % 2 != 0) {
					ret += 2;
				}
			}
			return ret;
		}
	}

	public class TileToolsQuickTest
	{
		public static bool parent()
		{
			// Every check runs, and &= keeps the result true only if all of them pass.
			var ret = true;
			ret &= TileTools.equals (new int[]{ 10, 20, 26}.parent (), 5, 10, 25);
			ret &= TileTools.equals (new int[]{ 11, 20, 26}.parent (), 5, 10, 25);
			ret &= TileTools.equals (new int[]{ -10, -20, 26}.parent (), -5, -10, 25);
			ret &= TileTools.equals (new int[]{ -11, -21, 26}.parent (), -5, -10, 25);

			ret &= TileTools.equals (new int[]{ -1, -1, 1}.parent (), 0, 0, 0);
			ret &= TileTools.equals (new int[]{ 0, -1, 1}.parent (), 0, 0, 0);
			ret &= TileTools.equals (new int[]{ -1, 0, 1}.parent (), 0, 0, 0);
			ret &= TileTools.equals (new int[]{ 0, 0, 1}.parent (), 0, 0, 0);

			return ret;
		}

		public static bool childindex()
		{
			var ret = true;
			var map = new int[] { 10, 20, 25};
			{

				ret &= map.child (new int[] { 20, 40, 26}) == 0;
				ret &= map.child (new int[] { 21, 40, 26}) == 1;
				ret &= map.child (new int[] { 20, 41, 26}) == 2;
				ret &= map.child (new int[] { 21, 41, 26}) == 3;
			}
			{
				map = new int[3];
				ret &= map.child (new int[] { -1, -1, 1}) == 0;
				ret &= map.child (new int[] { 0, -1, 1}) == 1;
				ret &= map.child (new int[] { -1, 0, 1}) == 2;
				ret &= map.child (new int[] { 0, 0, 1}) == 3;
			}

			return ret;
		}
	}
}
