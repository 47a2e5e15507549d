/*
 * Holds the cleaning and intensity choices for a point import, lets a host build option controls
 * from them, persists them through ESettingsFile and summarises them as text. ExposeGui binds
 * fields by reference, so edits land directly on this object. ListSettings serves both loading and
 * saving, and converts older integer centimetre keys on load. The intensity normalization flag is
 * not a field but a value in the current user's registry, read and written through the static
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroNor;
using Alvetro.Utils;
using Microsoft.Win32;

namespace Alvetro.DBIO
{
	public class ImportOptions : ISettingsObject, AutoForm.Host
	{
		public bool calcScore;
		public bool applyEc3D;
		public bool needIntensity = true;
		public bool applyScore = true;
		
		public double scoreThreshold_m = 0.08;
		public double ec3dMinThreshold_m = 0.08;
		public double ec3dMaxThreshold_m = 0.08;
		public string ec3dmethod = "";
		
		/// <summary>
		/// These are the choices for the method combo; loading a file without a method picks the
		/// second entry.
		/// </summary>
		private List<string>
			ec3dnames =
				new List<string> { "Distance to median surface", "Distance to average", "Number of points within a sphere", "Fraction of points within a cylinder", "Distance to nearest point", "Median distance to multiple points", "Median Z distance to multiple points", "Vertical cluster" };

		public ImportOptions(bool loadFromRecentFile=false)
		{
			if (loadFromRecentFile)
				loadRecent();
		}

		public void ExposeGui(AutoControl.Handler v)
		{
			v.Section("Cleaning");
			v.Check("Calculate S-CAN score", ref calcScore);
			// Apply and its threshold are shown only while scoring is on, and the threshold only
			// while Apply is checked.
			if (calcScore)
			{
				v.Check("Apply", ref applyScore);
				if (applyScore)
					v.DoubleWithXYUnit("Threshold", ref scoreThreshold_m);
			}

			v.Check("Apply EC-3D", ref applyEc3D);
			if (applyEc3D)
			{
				v.Combo("Method", ref ec3dmethod, ec3dnames, (Func<string, string>) null, false, null, true, true);
				v.DoubleWithXYUnit("Threshold min", ref ec3dMinThreshold_m);
				v.DoubleWithXYUnit("Threshold max", ref ec3dMaxThreshold_m);
			}
			v.Section("Intensity");
			
			{
				v.Check("Read Intensity", ref needIntensity);
				{
					bool normalized;
					// The normalize check appears only when the registry value already exists, and
					// its state is written back each time the controls are built.
					if (ImportOptions.HasV6ReaderSidescanAgcRegKey(out normalized))
					{
						v.Check("Normalize intensities", ref normalized);
						ImportOptions.SetV6ReaderSidescanAgcRegKey(normalized);
					}
				}
			}
		}

		/// <summary>
		/// Writes the sidescan auto gain registry value.
		/// </summary>
		public static void SetV6ReaderSidescanAgcRegKey(bool normalizationIsEnabled)
		{
			// OpenSubKey returns null when the key is absent, so nothing is created or written
			// then.
			using (RegistryKey _res = RegistryKeyGetV6ReaderKey())
			{
				if (_res == null)
					return;

				_res.SetValue("autogaindtm", normalizationIsEnabled, RegistryValueKind.DWord);
			}
		}

		/// <summary>
		/// Checks the current user's registry for the sidescan auto gain value and returns its content in normalizationIsEnabled.
		/// </summary>
		public static bool HasV6ReaderSidescanAgcRegKey(out bool normalizationIsEnabled)
		{
			normalizationIsEnabled = false;
			using (RegistryKey _res = RegistryKeyGetV6ReaderKey())
			{
				if (_res == null)
					return false;

				try
				{
					var _valueNames = _res.GetValueNames();
					var _foundKey = false;
					// Names are lowercased with the invariant culture so the value is found
					// whatever its casing.
					foreach (string _name in _valueNames)
					{
						if (!_name.ToLower(System.Globalization.CultureInfo.InvariantCulture)
							.Equals("autogaindtm", StringComparison.InvariantCulture))
						{
							continue;
						}
						_foundKey = true;
						break;
					}
					if (_foundKey)
					{
						normalizationIsEnabled = Convert.ToBoolean(_res.GetValue("autogaindtm"));
					}
					return _foundKey;
				}
				catch
				{
					// ignored
				}
				// Any registry error during the lookup is swallowed and reported as the value not
				// being present.
				return false;
			}
		}
		
		private static RegistryKey RegistryKeyGetV6ReaderKey()
		{
			return Registry.CurrentUser.OpenSubKey("SOFTWARE\\ALVETRO\\V6Reader\\Sidescan", true);
		}

		public ImportOptions clone()
		{
			// Passes false so the copy does not load the recent file before its fields are set.
			return new ImportOptions(false) {
										calcScore = calcScore,
										applyScore = applyScore,
										scoreThreshold_m = scoreThreshold_m,
										applyEc3D = applyEc3D,
										ec3dMinThreshold_m = ec3dMinThreshold_m,
										ec3dMaxThreshold_m = ec3dMaxThreshold_m,
										ec3dmethod = ec3dmethod,
										needIntensity = needIntensity
									};
		}

		public void loadRecent()
		{
			ESettingsFile.LoadLocal("DtmOptions.txt|DtmOptions",this);
		}

		public void saveRecent()
		{
			ESettingsFile.SaveLocal("DtmOptions.txt",this);
		}

		public void ListSettings(ESettingsFile sf)
		{
			sf.Boolean(ref calcScore, "calcscore", false);
			sf.Boolean(ref applyScore, "applyscore", false);
			// 1e+300 is a sentinel default that stays in place only when the key is missing, which
			// repairIfLoadingOldFormat then detects.
			sf.Double(ref scoreThreshold_m, "threshold", 1e+300);
			sf.Boolean(ref applyEc3D, "applyEC3D", false);
			sf.Double(ref ec3dMinThreshold_m, "EC3DMinthreshold", 1e+300);
			sf.Double(ref ec3dMaxThreshold_m, "EC3DMaxthreshold", 1e+300);
			sf.String(ref ec3dmethod, "EC3DMethod", "");
			sf.Boolean(ref needIntensity, "needintensity", true);

			repairIfLoadingOldFormat(sf);
		}
		
		private void repairIfLoadingOldFormat(ESettingsFile sf) {
			// This runs only on load, so saving never writes the old centimetre keys.
			if(sf.IsLoading())
			{
				// Falls back to the older integer centimetre key, so scorethreshold 8 gives 0.08
				// m; if that key is also missing, the defaults are 8, -15 and 15 cm.
				if (scoreThreshold_m == 1e+300)
				{
					int st_cm = 8;
					sf.Int(ref st_cm, "scorethreshold", 8);
					scoreThreshold_m = st_cm * 0.01;
				}
				if (ec3dMinThreshold_m == 1e+300)
				{
					int st_cm = -15;
					sf.Int(ref st_cm, "ec3dminthreshold", -15);
					ec3dMinThreshold_m = st_cm * 0.01;
				}
				if (ec3dMaxThreshold_m == 1e+300)
				{
					int st_cm = 15;
					sf.Int(ref st_cm, "ec3dmaxthreshold", 15);
					ec3dMaxThreshold_m = st_cm * 0.01;
				}
				if (ec3dmethod == "")
					ec3dmethod = ec3dnames[1];
			}
		}

		public string getDescription() {
            string sep = "\n";
			
            string t="";
			// Parts are joined with newlines, so skipping intensity and scoring without a
			// threshold gives "Skip Intensity\n S-CAN Score calculated by block, no threshold
			// applied". With intensity read and nothing else on, the result is empty.
			if (!needIntensity) {
				if(t.Length>0) t+=sep;
				t+="Skip Intensity";
			}
			if (calcScore) {
				if(t.Length>0) t+=sep;
				t+=" S-CAN Score calculated by block";
                if (applyScore)
                    t += ", threshold of " + EUtil.FormatWithXYUnit(scoreThreshold_m, true) + " applied";
                else
                    t += ", no threshold applied";
			}
			if (applyEc3D) {
				if(t.Length>0) t+=sep;
				t+=" EC-3D "+ec3dmethod + " calculated by block";
                t += ", threshold min " + EUtil.Format(ec3dMinThreshold_m) + ", max " + EUtil.Format(ec3dMaxThreshold_m);
			}
			return t;
		}
	}
}
