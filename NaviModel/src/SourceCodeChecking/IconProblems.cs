/*
 * Checks the PNG icons in the ThemeIcons drawings folder and logs problems to an IssueRepo.
 * checkIconProblems runs two passes. The first reads each icon's pixels to decide whether it is
 * colored and whether it is a proper theme icon, with only the light theme treated as specific.
 * The second checks that every _dark or _light icon has a neutral counterpart. Other helpers
 * compare separate dark and light folders and look for drawings not named in Resources.resx.
 * Lookups use binary search, so the lists are sorted first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;

namespace NaviModel.SourceCodeChecking
{
	class IconProblems
	{
		public static void checkIconProblems(IssueRepo errors)
		{
			colors(errors);

			checkThatNeutralThemeIconAlwaysExists(errors);
		}

		/// <summary>
		/// A _dark file is reported outright. A theme-specific icon needs its default icon and
		/// should not be a plain theme icon. A default icon with color needs a version for each
		/// theme. A default icon without color must be a proper theme icon.
		/// </summary>
		private static void colors(IssueRepo errors)
		{
			var files = Directory.GetFiles(errors.rootdir + "\\Drawings\\NaviModel\\ThemeIcons").ToList();
			// Sorted so that imageExists can search it with binary search.
			files.Sort();

			foreach (var fn in files)
			{
				if (fn.EndsWith("_dark.png"))
				{
					errors.logProblem(WarningType.IconProblem, fn, 0, null, "There should be no _dark files.");
				}
				else
				{
					getImageInfo(fn, out bool hascolor, out bool isProperThemeIcon);
					if (isSpecificForATheme(fn))
					{
						var nonspecificfile = removeThemeFromName(fn);
						if (!File.Exists(nonspecificfile))
						{
							errors.logProblem(WarningType.IconProblem, fn, 0, null, "Theme icon without default icon");
						}
						else
						{
							if (isProperThemeIcon)
							{
								errors.logProblem(WarningType.IconProblem, fn, 0, null, "Icon problem. White theme icon. Specific theme icons are only required when color is needed");
							}
						}
					}
					else
					{
						if (hascolor)
						{
							// May need a theme icon.
							foreach (var th in getThemes())
							{
								var specific = "_" + th + ".png";
								// E.g. for the light theme, arrow.png becomes arrow_light.png.
								var specfile = fn.Replace(".png", specific);
								if (!imageExists(specfile, files))
								{
									errors.logProblem(WarningType.IconProblem, fn, 0, null, "Color icon does not have a ditto in theme.");
								}
							}
						}
						else
						{
							if (!isProperThemeIcon)
							{
								errors.logProblem(WarningType.IconProblem, fn, 0, null, "Theme icon problem. Theme icons must be white. Greyscales should be handled with transparency.");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scans every pixel. A pixel is colored when its red, green and blue values are not all
		/// equal. The icon is a proper theme icon only if every pixel passes isThemePixel.
		/// </summary>
		static void getImageInfo(string fn, out bool hascolor, out bool isProperThemeIcon)
		{
			isProperThemeIcon = true;
			hascolor = false;
			using (var img = System.Drawing.Image.FromFile(fn))
			using (var bmp = img as System.Drawing.Bitmap)
				for (int y = 0; y < bmp.Height; y++)
				{
					for (int x = 0; x < bmp.Width; x++)
					{
						var ct = bmp.GetPixel(x, y);
						if (ct.R != ct.B || ct.G != ct.B)
						{
							hascolor = true;
						}
						isProperThemeIcon = isProperThemeIcon && isThemePixel(ct);
					}
				}
		}

		/// <summary>
		/// Only the light theme is treated as specific, and every helper that loops over themes
		/// follows this list.
		/// </summary>
		static string[] getThemes()
		{
			return new string[] { "light" };
		}

		static bool isSpecificForATheme(string fn)
		{
			foreach (var th in getThemes())
			{
				var specific = "_" + th + ".png";
				if (fn.EndsWith(specific))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Turns name_light.png into name.png.
		/// </summary>
		static string removeThemeFromName(string fn)
		{
			string t = fn;
			foreach (var th in getThemes())
			{
				var specific = "_" + th + ".png";
				t = t.Replace(specific, ".png");
			}
			return t;
		}

		/// <summary>
		/// Needs files sorted with the same default string comparer; it matches the exact full
		/// path.
		/// </summary>
		private static bool imageExists(string fn, List<string> files)
		{
			return files.BinarySearch(fn) >= 0;
		}

		/// <summary>
		/// Black counts only when fully transparent, and white counts at any alpha. So shades of
		/// grey must come from alpha rather than color, e.g. (128,128,128) fails.
		/// </summary>
		private static bool isThemePixel(Color c)
		{
			if (c.R == 0 && c.G == 0 && c.B == 0)
				return c.A == 0;
			return c.R == 255 && c.G == 255 && c.B == 255;
		}

		/// <summary>
		/// Compares base names across the dark and light folders after stripping the theme suffix,
		/// so arrow_dark.png and arrow_light.png both become arrow.
		/// </summary>
		static void checkAllIconsExistForAllThemes(IssueRepo errors)
		{
			var dirdark = errors.rootdir + "\\Drawings\\NaviModel\\dark";
			var dirlight = errors.rootdir + "\\Drawings\\NaviModel\\light";
			var filesdark = Directory.GetFiles(dirdark).Select(x => Path.GetFileName(x).Replace("_dark.png", "")).ToList();
			var fileslight = Directory.GetFiles(dirlight).Select(x => Path.GetFileName(x).Replace("_light.png", "")).ToList();
			checkIconDirectories(filesdark, fileslight, "dark", "light", errors);
		}

		/// <summary>
		/// Sorts both lists in place, then reports each name that is missing on the other side,
		/// checking in both directions.
		/// </summary>
		static void checkIconDirectories(List<string> va, List<string> vb, string themea, string themeb, IssueRepo errors)
		{
			va.Sort();
			vb.Sort();

			foreach (var t in va)
			{
				if (vb.BinarySearch(t) < 0)
				{
					errors.logProblem(WarningType.ThemeIconsMismatch, null, 0, null, "Image exists in " + themea + " theme but not in " + themeb + ", " + t);
				}
			}
			foreach (var t in vb)
			{
				if (va.BinarySearch(t) < 0)
				{
					errors.logProblem(WarningType.ThemeIconsMismatch, null, 0, null, "Image exists in " + themeb + " theme but not in " + themea + ", " + t);
				}
			}
		}

		/// <summary>
		/// Both the resx text and each relative path are lowercased, so matching ignores case. A
		/// drawing is reported when its path relative to the resx file appears nowhere in that
		/// text.
		/// </summary>
		static void checkAllIconsAreReferencedInResources(IssueRepo errors)
		{
			string resourcefile = errors.rootdir + "\\RenriNix\\NaviModel\\Properties\\Resources.resx";
			var resourcetext = File.ReadAllText(resourcefile).ToLower();
			var files = collectFiles(errors.rootdir);
			foreach (var file in files)
			{
				var c = MakeRelativePath(resourcefile, file);
				if (!resourcetext.Contains(c.ToLower()))
				{
					errors.logProblem(WarningType.DrawingNotReferencedInResources, file, 0, null, "File in drawings is not referenced in Resource.resx, could it be deleted?");
				}
			}
		}

		/// <summary>
		/// Builds the relative path through Uri. E.g. from
		/// root\RenriNix\NaviModel\Properties\Resources.resx to root\Drawings\NaviModel\x.png, it
		/// yields ..\..\..\Drawings\NaviModel\x.png.
		/// </summary>
		public static string MakeRelativePath(string fromPath, string toPath)
		{
			var fromUri = new System.Uri(fromPath);
			var toUri = new System.Uri(toPath);

			if (fromUri.Scheme != toUri.Scheme) { return toPath; } // path can't be made relative.

			var relativeUri = fromUri.MakeRelativeUri(toUri);
			// Unescaping undoes Uri percent-encoding such as %20 for a space. For file paths, the
			// Uri's forward slashes are then turned back into backslashes.
			string relativePath = System.Uri.UnescapeDataString(relativeUri.ToString());

			if (toUri.Scheme.Equals("file", System.StringComparison.InvariantCultureIgnoreCase))
			{
				relativePath = relativePath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
			}

			return relativePath;
		}

		static List<string> collectFiles(string rootdir)
		{
			var files = new List<string>();
			collectFiles(rootdir + "\\Drawings\\NaviModel", files);
			return files;
		}

		/// <summary>
		/// Adds only the files directly in the folder; subfolders are not searched.
		/// </summary>
		static void collectFiles(string folder, List<string> v)
		{
			var addFiles = Directory.GetFiles(folder).ToList();
			v.AddRange(addFiles);
		}

		/// <summary>
		/// Every name is lowercased before sorting, so the suffix tests and the binary search
		/// ignore case. All files share one folder, so the sorted full paths give neutral its names
		/// in sorted order, which its binary search needs.
		/// </summary>
		public static void checkThatNeutralThemeIconAlwaysExists(IssueRepo errors)
		{
			List<string> totalList = Directory.GetFiles(errors.rootdir + "\\Drawings\\NaviModel\\ThemeIcons").Select(k => k.ToLower()).ToList();
			totalList.Sort();
			List<string> neutral = new List<string>();
			List<string> special_dark = new List<string>();
			List<string> special_light = new List<string>();
			foreach (var fn in totalList)
			{
				string onlyName = Path.GetFileName(fn);

				if (onlyName.EndsWith("_dark.png"))
				{
					special_dark.Add(onlyName.Replace("_dark.png", ".png"));
				}
				else if (onlyName.EndsWith("_light.png"))
				{
					special_light.Add(onlyName.Replace("_light.png", ".png"));
				}
				else
				{
					neutral.Add(onlyName);
				}
			}

			foreach (var d in special_dark)
			{
				// E.g. arrow_dark.png is looked up as arrow.png among the neutral names.
				if (neutral.BinarySearch(d) < 0)
				{
					errors.logProblem(WarningType.ThemeIconsMismatch, null, 0, null, "Image exists in dark, but not in neutral theme: " + d);
				}
			}
			foreach (var d in special_light)
			{
				if (neutral.BinarySearch(d) < 0)
				{
					errors.logProblem(WarningType.ThemeIconsMismatch, null, 0, null, "Image exists in light, but not in neutral theme: " + d);
				}
			}
		}
	}
}
