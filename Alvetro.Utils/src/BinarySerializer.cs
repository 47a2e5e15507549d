/*
 * Lets one sequence of serialize calls both load and save: made by read, each call fills the ref
 * from the stream; made by write, it writes the value. The call order must match in both
 * directions.
 */
using System.IO;


namespace Alvetro.Utils
{
	public class BinarySerializer
	{
		BinaryReader br;
		BinaryWriter bw;

		public static BinarySerializer read(BinaryReader br) { return new BinarySerializer() { br = br }; }
		public static BinarySerializer write(BinaryWriter bw) { return new BinarySerializer() { bw = bw } ; }

		public void serialize(ref int k) { if (br != null) k = br.ReadInt32(); else bw.Write(k); }
		public void serialize(ref long k) { if (br != null) k = br.ReadInt64(); else bw.Write(k); }
		public void serialize(ref float k) { if (br != null) k = br.ReadSingle(); else bw.Write(k); }
	}
}
