/*
 * Detects whether an SBD file holds TruePix data by scanning its first packets for a type-10
 * packet whose payload starts with the TPX0 tag. It also provides the byte-against-string prefix
 * comparison used by the R2Sonic readers.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Watercolumn.R2Sonic
{
	class TruePix
	{
		public static bool IsTruePixSbdFile(string fn)
		{
			bool r = false;


			// Any exception while opening or scanning is swallowed, and the file then counts as
			// not TruePix.
			try
			{
				SBDFile f = new SBDFile();
				if (!f.open(fn)) return false;



				r = hasTruePix(f);

				f.close();
			}
			catch (Exception) 
			{
			}

			return r;
		}

		private static bool hasTruePix(SBDFile f)
		{
			int count = 0;
			while (true)
			{

				SBDFile.PacketHead8_0 h;
				List<SBDFile.SubPacket6_0> sp;
				if (!f.readNextPacket(out h, out sp)) break;


				count++;
				if (h.spec[0] == 10 && TruePix.IsOnString(f.peak(4), "TPX0"))
				{
					return true;
				}

				if (count == 100) return false; //Stop after the 100 first packets.

				f.skipPacket();

			}
			return false;
		}


		public static bool IsOnString(byte[] data, string name, int pos = 0)
		{
			for (int i = 0; i < name.Length; i++)
			{
				// Each byte is compared with the char's code, so data must hold at least pos plus
				// name.Length bytes.
				byte a = data[pos + i];
				char b = name[i];
				if (a != b) return false;
			}

			return true;

		}


	}
}
