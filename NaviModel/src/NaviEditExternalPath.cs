using System;

namespace NaviModel
{
	public class NaviEditExternalPath : ExternalPath
	{
		public string server;
		public string database;

		public static string formatExternalPath(string server, string database, int block)
		{
			return "naviedit://" + server + ";" + database + (block == int.MinValue ? "" : ";" + block.ToString());
		}
		public int block = int.MinValue;
		public NaviEditExternalPath(string s)
		{
			try
			{
				if (s.StartsWith("naviedit://"))
				{
					s = s.Substring(11);
				}
				var parts = s.Split(';');
				if (parts.Length > 1)
				{
					server = parts[0];
					database = parts[1];
					if (parts.Length > 2)
					{
						// Parts beyond the third are ignored; a non-numeric block is caught and
						// turns into the generic exception below.
						block = Int32.Parse(parts[2]);
					}
					return;
				}        
			}
			catch (Exception) { }
			throw new Exception("Couldn't resolve NaviEdit path from " + s);
		}
		public override string ToString()
		{
			return formatExternalPath(server, database, block);
		}
		public string asString()
		{
			return formatExternalPath(server, database, block);
		}
		public static NaviEditExternalPath fromString(string s)
		{
			if (s == null)
			{
				return null;
			}
			if (!s.StartsWith("naviedit://"))
			{
				return null;
			}
			try
			{
				return new NaviEditExternalPath(s);
			}
			catch (Exception) { }
			return null;
		}
		public static bool isExternalPath(string s)
		{
			// Requires exactly two semicolons, so a path without a block, which fromString
			// accepts, does not count here.
			return s.StartsWith("naviedit://") && hasThreeTokens(s);
		}
		static bool hasThreeTokens(string s)
		{
			int semiColons = 0;
			foreach (var c in s)
			{
				if (c == ';')
				{
					semiColons++;
				}
			}
			return semiColons == 2;
		}
	}
}
