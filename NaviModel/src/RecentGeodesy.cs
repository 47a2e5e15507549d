/*
 * Keeps a most-recent-first list of up to 20 reference systems in RecentGeodesy.xml under the
 * program data folder, plus one default geodesy in DefaultGeodesy.xml. GeodesyChanged moves the
 * given system to the top of the file, and UpdateRecent then reloads the file into the cached
 * _recent list. GetRecentGeodesies fills that cache on first use. GetDefaultGeodesy falls back
 * through several configuration files and writes the one it picks as the new default.
 */
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NaviModel
{
	public static class RecentGeodesy
	{
		static string recentXml = Path.Combine(EUtil.GetProgramDataFolder(), "RecentGeodesy.xml");
		static string defaultXml = Path.Combine(EUtil.GetProgramDataFolder(), "DefaultGeodesy.xml");
		/// <summary>
		/// Cache of the recent file's entries, in file order; null until the first load, so readers
		/// call UpdateRecent first.
		/// </summary>
		static List<AlvetroReferenceSystem> _recent = null;
		static object _lock = new object();

		public static void SetDefaultGeodesy(SimpleGeodesy geodesy)
		{
			if (geodesy != null)
				EFile.WriteAllText(defaultXml, geodesy.Save());
		}

		public static void GeodesyChanged(SimpleGeodesy geodesy)
		{
			if (_recent == null)
				UpdateRecent();
			lock (_lock)
			{
				// The index into the cached list is used as the position of the matching element
				// in the XML, so both must hold the same order.
				int ix = _recent.IndexOf(geodesy.GetAlvetroReferenceSystem());
				XDocument d = XDocument.Load(recentXml);
				if (ix >= 0)
					d.Root.Elements().ToList()[ix].Remove();
				// The newest choice always goes first; entries past the twentieth are dropped
				// below, so the oldest fall off.
				d.Root.AddFirst(geodesy.GetAlvetroReferenceSystem().Save());
				if (d.Root.Elements().Count() > 20)
				{
					foreach (var e in d.Root.Elements().Skip(20))
						e.Remove();
				}
				try
				{
					d.Save(recentXml);
				}
				catch (Exception ex)
				{
					ECrashLog.sLogMessage("Could not save geodesy " + recentXml + " " + ex + " " + ex.Message);
				}
			}
			UpdateRecent();
		}

		/// <summary>
		/// Creates an empty "recent" root file when none exists. Any exception is swallowed, and
		/// the entries read before it are still published.
		/// </summary>
		private static void UpdateRecent()
		{
			List<AlvetroReferenceSystem> recent = new List<AlvetroReferenceSystem>();
			lock (_lock)
			{
				try
				{
					XDocument d;
					if (!File.Exists(recentXml))
					{
						d = new XDocument(new XElement("recent"));
						d.Save(recentXml);
					}
					else
					{
						d = XDocument.Load(recentXml);
					}
					if (d.Root != null)
					{
						foreach (var geoElm in d.Root.Elements())
						{
							AlvetroReferenceSystem rs = AlvetroReferenceSystem.Load(geoElm);
							recent.Add(rs);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// A fresh list replaces the cache as a whole instead of being changed in place.
			_recent = recent;
		}

		public static List<AlvetroReferenceSystem> GetRecentGeodesies()
		{
			if (_recent == null)
				UpdateRecent();
			return _recent;
		}

		/// <summary>
		/// Tries the saved default XML first, then Geodesy.conf in program data, then Geodesy.conf
		/// in the install folder, then Geodesy.ini, then the built-in default.
		/// </summary>
		public static AlvetroReferenceSystem GetDefaultGeodesy()
		{
			if (File.Exists(defaultXml))
			{
				XDocument d = XDocument.Load(defaultXml);
				return AlvetroReferenceSystem.Load(d.Root);
			}

			SimpleGeodesy g = null;
			string data = Path.Combine(EUtil.GetProgramDataFolder(), "Geodesy.conf");
			if (File.Exists(data))
				g = SimpleGeodesy.Load(EFile.ReadAllText(data));

			if (g == null)
			{
				string install = Path.Combine(EUtil.GetInstallFolder(), "Geodesy.conf");
				if (File.Exists(install))
					g = SimpleGeodesy.Load(EFile.ReadAllText(install));
			}

			if (g == null)
			{
				string geoIni = EUtil.GetInstallFolder() + "\\Geodesy\\Geodesy.ini";
				if (File.Exists(geoIni))
					g = new SimpleGeodesy(Geodesy.load(EFile.ReadAllText(geoIni)).getReferenceSystem());
			}
			if (g == null)
				g = SimpleGeodesy.DefaultGeodesy();
			// Saving the chosen geodesy means later calls find defaultXml and stop at the first
			// check.
			SetDefaultGeodesy(g);
			return g.GetAlvetroReferenceSystem();
		}

		


	}
}
