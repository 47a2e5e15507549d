 // Simple utility class for some common operations

using Alvetro.Common.MGeometry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Windows.Interop;
using ImageSource = System.Windows.Media.ImageSource;
using BitmapSizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions;
using Alvetro.Utils.AboutBox;
using System.Xml.Linq;
using System.Linq;
using System.Collections;
using System.Globalization;

namespace Alvetro.Utils
{
  public static partial class EUtil
  {

    /// <summary>
    /// Converts the UTC last-write time to local time using today's UTC offset, not the offset that
    /// applied on the file's date. A file written under a different daylight-saving offset
    /// therefore gets the current offset. File.GetLastWriteTime would use the offset of the file's
    /// own date instead.
    /// </summary>
    public static DateTime GetExplorerFileDate(string filename) 
    {
      DateTime now = DateTime.Now;
      TimeSpan offset = now - now.ToUniversalTime();
      return File.GetLastWriteTimeUtc(filename) + offset;
    }

    /// <summary>
    /// Copies the object by serializing it to JSON and reading it back, so only what Json.NET
    /// serializes survives. T must be deserializable, and shared references in the graph come back
    /// as separate copies.
    /// </summary>
    public static T DeepClone<T>(T obj)
    {
      return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
    }

    /// <summary>
    /// Returns null if either argument is null.
    /// </summary>
    public static string ensureExtension(string file, string requiredExtension)
    {
      if (file == null || requiredExtension == null)
        return null;

      string rx = requiredExtension.ToLower();

      // Normalizes a pattern-style extension, e.g. "*.TXT" becomes ".txt" and "txt" becomes
      // ".txt". The appended extension is therefore always lowercase.
      rx = rx.Trim(new char[] { '*' });
      if (!rx.StartsWith("."))
        rx = "." + rx;

      // The test is case-insensitive, so "a.TXT" stays unchanged while "a" becomes "a.txt".
      if (!file.ToLower().EndsWith(rx))
        file += rx;

      return file;
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method, including evaluation of their
    /// arguments, from builds where DEBUG is not defined.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Break()
    {
    }

    [Conditional("DEBUG")]
    public static void breakif(bool something)
    {
    }

    [Conditional("DEBUG")]
    public static void breakifnot(bool something)
    {
    }

    /// <summary>
    /// Unlike the three methods above, this has no Conditional attribute, so calls stay in every
    /// build and their argument is always evaluated.
    /// </summary>
    public static void Assert(bool something)
    {
    }

    public static string replaceIgnoreCase(string s, string oldval, string newval)
    {
      // Only the first match is replaced, found with an invariant-culture case-insensitive search.
      // For example, "Foo foo" with oldval "FOO" and newval "x" gives "x foo".
      int p = s.IndexOf(oldval, StringComparison.InvariantCultureIgnoreCase);
      if (p < 0)
        return s;

      s = s.Remove(p, oldval.Length);
      s = s.Insert(p, newval);
      return s;
    }

    public static ImageSource GetImageSource(Icon ico)
    {
      return EUtil.GetImageSource(ico.ToBitmap());
    }
    
    public static ImageSource GetImageSource(Bitmap bmp)
    {
      // GetHbitmap creates a new GDI bitmap that the caller must release. The finally block
      // deletes it even when the conversion throws, so repeated calls don't exhaust GDI handles.
      IntPtr hBitmap = bmp.GetHbitmap();
      try
      {
        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
      finally
      {
        DeleteGdiObject(hBitmap);
      }
    }

    [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    private static extern bool DeleteGdiObject(IntPtr hObject);

    internal static Bitmap getApplicationIconAsBitmap()
    {
      return EUtil.getIconFromApp(Application.ExecutablePath);
    }

    public static Icon getApplicationIcon()
    {
      try
      {
        // A delegate assigned elsewhere in the class takes priority over the icon embedded in the
        // executable. Any exception from either source yields null.
        if (iconProvider != null)
          return iconProvider();

        return ExtractAssociatedIcon(Application.ExecutablePath);
      }
      catch (System.Exception)
      {
      }
      return null;
    }

    public static ImageSource getApplicationIconForWpf()
    {
      try
      {
        // If no icon is available this is null, icon.Handle throws, and the catch returns null.
        Icon icon = EUtil.getApplicationIcon();
        return Imaging.CreateBitmapSourceFromHIcon(icon.Handle,
                                                   new System.Windows.Int32Rect(0, 0, icon.Width, icon.Height),
                                                   BitmapSizeOptions.FromEmptyOptions());
      }
      catch (System.Exception)
      {
      }
      return null;
    }

    public static Icon getFormIconFromImage(Bitmap bm)
    {
      try
      {
        // Any other size is scaled to 16x16 first. On any failure the application icon is returned
        // instead.
        if (bm.Width != 16 || bm.Height != 16)
          bm = EUtil.resizeImage(bm, 16, 16);

        return Icon.FromHandle(bm.GetHicon());
      }
      catch (System.Exception)
      {
      }
      return EUtil.getApplicationIcon();
    }

    public static string svn(string args)
    {
      // Runs svn.exe with no window and returns its standard output. Standard error is read and
      // discarded, and an exit code is never checked.
      EProcess process = new EProcess
      {
        StartInfo =
        {
          FileName = "svn.exe",
          Arguments = args,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = true
        }
      };

      process.Start();
      // Both streams are read to the end before WaitForExit, so this call blocks until svn has
      // finished writing.
      string output = process.StandardOutput.ReadToEnd();
      string error = process.StandardError.ReadToEnd();
      process.WaitForExit();

      return output;
    }

    /// <summary>
    /// Sorts by the clicked column, toggling direction from the column's current order unless
    /// forceAscending is set. It then scrolls a single selected item back into view.
    /// </summary>
    public static void sortListView(ListView listView, ColumnClickEventArgs e, bool forceAscending=false) 
    {
      // Don't sort if there are insufficient items.
      if (listView.Items.Count < 2) 
        return;

      // Create a new sorter.
      var sorter = new ListViewItemSorter(e.Column);

      // Determine the sort order.
      sorter.dir = forceAscending ? 1 : getSortDirection(listView, sorter);
      
      // Sort!
      listView.ListViewItemSorter = sorter;
      listView.Sort();

      if (listView.SelectedIndices.Count == 1) 
      {
        // a item is selected, put it into view
        listView.EnsureVisible(listView.SelectedIndices[0]);
      }
    }

    /// <summary>
    /// Compares each item with its predecessor using the new sorter. If every non-zero result is
    /// the same value, that value negated is returned, so an already-ordered column flips. Mixed
    /// results return 1, and a column with all items equal returns 0.
    /// </summary>
    private static int getSortDirection(ListView lv, EUtil.ListViewItemSorter sorter)
    {
      int sortDir = 0;
      for (int i = 1; i < lv.Items.Count; ++i) 
      {
        int cmp = sorter.Compare(lv.Items[i], lv.Items[i-1]);
        if (cmp != 0)
        {
          if (sortDir==0)
            sortDir = cmp;
          else
          {
            if (cmp != sortDir)
            {
              // Mixed order is detected, so the result after negation is 1 and scanning stops
              // early.
              sortDir = -1;
              break;
            }
          }
        }
      }
      return -sortDir;
    }

    public static string object2json(object o)
    {
      return JsonConvert.SerializeObject(o, Formatting.Indented);
    }

    /// <summary>
    /// Returns the length of the prefix shared by all strings, growing the prefix one character at
    /// a time. For example, ["abcd","abx"] matches "a" and "ab", fails on "abc", and returns 2. An
    /// empty first string returns 0. A single string returns its full length. An empty list throws.
    /// </summary>
    public static int getNumEqualStartChars(List<string> v)
    {
      int n = 1;
      for (;;)
      {
        // Stops once the prefix would exceed the first string, which then is a prefix of all the
        // others.
        if (n > v[0].Length)
          break;

        string substr = v[0].Substring(0, n);

        int i;
        for (i = 1; i < v.Count; ++i)
        {
          if (!v[i].StartsWith(substr))
            break;
        }
        if (i != v.Count)
          break;

        ++n;
      }
      // n is the first length that failed, so the shared length is one less.
      return n - 1;
    }

    /// <summary>
    /// Goes up three folder levels from the install folder and looks for Setup\AsciiFileTemplates
    /// there. For example, C:\A\B\C\bin becomes C:\A\Setup\AsciiFileTemplates\. If that folder
    /// doesn't exist, the fixed default path is kept.
    /// </summary>
    public static string GetAsciiTemplateRoot()
    {
      string path = @"c:\ALVETRO\Setup\AsciiFileTemplates\";
      string exepath = GetInstallFolder();
      int n;

      if (exepath != null)
      {
        if ((n = exepath.LastIndexOf('\\')) != -1)
          exepath = exepath.Substring(0, n);

        if ((n = exepath.LastIndexOf('\\')) != -1)
          exepath = exepath.Substring(0, n);

        if ((n = exepath.LastIndexOf('\\')) != -1)
          exepath = exepath.Substring(0, n) + @"\Setup\AsciiFileTemplates\";

        if (Directory.Exists(exepath))
          path = exepath;
      }
      return path;
    }

    /// <summary>
    /// Suggests a name from the file names without extensions. A single file gives its own name.
    /// Several files give their common prefix if it has at least 3 characters, otherwise
    /// defaultName. The suggestion is then shown to the user for editing, and its result is
    /// returned.
    /// </summary>
    public static string getNameFromFiles(List<string> files, string defaultName)
    {
      try
      {
        string name = defaultName;

        if (files == null || files.Count == 0)
          return defaultName;

        List<string> withoutExt = new List<string>(files.Count);
        foreach (var file in files)
          withoutExt.Add(Path.GetFileNameWithoutExtension(file));

        if (withoutExt.Count == 1)
          return withoutExt[0];

        int n = getNumEqualStartChars(withoutExt);
        if (n < 3)
          name = defaultName;
        else
          name = withoutExt[0].Substring(0, n);

        return EUtil.GetUserString("Name of the TIN?", "Create TIN Model", name);
      }
      catch (System.Exception)
      {
      }
      return defaultName;
    }

    /// <summary>
    /// Uses the folder from the optional delegate, or the application temp folder otherwise. It
    /// appends name if given and creates the whole folder chain before returning it.
    /// </summary>
    public static string getAlvetroCoreTempFolder(string name)
    {
      string root = null;

      if (root == null && getAlvetroCoreTempFolderFunc != null)
        root = getAlvetroCoreTempFolderFunc();

      if (root == null)
        root = getTempFolder(null);

      // Trim removes backslashes at both ends before name is combined.
      root = root.Trim(new char[] { '\\' });
      if (name != null)
        root = Path.Combine(root, name);

      Directory.CreateDirectory(root);
      return root;
    }

    /// <summary>
    /// Writes the same map three ways, as fn.xyz, fn.png and fn.txt, so fn should have no
    /// extension.
    /// </summary>
    public static void saveMap(int[] map, int w, double cellsize, int blackValue, string fn)
    {
      saveAsXyz(map, w, cellsize, fn + ".xyz");
      saveAsPng(map, w, blackValue, fn + ".png");
      saveAsGrid(map, fn + ".txt");

    }

    private static void saveAsGrid(int[] map, string fn)
    {
      // The grid is treated as square with side floor(sqrt(length)). A map of length 10 gives n =
      // 3, so only the first 9 cells are written.
      int n = (int)Math.Sqrt(map.Length);
      List<string[]> rid = new List<string[]>();
      List<string> lines;
      // Rows are emitted from the highest y down, so the first text line is the top row. Cells
      // equal to int.MinValue print as "-".
      for (int y = n - 1; y >= 0; y--)
      {
        string[] line = new string[n];
        for (int x = 0; x < n; x++)
        {
          int gi = x + n * y;
          int i = map[gi];
          string s;
          if (i == int.MinValue)
            s = "-";
          else
            s = i.ToString();

          line[x] = s;
        }
        rid.Add(line);
      }

      lines = formatTable(rid);
      File.WriteAllLines(fn, lines.ToArray());
    }


    /// <summary>
    /// Writes one "x y z" line per cell with invariant-culture decimals. Cells equal to
    /// int.MinValue are skipped. For example, w = 3, cellsize = 0.5, index 4 gives x = 1, y = 1 and
    /// the line "0.5 0.5 z", where z is the value times scalez.
    /// </summary>
    public static void saveAsXyz(int[] map, int w, double cellsize, string fn, double scalez=1.0)
    {
      StreamWriter f = EFile.writeFile(fn);
      if (f == null)
        return;
      try
      {
        int n = 0;
        // This loop has no end condition of its own. It ends when map[n] runs past the array and
        // the IndexOutOfRangeException below is caught, after which the file is closed.
        for (int y = 0; ; y++)
        {
          for (int x = 0; x < w; x++)
          {
            if (map[n] != int.MinValue)
            {
              string sx = (x * cellsize).ToString(CultureInfo.InvariantCulture);
              string sy = (y * cellsize).ToString(CultureInfo.InvariantCulture);
              string sz = (map[n] * scalez).ToString(CultureInfo.InvariantCulture);
              f.WriteLine(sx + " " + sy + " " + sz);
            }
            n++;
          }
        }
      }
      catch (IndexOutOfRangeException)
      {
      }

      f.Close();
    }

    public static void saveAsPng(int[] map, int w, int blackValue, string fn)
    {
      // Height is rounded up. For example, length 10 with w = 4 gives h = 3, and the last two
      // pixels of the top row keep the bitmap's initial colour.
      int h = (map.Length + w - 1) / w;
      Bitmap bm = new Bitmap(Math.Max(1, w), Math.Max(1, h));

      try
      {
        int n = 0;
        // As in saveAsXyz, the loop ends when map[n++] passes the end of the array. The index is
        // read before SetPixel, so no pixel is set past the data.
        for (int y = 0; ; y++)
        {
          for (int x = 0; x < w; x++)
          {
            // Cells equal to blackValue are drawn black and every other cell red.
            Color c = map[n++] == blackValue ? Color.Black : Color.Red;
            // Map row 0 is drawn at the bottom of the image, flipping the map's y-up order into
            // image rows.
            bm.SetPixel(x, h - 1 - y, c);
          }
        }
      }
      catch (IndexOutOfRangeException)
      {
      }

      bm.Save(fn);
      bm.Dispose();
    }

    public static void saveMapRgbAsPng(int[] pixels_argb, int w, int h, string fn)
    {
      Bitmap bm = new Bitmap(Math.Max(1, w), Math.Max(1, h));
      for (int y = 0; y < h; y++)
      {
        for (int x = 0; x < w; x++)
        {
          // Each int is a packed ARGB value, and rows are flipped vertically as in saveAsPng.
          Color c = Color.FromArgb(pixels_argb[x + y*w]);
          bm.SetPixel(x, h - 1 - y, c);
        }
      }

      bm.Save(fn);
      bm.Dispose();
    }

    /// <summary>
    /// Returns the system temp path plus the application name, creating it, and an optional
    /// subfolder of it.
    /// </summary>
    public static string getTempFolder(string name=null)
    {
      string root = Path.Combine(Path.GetTempPath(), GetApplicationName()).TrimEnd('\\');

      Directory.CreateDirectory(root);

      if (name != null)
      {
        root = Path.Combine(root, name);
        Directory.CreateDirectory(root);
      }

      return root;
    }

    public static string getTempFileName(string extension=".tmp")
    {
      // A GUID name avoids collisions. Creating and closing an empty file makes the name exist on
      // disk before it is returned.
      string guid = Guid.NewGuid().ToString() + extension;
      string path = Path.Combine(getTempFolder(), guid);

      File.Create(path).Close();
      return path;
    }

    public static string GetTempFileName(string key, string extension=".tmp")
    {
      // Unlike getTempFileName, this builds "key_" plus a 6-character random string and does not
      // create the file.
      string s = key + "_" + getRandomString(6) + extension;
      string path = Path.Combine(getTempFolder(), s);
      return path;
    }

    [Obsolete("This method should be replaced by: GetInstallFolder()")]
    public static string GetExeDir()
    {
      return Path.GetDirectoryName(Application.ExecutablePath);
    }

    /// <summary>
    /// Reads the array as a zero-terminated ASCII string. With no zero byte, the whole array is
    /// used.
    /// </summary>
    public static string stringFromByteArray(byte[] a)
    {
      int i;
      for (i = 0; i < a.Length; i++)
      {
        if (a[i] == 0)
          break;
      }
      return Encoding.ASCII.GetString(a, 0, i);
    }

    public static void stringToByteArray(string s, byte[] a)
    {
      // The target is zeroed first, then filled with the ASCII bytes of s, truncated to the array
      // length. If s fills the array, no zero terminator remains. Non-ASCII characters are encoded
      // as '?'.
      Array.Clear(a, 0, a.Length);
      byte[] tmp = Encoding.ASCII.GetBytes(s);
      Array.Copy(tmp, a, Math.Min(tmp.Length, a.Length));
    }

    public static void onShowTortoiseDifference(string fn1, string fn2)
    {
      try
      {
        // Both files must exist. TortoiseMerge is looked for at its standard install path, then at
        // a second fixed location, and is started with both paths quoted. Any error is shown in a
        // message box.
        if (File.Exists(fn1) && File.Exists(fn2))
        {
          string tm = "C:\\Program Files\\TortoiseSVN\\bin\\TortoiseMerge.exe";
          if (!File.Exists(tm))
            tm = @"\\fileserver.example\Data\DataSets\Internal_use_only\_TestData\NaviModel\TestRobot\tools\TortoiseMerge\TortoiseMerge.exe";


          EProcess process = new EProcess();
          process.StartInfo.FileName = tm;
          process.StartInfo.Arguments = "\"" + fn1 + "\" \"" + fn2 + "\"";
          process.Start();
          process.Dispose();
          process.Close();
        }
        else
        {
          EMessageBox.ShowError("Files does not exist:\n" + fn1 + "\n" + fn2, "Error opening TortoiseMerge.exe");
        }
      }
      catch (System.Exception ex)
      {
        EMessageBox.ShowError(ex.Message, "Error opening TortoiseMerge.exe");
      }
    }

    public static string GetInstallFolder()
    {
      return Path.GetDirectoryName(Application.ExecutablePath);
    }

    public static string GetProgramDataFolder()
    {
      // Builds CommonApplicationData\ALVETRO\<application name> and creates it.
      string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ALVETRO\", GetApplicationName()).TrimEnd('\\');

      Directory.CreateDirectory(root);
      return root;
    }

    public static string GetApplicationName()
    {
      return ProductVersionInfo.Global.ApplicationName;
    }

    public static string GetApplicationVersionSVNRevCompensated()
    {
      return ProductVersionInfo.Global.GetApplicationVersionSVNRevCompensated();
    }

    public static string GetApplicationFileDescription()
    {
      return FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileDescription;
    }

    /// <summary>
    /// Resolves a display name. Paths inside the temp folder show as "[Unsaved Project]". A file
    /// named "Project…" inside a folder ending with its extension (e.g. Site.prj\Project.prj) takes
    /// the folder name. Otherwise the first NAME element of the XML file is used, falling back to
    /// the file name. Any exception returns null.
    /// </summary>
    public static string GetProjectName(string filePath)
    {
      try
      {
        string fn = Path.GetFileName(filePath);
        string dir = Path.GetDirectoryName(filePath);
        string ext = Path.GetExtension(filePath);

        if (fn == null || dir == null || ext == null)
          return null;

        if (dir.StartsWith(EUtil.getTempFolder()))
          return "[Unsaved Project]";

        if (fn.StartsWith("Project"))
        {
          if (dir.EndsWith(ext))
          {
            return Path.GetFileName(dir);
          }
          else
          {
            if (File.Exists(filePath))
            {
              string result = XDocument.Load(filePath)
                .Descendants()
                .FirstOrDefault(x => x.Name == "NAME")?.Value;

              if (result != null)
                return result;
            }
          }
        }
        return Path.GetFileName(filePath);
      }
      catch (System.Exception) { }
      return null;
    }

    /// <summary>
    /// Returns the folder when the file is that folder's project file, otherwise filePath. For
    /// example, C:\W\Site\Site.prj and C:\W\Site.prj\Project.prj both resolve to their folder.
    /// </summary>
    public static string GetProjectPath(string filePath)
    {
      string fn = Path.GetFileNameWithoutExtension(filePath);
      string dir = Path.GetDirectoryName(filePath);
      string ext = Path.GetExtension(filePath);

      if (fn == null || dir == null || ext == null)
        return filePath;

      if (fn == "Project" && dir.EndsWith(ext))
        return dir;

      string pname = Path.GetFileName(dir);
      string fn2 = Path.GetFileName(filePath);

      if (pname == fn2 || (Path.GetFileNameWithoutExtension(fn2) == pname))
        return dir;

      return filePath;
    }

    public static string GetDocumentsFolder()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd('\\');
    }

    public static string GetProgramDocumentsFolder()
    {
      return Path.Combine(GetDocumentsFolder(), GetApplicationName());
    }

    static string ss(string s)
    {
      if (s == null)
        return "";
      return s;
    }

    /// <summary>
    /// Lays out rows as space-padded text columns, each as wide as its longest cell, with null
    /// cells treated as empty. Rows may have different lengths. For example, [["a","bbb"],["cc"]]
    /// gives widths [2,3] and the lines "a  bbb" and "cc ".
    /// </summary>
    internal static string formatColumns(List<List<string>> rows)
    {
      List<int> width = new List<int>();

      for (int i = 0; i < rows.Count; i++)
      {
        List<string> a = rows[i];

        for (int j = 0; j < a.Count; j++)
        {
          while (width.Count <= j)
            width.Add(0);

          width[j] = Math.Max(width[j], ss(a[j]).Length);
        }
      }

      int w = 0;
      for (int i = 0; i < width.Count; i++)
      {
        w += width[i];
        w += 1; // le space
      }
      var sb = new StringBuilder(rows.Count * (w + 2));

      for (int i = 0; i < rows.Count; i++)
      {
        List<string> a = rows[i];

        for (int j = 0; j < a.Count; j++)
        {
          sb.Append(a[j]);
          int n = width[j] - ss(a[j]).Length;
          for (int k = 0; k < n; k++)
            sb.Append(' ');

          // The separator is skipped only after the last column overall, so a short row still ends
          // with a space.
          if (j < width.Count - 1)
            sb.Append(' ');
        }
        sb.AppendLine("");
      }
      return sb.ToString();
    }

    public static void addShade(System.Windows.Forms.Control hoveringControl)
    {
    }

    public static void enableF1Help(Form f, string chmFile, string topic)
    {
      AlvetroHelpAndManualHelper.enableF1Help(f, chmFile, topic);
    }

    public static Font newFont(string name, float size)
    {
      return newFont(name, size, FontStyle.Regular);
    }

    public static Font newFont(string name, float size, FontStyle style)
    {
      try
      {
        // Only a style of exactly Bold is passed on as bold. Italic, underline or combined styles
        // reach AlvetroFonts as not bold.
        var isBold = style == FontStyle.Bold;
        return AlvetroFonts.getFont(name, size, isBold);
      }
      catch (System.Exception)
      {
      }
      // Fallback when AlvetroFonts throws. Size is clamped to at least 0.1 because Font rejects
      // sizes of zero or less.
      return new Font(SystemFonts.DefaultFont.FontFamily, (float)Math.Max(size, 0.1), style);
    }

    public static int listSelectSimple(List<string> cols, List<List<string>> rows, string caption, int initialSortColumn)
    {
      return EUtil.listSelect(cols, rows, caption, initialSortColumn, ColumnHeaderAutoResizeStyle.ColumnContent);
    }

    /// <summary>
    /// Shows the selection dialog with a double-click callback. It returns the chosen row index, or
    /// -1 if the dialog does not end with OK.
    /// </summary>
    public static int listSelect(List<string> cols, List<List<string>> rows, string caption, int initialSortColumn, Func<int, bool> onDblClick)
    {
      ListSelectWindow lsw = new ListSelectWindow(cols, rows, false, caption, initialSortColumn, ColumnHeaderAutoResizeStyle.ColumnContent, null, null, onDblClick);

      if (lsw.ShowDialog() != DialogResult.OK)
        return -1;

      return lsw.selectedIndex;
    }

    public static int listSelect(List<string> cols, List<List<string>> rows, string caption, int initialSortColumn, ColumnHeaderAutoResizeStyle resizeStyle=ColumnHeaderAutoResizeStyle.ColumnContent, List<Color> rowColors=null, List<int> selectedIndecis=null, List<string> filters = null, string defaultFilter = "", int[] rightAlighColumns = null)
    {
      ListSelectWindow lsw = new ListSelectWindow(cols, rows, false, caption, initialSortColumn, resizeStyle, rowColors, selectedIndecis, null, filters, defaultFilter, rightAlighColumns);

      if (lsw.ShowDialog() != DialogResult.OK)
        return -1;

      return lsw.selectedIndex;
    }

    /// <summary>
    /// Returns the selected row indices, or null unless the dialog ends with OK.
    /// </summary>
    public static List<int> listSelectMultiple(List<string> cols, List<List<string>> rows, string caption, int initialSortColumn, ColumnHeaderAutoResizeStyle resizeStyle = ColumnHeaderAutoResizeStyle.ColumnContent, List<Color> rowColors = null, List<int> selectedIndecis = null, List<string> filters=null, string defaultFilter="")
    {
      ListSelectWindow lsw = new ListSelectWindow(cols, rows, true, caption, initialSortColumn, resizeStyle, rowColors, selectedIndecis, null, filters, defaultFilter);

      if (lsw.ShowDialog() != DialogResult.OK)
        return null;

      return lsw.selectedIndices;
    }

    public static int listSelectSingle(IList<string> rows, string caption)
    {
      // Each string becomes a one-column row under an empty header.
      ListSelectWindow lsw = new ListSelectWindow(new List<string>() { "" }, rows.Select(x => new List<string>() { x }).ToList(), false, caption);
      if (lsw.ShowDialog() != DialogResult.OK)
        return -1;

      return lsw.selectedIndex;
    }

    public static List<int> listSelectMultiple(IList<string> rows, string caption)
    {
      ListSelectWindow lsw = new ListSelectWindow(new List<string>() { "" }, rows.Select(x => new List<string>() { x }).ToList(), true, caption);
      if (lsw.ShowDialog() != DialogResult.OK)
        return null;

      return lsw.selectedIndices;
    }

    public static void GetEastingNorthingBBfromTileRequest(int level, long tx, long ty, out EVector2D westNorthCorner, out EVector2D eastSouthCorner)
    {
      EVector2D lonlatWestNorthCorner = new EVector2D();
      EVector2D lonlatEastSouthCorner = new EVector2D();

      GetLonLatBBFromTile(level, tx, ty, out lonlatWestNorthCorner, out lonlatEastSouthCorner);
      GetEastingNorthingBBFromLonLatBB(lonlatWestNorthCorner, lonlatEastSouthCorner, out westNorthCorner, out eastSouthCorner);
    }

    /// <summary>
    /// Applies the standard web map tile formulas. For example, level 1, tile (0,0) gives a
    /// north-west corner of (-180, about 85.05) and a south-east corner of (0, 0), because ty + 1 =
    /// 1 makes n = 0 and atan(sinh 0) = 0.
    /// </summary>
    public static void GetLonLatBBFromTile(int level, long tx, long ty, out EVector2D westNorthCorner, out EVector2D eastSouthCorner)
    {
      westNorthCorner = new EVector2D();
      eastSouthCorner = new EVector2D();

      double n = Math.PI - 2.0 * Math.PI * (ty) / Math.Pow(2.0, level);
      westNorthCorner.x = (tx) / Math.Pow(2.0, level) * 360.0 - 180.0;
      westNorthCorner.y = 180.0 / Math.PI * Math.Atan(Math.Sinh(n));

      n = Math.PI - 2.0 * Math.PI * (ty+1) / Math.Pow(2.0, level);
      eastSouthCorner.x = (tx+1) / Math.Pow(2.0, level) * 360.0 - 180.0;
      eastSouthCorner.y = 180.0 / Math.PI * Math.Atan(Math.Sinh(n));
    }

    public static void GetEastingNorthingBBFromLonLatBB(EVector2D lonlatWestNorthCorner, EVector2D lonlatEastSouthCorner, out EVector2D enWestNorthCorner, out EVector2D enEastSouthCorner)
    {
      // Longitude ±180 maps to x = ±circumferenceM, and latitude 0 maps to y = 0 because tan(π/4)
      // = 1.
      double circumferenceM = 2.00375083427e7;

      enWestNorthCorner = new EVector2D();
      enEastSouthCorner = new EVector2D();

      // Converts given lon in WGS 84 Datum to X value in Pseudo-Mercator projection 
      enWestNorthCorner.x = lonlatWestNorthCorner.x * circumferenceM / 180.0;

      // Converts given lat in WGS 84 Datum to Y value in Pseudo-Mercator projection 
      enWestNorthCorner.y = Math.Log(Math.Tan((90 + lonlatWestNorthCorner.y) * Math.PI / 360.0)) / (Math.PI / 180.0);
      // The latitude term is first expressed in degrees, then scaled to metres with the same
      // factor as x.
      enWestNorthCorner.y = enWestNorthCorner.y * circumferenceM / 180.0;

      enEastSouthCorner.x = lonlatEastSouthCorner.x * circumferenceM / 180.0;
      enEastSouthCorner.y = Math.Log(Math.Tan((90 + lonlatEastSouthCorner.y) * Math.PI / 360.0)) / (Math.PI / 180.0);
      enEastSouthCorner.y = enEastSouthCorner.y * circumferenceM / 180.0;
    }


    /// <summary>
    /// The top byte is ignored and alpha is forced to 255. For example, 0x123456 gives R = 0x12, G
    /// = 0x34, B = 0x56.
    /// </summary>
    public static Color colorFromInt_RRGGBB(int color)
    {
      int r = (int)((color >> 16) & 0xff);
      int g = (int)((color >>  8) & 0xff);
      int b = (int)((color >>  0) & 0xff);
      return Color.FromArgb(255, r, g, b);
    }

    public static int colorToInt_FFRRGGBB(Color value)
    {
      int light = (value.R << 16);
      int moderate_light = (value.G << 8);
      int dark = value.B;

      // The colour's own alpha is ignored and FF is always set, so the result is a negative int,
      // e.g. 0xFF123456.
      return (int)(0xff000000u + light + moderate_light + dark);
    }
  
    public static long getSystemMemory()
    {
      try
      {
        // Both queries report kilobytes, so they are multiplied by 1024 to return bytes. If the
        // first WMI class is unavailable, the second is tried, and 0 is returned if both fail.
        ManagementObject cs = new ManagementObject("Win32_LogicalMemoryConfiguration.Name=\"LogicalMemoryConfiguration\"");
        return Convert.ToInt64(cs["TotalPhysicalMemory"].ToString()) * 1024;
      }
      catch (Exception) { }

      try
      {
        ManagementObject mo = new ManagementObject(@"Win32_OperatingSystem=@");
        return Convert.ToInt64(mo.GetPropertyValue("TotalVisibleMemorySize").ToString()) * 1024;
      }
      catch (Exception) { }

      return 0;
    }


    public static ImageCodecInfo getEncoderInfo(string mimeType)
    {
      int j;
      ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
      for (j = 0; j < encoders.Length; ++j)
      {
        // MIME types are compared exactly and case-sensitively, e.g. "image/png". Null means no
        // encoder matched.
        if (encoders[j].MimeType == mimeType)
          return encoders[j];
      }
      return null;
    }

    public static string getExtensionFromInfo(ImageCodecInfo info)
    {
      string ext = string.Empty;

      // FilenameExtension lists patterns like "*.JPG;*.JPEG". The first is lowercased and stripped
      // of '*', giving ".jpg".
      string[] exts = info.FilenameExtension.Split(';');
      if (exts.Length > 0)
        ext = exts[0].ToLowerInvariant().Substring(1);

      return ext;
    }


    public static void savePixelsFromBitmap(int[] pixels, string savePath, int width, int height)
    {
      Bitmap bm = getBitmapFromPixels(pixels, width, height);
      bm.Save(savePath);
    }

    /// <summary>
    /// Copies width*height packed ARGB ints, top row first, straight into the locked bitmap memory.
    /// pixels must hold at least width*height values.
    /// </summary>
    public static unsafe Bitmap getBitmapFromPixels(int[] pixels, int width, int height)
    {
      Bitmap bm = new Bitmap(width, height, PixelFormat.Format32bppArgb);
      var bmdata = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
      var pos = (int*)bmdata.Scan0;

      for (int index = 0, y = 0; y < height; y++)
        for (int x = 0; x < width; x++, index++)
          pos[index] = pixels[index];

      bm.UnlockBits(bmdata);
      return bm;
    }

    public static unsafe Bitmap getBitmapFromPixelsFlipped(int[] pixels, int width, int height)
    {
      Bitmap bm = new Bitmap(width, height, PixelFormat.Format32bppArgb);
      var bmdata = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
      var pos = (int*)bmdata.Scan0;

      int src = 0;
      // dst starts at the bottom row so the first source row ends up at the bottom of the image.
      int dst = width * (height-1);
      for (int y = 0; y < height; y++)
      {
        for (int x = 0; x < width; x++)
          pos[dst++] = pixels[src++];
        // After a row, dst has moved one row forward, so two rows are subtracted to reach the
        // start of the row above. With width 4 and height 3, dst goes from 8 to 12 and back to 4,
        // then to 8 and back to 0.
        dst -= width * 2;
      }

      bm.UnlockBits(bmdata);
      return bm;
    }



    public static unsafe int[] getPixelsFromBitmap(Bitmap bm, out int w, out int h)
    {
      w = bm.Width;
      h = bm.Height;
      int[] pixels = new int[w * h];

      // Locking as 32bpp ARGB returns the pixels in that format whatever the bitmap's own format.
      // They are copied in row-major order into a new w*h array.
      var bmdata = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
      var pos = (int*)bmdata.Scan0;

      int index = 0;
      for (int y = 0; y < h; y++)
      {
        for (int x = 0; x < w; x++)
        {
          int c = pos[index];
          pixels[index] = c;
          index++;
        }
      }
      bm.UnlockBits(bmdata);
      bmdata = null;
      return pixels;
    }

    /// <summary>
    /// Same copy as above but into a caller-supplied array, which must hold at least Width*Height
    /// elements.
    /// </summary>
    public static unsafe void getPixelsFromBitmap(Bitmap bm, int[] targetarray)
    {
      int w = bm.Width;
      int h = bm.Height;

      var bmdata = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
      var pos = (int*)bmdata.Scan0;

      int index = 0;
      for (int y = 0; y < h; y++)
      {
        for (int x = 0; x < w; x++)
        {
          int c = pos[index];
          targetarray[index] = c;
          index++;
        }
      }
      bm.UnlockBits(bmdata);
    }
    

  }
}
