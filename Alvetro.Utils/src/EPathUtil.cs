namespace Alvetro.Utils{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Globalization;
  using System.IO;
  using System.Management;
  using System.Net;
  using System.Text;


  /// <summary>
  /// One object both reads and writes settings. The ISettingsObject lists its values through the
  /// typed methods below, and m_bLoading decides whether each call fills the variable from the file
  /// or copies it into the file.
  /// </summary>
  public partial class ESettingsFile 
  {
    #region sections and comments
    public class ESection : Dictionary<String,string>
    {
      public ESection AddComment(string s) { m_sComment += (s+"\n"); return this; }
      public string m_sComment = "";
    };
    #endregion
    #region boolean styles
    public enum BooleanStyle
    {
      true_false = 0,
      yes_no = 1,
      on_off = 2,
      enabled_disabled = 3,
      one_zero = 4,
    }
    #endregion
    #region constructor
    public ESettingsFile() {}
    #endregion
    #region [get|set]success
    void      SetSuccess(bool b){m_bLoadSuccess=b;}
    public bool  GetSuccess(){return m_bLoadSuccess;}
    bool m_bLoading;
    bool m_bLoadSuccess;
    #endregion
    #region get application path
    public static bool GetApplicationDataPath(string sApplicationName, out string sfullPathToApplication)
    {
      bool bSuccess = false;
      try 
      {
        // APPDATA is the per-user roaming folder. The folder is created on first use, so callers
        // can write into it straight away.
        string sPath = Environment.GetEnvironmentVariable("APPDATA") + "\\ALVETRO\\" + sApplicationName;
        if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
        sfullPathToApplication = sPath;
        bSuccess = true;
      }
      catch
      {
        sfullPathToApplication = "";
      }
      return bSuccess;
    }

    /// <summary>
    /// returns the path to the program data folder (the data given 
    /// with the release software). Creates the folder if it does
    /// not already exist.
    /// </summary>
    /// <param name="sfullPathToApplication"></param>
    /// <returns></returns>
    public static bool GetApplicationDataPath(out string sfullPathToApplication)
    {
      bool bSuccess = false;
      try 
      {
        // This is the shared program data folder rather than the per-user one. It is also created
        // if absent.
        String sPath = EUtil.GetProgramDataFolder();
        if (!Directory.Exists(sPath)) Directory.CreateDirectory(sPath);
        sfullPathToApplication = sPath;
        bSuccess = true;
      }
      catch
      {
        sfullPathToApplication = "";
      }
      return bSuccess; 
    }
    #endregion
    #region load [application|local] data
    public static bool LoadAppData(string sApplicationName, string sName, ISettingsObject so)
    {
      ESettingsFile sf = new ESettingsFile();
      string sPath = "";
      if (!GetApplicationDataPath(sApplicationName, out sPath)) return false;
      return sf.Load(sPath+"\\"+sName, so);
    }


    public static bool LoadAppData(string sName, ISettingsObject so)
    {
      ESettingsFile sf = new ESettingsFile();
      string sPath = "";
      if (!GetApplicationDataPath(out sPath)) return false;
      return sf.Load(sPath+"\\"+sName, so);
    }
    
    public static bool SaveAppData(string sApplicationName, string sName, ISettingsObject so)
    {
      ESettingsFile sf = new ESettingsFile();
      string sPath = "";
      if (!GetApplicationDataPath(sApplicationName, out sPath)) return false;
      return sf.Save(sPath+"\\"+sName, so);
    }

    public static bool SaveAppData(string sName, ISettingsObject so)
    {
      ESettingsFile sf = new ESettingsFile();
      string sPath = "";
      if (!GetApplicationDataPath(out sPath)) return false;
      return sf.Save(sPath+"\\"+sName, so);
    }

    public static bool EditAppData(string sApplicationName, string sName, bool waitForExit, ISettingsObject so)
    {
      string sPath = "";
      if (!GetApplicationDataPath(sApplicationName, out sPath)) return false;
      EUtil.StartTextEditor(sPath +"\\" + sName, waitForExit);
      return LoadAppData(sApplicationName, sName, so);
    }

    public static bool EditAppData(string sName, bool waitForExit, ISettingsObject so)
    {
      string sPath = "";
      if (!GetApplicationDataPath(out sPath)) return false;
      EUtil.StartTextEditor(sPath +"\\" + sName, waitForExit);
      return LoadAppData(sName, so);
    }

	  /// <summary>
	  /// Alternative names are separated by '|'. The program data folder is searched before the
	  /// install folder, and null is returned when no file exists.
	  /// </summary>
	  static String getExistingLocalFile(String sName)
	  {
		String[] asAlternatives = sName.Split( '|');
		String res = null;

		if( res == null)
			res = getFileFromFolder( EUtil.GetProgramDataFolder(), asAlternatives);
		if( res == null)
			res = getFileFromFolder( EUtil.GetInstallFolder(), asAlternatives);

		return res;
	  }

	  static String getFileFromFolder( String dir, String[] alternatives)
	  {
		// The first alternative that exists, in the order given, wins.
		for(int i=0; i<alternatives.Length; i++) 
		{
		  String name = dir + "\\" + alternatives[i];
		  if( File.Exists(name))
			return name;
		}
		return null;
	  }

    /// <summary>
    /// Loads the specified settings object from the text file with the 
    /// specified name located in the standard program data folder.
    /// If no file with the specified name already exists, it looks 
    /// for an alternative in the installation folder. If none is
    /// found, it returns false.
    /// </summary>
    /// <param name="sName">
    /// name of the settings text file to load
    /// </param>
    /// <param name="so">
    /// settings object to load
    /// </param>
    /// <returns>
    /// true if successful
    /// </returns>
    public static bool LoadLocal(string sName, ISettingsObject so)
    {
      // If nothing is found, sPath is null. File.Exists(null) is false, so Load fills in defaults
      // and returns false.
      string sPath = getExistingLocalFile(sName);
      ESettingsFile sf = new ESettingsFile();
      return sf.Load(sPath, so);
    }

    public static bool SaveLocal(string sName, ISettingsObject so)
    {
      ESettingsFile sf = new ESettingsFile();
      return sf.Save(EUtil.GetProgramDataFolder()+"\\"+sName, so);
    }

    public static bool EditLocal(string sName, bool waitForExit, ISettingsObject so)
    {
		EUtil.StartTextEditor( getExistingLocalFile(sName), waitForExit);
      return LoadLocal(sName, so);
    }
    #endregion
    #region parse key-value-pairs in string variable

    /// <summary>
    /// Requires m_Sections and m_CurrentSection to be set up first, as Load does. Lines are not
    /// trimmed, so a header or comment with leading spaces is not recognised as one.
    /// </summary>
    public bool LoadData(string data, ISettingsObject so)
    {
      // A CRLF line ending gives an empty entry between the two characters. The length check below
      // skips it.
      string[] lines = data.Split(new char[]{'\r','\n'});
      foreach (var v in lines)
      {
        string sLine = v;
        if (sLine.Length < 1) continue;
        if (sLine.StartsWith("#")) continue;

        // new section ?
        if (sLine.StartsWith("[") && sLine.EndsWith("]")) 
        {
          // Trim strips all leading and trailing brackets, so "[[a]]" also becomes section "a".
          sLine = sLine.Trim(new char[]{'[',']',});
          // A section header that appears twice reuses the section already read, so the keys of
          // both blocks end up merged.
          if (!m_Sections.TryGetValue(sLine, out m_CurrentSection))
          {
            m_CurrentSection = new ESection();
            m_Sections.Add(sLine, m_CurrentSection);
          }
        }
        else // new parameter in that section ?
        {
          int i = sLine.IndexOf('=');
          // A line without '=' is ignored, and so is one starting with '=' (i == 0), so a key is
          // never empty.
          if (i > 0) 
          {
            string sKey  = sLine.Substring(0,i).Trim();
            string sValue = sLine.Substring(i+1).Trim();
            // When a key repeats within a section, the first value read wins.
            if (!m_CurrentSection.ContainsKey(sKey))
              m_CurrentSection.Add(sKey, sValue);
          }
        }
      }
      m_bLoading = true;
      so.ListSettings(this);
      // The result is whatever the typed accessors left behind. Every missing or unparsable key
      // they handle clears the flag.
      return m_bLoadSuccess;
    }
    #endregion
    #region load ascii text file
    public bool Load(string sFile, ISettingsObject so)
    {
      // The success flag is reset on each Load, so failures from an earlier Load don't carry over.
      SetSuccess(true);
      m_bLoading = true;
      m_Sections.Clear();
      m_CurrentSection = new ESection();
      // The section keyed " " holds every key-value line that comes before the first header. Save
      // writes this section without a header, so the key must match the check in Save.
      m_Sections.Add(" ", m_CurrentSection);

      StreamReader sr = null;
      if (File.Exists(sFile)) sr = EFile.readTextFile(sFile);

      if (sr != null)
      {
        string datax = sr.ReadToEnd();
        sr.Close();
        return LoadData(datax, so);
      }
      else SetSuccess(false);

      // A missing file still runs ListSettings in load mode, so every setting gets its default
      // value, and the method then returns false.
      so.ListSettings(this);
      return false;
    }

    public bool IsLoading() { return m_bLoading; }
    #endregion
    
    #region save ascii text file
    public bool Save(string sFile, ISettingsObject so)
    {
      bool bSuccess = false;
      try
      {
        // Save mode is set and the sections are rebuilt from scratch before ListSettings runs, so
        // only values listed in this pass are written.
        m_bLoading = false;
        m_Sections.Clear();
        m_CurrentSection = new ESection();
        m_Sections.Add(" ", m_CurrentSection);
        so.ListSettings(this);

        StreamWriter sw = new StreamWriter(sFile);
        foreach (KeyValuePair<string,ESection> skit in m_Sections)
        {
          ESection s = skit.Value;
          if (s.m_sComment.Length > 0)
          {
            string[] sl = s.m_sComment.Trim().Split(new char[]{'\n'});
            int l = 0;
            foreach (string i in sl)
            {
              l = Math.Max(l, i.Length);
            }
            string sLine = "";
            // The banner is the longest comment line plus 4. Example: a longest line of 10 chars
            // gives 14 '#'.
            for (int i=0; i<l+4; i++) sLine+="#";
            sw.WriteLine(sLine);
            foreach (string i in sl)
            {
              string x = i;
              while (x.Length < sLine.Length-4) x+=" ";
              sw.WriteLine("# " + x + " #");
            }
            sw.WriteLine(sLine);
          }
          if (skit.Key != " ")
          {
            sw.WriteLine("[" + skit.Key + "]");
          }
          IEnumerator<KeyValuePair<string,string>> kit = s.GetEnumerator();
          // The first pass finds the widest key, so the '=' signs line up. Example: keys "a" and
          // "speed" are written as "a     = ..." and "speed = ...".
          int iMaxLength = 0;
          while (kit.MoveNext())
          {
            KeyValuePair<string,string> kv = kit.Current;
            string s1 = kv.Key;
            if (s1.Length > iMaxLength) iMaxLength = s1.Length;
          }
          kit = s.GetEnumerator();
          while (kit.MoveNext())
          {
            KeyValuePair<string,string> kv = kit.Current;
            string s1 = kv.Key;
            int k = iMaxLength - s1.Length;
            for (int i=0; i<k; i++) s1 += " ";
            sw.WriteLine(s1 + " = " + kv.Value);
          }
          bool bWriteEmptyLineToSeparateSections = true;
          // No blank line follows the unnamed section when it holds no keys, so a file that starts
          // with a header has no empty first line.
          if (skit.Key == " " && s.Count == 0) bWriteEmptyLineToSeparateSections = false;
          if (bWriteEmptyLineToSeparateSections) sw.WriteLine("");
        }
        sw.Close();
        bSuccess = true;
      }
      catch (System.Exception xe){ECrashLog.sLogMessage ("save settings exception:"+xe.Message);}
      return bSuccess;
    }
    #endregion
    #region abstraction methods for reading also writing settings s=(m_bLoading?load:save)
    /// <summary>
    /// return the specified section
    /// </summary>
    /// <param name="sName">section key</param>
    /// <returns>the desired section</returns>
    public ESection Section(string sName)
    {
      if (m_bLoading)
      {
        // In load mode a missing section clears success. Reads that follow go to an empty section
        // and return their defaults.
        if (!m_Sections.TryGetValue(sName,out m_CurrentSection))
        {
          m_CurrentSection = new ESection();
          SetSuccess(false);
        }
      }
      else
      {
        // In save mode each call adds a new section, so a name must be given only once per save. A
        // repeat makes Dictionary.Add throw, which Save catches and turns into false.
        m_CurrentSection = new ESection();
        m_Sections.Add(sName, m_CurrentSection);
      }
      return m_CurrentSection;
    }
    /// <summary>
    /// The words come in true/false pairs: an even index means true. Saving uses index style*2,
    /// plus 1 for false. Example: on_off (2) writes "On" (4) or "Off" (5).
    /// </summary>
    private static string[] aTrueFalseStyles = new string[]{"True", "False", "Yes", "No", "On", "Off", "Enabled", "Disabled", "1", "0"};
    /// <summary>
    /// set the saving style for boolean values
    /// </summary>
    /// <param name="bs"></param>
    public void SetBooleanStyle(BooleanStyle bs){m_BooleanStyle = bs;}
    private BooleanStyle m_BooleanStyle = BooleanStyle.yes_no;
    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the string-parameter.
    /// </summary>
    /// <param name="var">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="defaultValue">default value of this parameter</param>
    public void String(ref string var, string sName, string defaultValue)
    {
      if (m_bLoading)
      {
        if (!m_CurrentSection.TryGetValue(sName, out var))
        {
          var = defaultValue;
          SetSuccess(false);
        }
      }
      else m_CurrentSection.Add(sName,var);
    }
      
    /// <summary>
    /// String list, divides the list and adds the list-elements with
    /// ;. 
    /// </summary>
    /// <param name="var"></param>
    /// <param name="sName"></param>
    /// <returns>false if there is an error, true if pars can be read</returns>
    public bool StringList(ref List<string> var, string sName)
    {
      if (m_bLoading)
      {
        string temp = "";
        if (m_CurrentSection.TryGetValue(sName,out temp))
        {
          // An empty stored value splits into [""]. Removing "" then gives an empty list.
          string[] tempList = temp.Split(';');
          var = new List<string>(tempList);
          var.Remove("");
        }
        else
        {
            var = new List<string>();
            SetSuccess( false);
            return false;
        }
      }
      else 
      {
        StringBuilder sb = new StringBuilder();
        foreach (string s in var)
        {
          if (sb.Length > 0) sb.Append(';');
          sb.Append(s);
        }
        m_CurrentSection.Add(sName, sb.ToString());
      }
      return true;
    }

    /// <summary>
    /// T needs a public parameterless constructor. Each entry is restored through a LoadFromString
    /// method and saved through GetSaveString, both bound at runtime.
    /// </summary>
    public bool ObjectList<T>( ref List<T> list, string sName, Action alternatively=null)
    {
      if( m_bLoading)
	  {
        List<string> tempList = new List<string>();
	      if( StringList(ref tempList, sName) == false)
		  {
          // The callback runs when the key is missing or when an element can't be constructed. The
          // list is then left as it was (missing key) or partly filled (construction failure).
          if (alternatively != null)
            alternatively();
			    return false;
		  }

		  list = new List<T>();
        foreach (string entry in tempList)
		  {
				// problem: we don´t know about possible side effects at construction
				dynamic temp;
				try
				{
					temp = (T)(Activator.CreateInstance(typeof(T)));
				}
				catch( Exception)
				{
          if (alternatively != null)
            alternatively();
					return false;
				}

			// load from string may throw exceptions if temp has no LoadFromString-method
			try 
			{
			  dynamic tempObj = temp;
			  tempObj.LoadFromString( entry);
			}
			catch( Exception)
			{
			}				
			
			// The object is added even when LoadFromString threw, so it keeps its constructor
			// state.
			list.Add(temp);
		  }
		} 
		else
	  {
		  List<string> slist = new List<string>();
		      
		  foreach (T p in list)
		  {
				string temp;

				try
				{
				  dynamic pobj = p;
				  temp = pobj.GetSaveString();
				}
				catch( Exception)
				{
					// Items without a usable GetSaveString are left out of the saved list.
					continue;
				}
			  slist.Add( temp);				
		  }

		  StringList( ref slist, sName);
	  }
	  return true;
    }

    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the char-parameter .
    /// </summary>
    /// <param name="var">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="defaultValue">default value of this parameter</param>
    public void Char(ref char var, string sName, char defaultValue)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        string temp = "";
        // A char is stored in quotes, for example 'x', so only a value of exactly three characters
        // with quotes at both ends loads.
        if (m_CurrentSection.TryGetValue(sName, out temp) && temp.Length == 3 && temp[0] == '\'' && temp[2] == '\'')
        {
          var = temp[1];
          bSuccess = true;
        }
        if (!bSuccess)
        {
          var = defaultValue;
          SetSuccess(false);
        }
      }
      else m_CurrentSection.Add(sName,"\'"+var.ToString()+"\'");
    }
    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the color-parameter .
    /// </summary>
    /// <param name="rgb">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="defaultValue">default value of this parameter</param>
    public void Color(ref int rgb, string sName, int defaultValue)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        rgb = defaultValue;
        string temp;
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          bSuccess = EUtil.ParseColor(temp, ref rgb);
        }
        // Using & keeps an earlier failure: one bad key makes the whole load report false.
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else 
      {
        string temp = EUtil.FormatColor(rgb);
        m_CurrentSection.Add(sName,temp);
      }
    }
    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the windows-color-parameter.
    /// </summary>
    /// <param name="c">as*signed variable to operate on</param>
    /// <param name="name">the key of the setting parameter</param>
    /// <param name="defaultColor">default value of this parameter</param>
    public void Color(ref System.Drawing.Color c, string name, System.Drawing.Color defaultColor)
    {
      // The colour goes through its ARGB int, so alpha is stored along with RGB.
      int rgb = c.ToArgb();
      Color(ref rgb, name, defaultColor.ToArgb());
      if (m_bLoading) c = System.Drawing.Color.FromArgb(rgb);
    }
    public void Color(ref System.Drawing.Color c, string name, int defaultColor)
    {
      int rgb = c.ToArgb();
      Color(ref rgb, name, defaultColor);
      if (m_bLoading) c = System.Drawing.Color.FromArgb(rgb);
    }
    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the enumeration-parameter.
    /// </summary>
    /// <param name="enu">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="defaultValue">default value of this parameter</param>
    public void Enumm<T>(ref T enu, string sName, T defaultValue)
    {
      if (m_bLoading)
      {
        enu = defaultValue;
        string temp;
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          // Parsing ignores case. A missing key or a bad name falls back to the default without
          // clearing success.
          try {enu = (T)Enum.Parse(typeof(T), temp, true);}
          catch (Exception) {enu = defaultValue;}
        }
        SetSuccess(m_bLoadSuccess);
      }
      else m_CurrentSection.Add(sName, enu.ToString());
    }
    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the integer-parameter.
    /// </summary>
    /// <param name="n">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="nDefault">default value of this parameter</param>
    public void Int(ref int n, string sName, int nDefault)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        n = nDefault;
        string temp = "";
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          bSuccess = int.TryParse(temp, out n);
        }
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else m_CurrentSection.Add(sName,n.ToString());
    }
    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the double-parameter
    /// </summary>
    /// <param name="d">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="dDefault">default value of this parameter</param>
    public void Double(ref double d, string sName, double dDefault)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        d = dDefault;
        string temp = "";
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          // Invariant culture keeps '.' as the decimal separator whatever the user's locale is.
          bSuccess = double.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else m_CurrentSection.Add(sName,d.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the float-parameter
    /// </summary>
    /// <param name="f">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="fDefault">default value of this parameter</param>
    public void Float(ref float f, string sName, float fDefault)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        f = fDefault;
        string temp = "";
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          bSuccess = float.TryParse(temp, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        }
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else m_CurrentSection.Add(sName,f.ToString(CultureInfo.InvariantCulture));
    }


    /// <summary>
    /// abstraction of load/save functions. You don't have 
    /// to distinguish if the parameter is read or written.
    /// Here, the boolean-parameter.
    /// </summary>
    /// <param name="b">as*signed variable to operate on</param>
    /// <param name="sName">the key of the setting parameter</param>
    /// <param name="bDefault">default value of this parameter</param>
    public void Boolean(ref bool b, string sName, bool bDefault)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        b = bDefault;
        string temp = "";
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          // The comparison ignores case, so any of the ten words loads whichever BooleanStyle is
          // set.
          temp = temp.ToLower();
          int i;
          for (i=0; i<aTrueFalseStyles.Length; i++)
          {
            if (temp == aTrueFalseStyles[i].ToLower()) { b = (i % 2==0); break;}
          }
          if (i != aTrueFalseStyles.Length) bSuccess = true;
        }
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else
      {
        int i = (int)m_BooleanStyle;
        i*=2;
        if (!b)i++;
        m_CurrentSection.Add(sName,aTrueFalseStyles[i]);
      }
    }
    public void Time(ref DateTime t, string sName, DateTime defaultTime)
    {
      if (m_bLoading)
      {
        bool bSuccess = false;
        t = defaultTime;
        string temp = "";
        if (m_CurrentSection.TryGetValue(sName, out temp))
        {
          t = Alvetro.Common.Utils.ParsingTool.parseTime(temp, "yyyy-MM-dd HH-mm-ss.fff");
          // The parser result DateTime.MinValue counts as a failure, so a stored MinValue reads as
          // not loaded.
          if (t != DateTime.MinValue) bSuccess = true;
        }
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else m_CurrentSection.Add(sName, t.ToString("yyyy-MM-dd HH-mm-ss.fff"));
    }

    public void Font(ref Font font, string sName, Font defaultFont)
    {
      if (m_bLoading)
      {
        // A missing font key counts as success. Only a value the converter can't turn into a Font
        // clears the flag.
        bool bSuccess = true ;
        font = defaultFont;
        string temp = string.Empty;

        if(m_CurrentSection.TryGetValue(sName, out temp))
        {
          TypeConverter conv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Font));
          System.Drawing.Font loadedFont = null;
          try { loadedFont = conv.ConvertFromInvariantString(temp) as System.Drawing.Font; }
          catch (Exception) { loadedFont = null; }

          if(loadedFont != null)
          {
            font = loadedFont;
          }
          else bSuccess = false;
        }
        SetSuccess(m_bLoadSuccess & bSuccess);
      }
      else
      {
        TypeConverter conv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Font));
        string fontStr = conv.ConvertToInvariantString(font);

        // When the converter returns an empty string, no key is written.
        if(!string.IsNullOrEmpty(fontStr))
        {
          m_CurrentSection.Add(sName, fontStr);
        }
      }
    }
    #endregion

    #region static methods to keep the code in client programs compact
    /// <summary>
    /// compacts the saving process
    /// </summary>
    /// <param name="h">settings object like dialog form</param>
    /// <param name="fn">file name to save settings</param>
    /// <returns>true if successful</returns>
    public static bool save(ISettingsObject h, string fn)
    {
      ESettingsFile s = new ESettingsFile();
      return s.Save(fn,h);
    }

    /// <summary>
    /// compacts the loading process
    /// </summary>
    /// <param name="h">settings object like dialog form</param>
    /// <param name="fn">file name to load settings</param>
    public static void load(ISettingsObject h, string fn)
    {
      ESettingsFile s = new ESettingsFile();
      // The load result is discarded. Defaults are still applied when the file is missing.
      s.Load(fn,h);
    }
    #endregion
    #region [m_Sections | m_CurrentSection;]
    protected Dictionary<string,ESection> m_Sections = new Dictionary<string,ESection>();//[section]->Dictionary
    protected ESection m_CurrentSection;
    #endregion

  }

  public class ESharedItems
  {
    public static List<ESharedFolderInfo> GetSharedFolders()
    {
      System.Collections.Generic.List<ESharedFolderInfo> info = 
                                                new List<ESharedFolderInfo>();

      ManagementObjectSearcher searcher = new
      ManagementObjectSearcher("select * from win32_share");

      foreach (ManagementObject managementObject in searcher.Get())
      {
        // Win32_Share Type 0 is a disk drive share. Printers, IPC and admin shares are skipped.
        if (managementObject["Type"].ToString() == "0") //DiskDrive=0 
        {
          ESharedFolderInfo temp = new ESharedFolderInfo();
          temp.Name = managementObject["Name"].ToString();
          temp.Path = managementObject["Path"].ToString();
          temp.Caption = managementObject["Caption"].ToString();
          info.Add(temp);
        }
      }
      return info;
    }

    public static List<ESharedFolderInfo> GetMappedPaths()
    {
      System.Collections.Generic.List<ESharedFolderInfo> info = 
                                                new List<ESharedFolderInfo>();

      ManagementObjectSearcher search = new
      ManagementObjectSearcher("select * from win32_LogicalDisk");

      foreach (ManagementObject managementObject in search.Get())
      {
        // Win32_LogicalDisk DriveType 4 is a network drive. ProviderName holds the remote path the
        // drive letter maps to.
        if (managementObject["DriveType"].ToString() == "4")
        {
          ESharedFolderInfo temp = new ESharedFolderInfo();
          temp.Name = managementObject["Name"].ToString();
          temp.Path = managementObject["ProviderName"].ToString();
          info.Add(temp);
        }
      }
      return info;
    }
  }

  public class ESharedFolderInfo
  {
    private string _Name;
    private string _Path;
    private string _Caption;

    public string Name
    {
      get { return _Name; }
      set { _Name = value; }
    }

    public string Path
    {
      get { return _Path; }
      set { _Path = value; }
    }

    public string Caption
    {
      get { return _Caption; }
      set { _Caption = value; }
    }

    public string ResolveNetworkPath(string localPath)
    {
      // The shared folder's local path is swapped for its share name and prefixed with this host.
      // Example: Path "C:\Data", Name "Data", "C:\Data\x.txt" becomes "\\host\Data\x.txt".
      string network = localPath.Replace(_Path, _Name);
      string local   = Dns.GetHostName();

      return string.Format(@"\\{0}\{1}", local, network);
    }

    public ESharedFolderInfo()
    {
      _Name = "";
      _Path = "";
      _Caption = "";
    }

    public ESharedFolderInfo(string name, string path, string caption)
    {
      _Name = name;
      _Path = path;
      _Caption = caption;
    }

  }
}
