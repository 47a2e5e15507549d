/*
 * Describes four on-disk layouts of a NaviModel project and derives every project path from three
 * fields: the constructor splits a path into dir, name and ext, and each subclass rewrites dir or
 * name to match its layout. fromExistingPath probes an existing path against the layouts in a
 * fixed order and returns the first match. createNewProject builds the layout chosen by the shared
 * static style, which s_onSaveStyle cycles and stores in Recent. New projects are created through
 * the shared Init, which writes through an EFileSystem so that an in-memory file system can stand
 * in for the disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Common.Utils;

namespace NaviModel.ProjectStyles
{
	public abstract class ProjectStyle
	{
		/// <summary>
		/// These values are stored as plain ints in style. New has no class of its own and serves
		/// as the upper bound when s_onSaveStyle wraps around.
		/// </summary>
		private enum SaveStyle
		{
			Classic = 1,
			Miv = 2,
			MivExtended = 3,
			Matt = 4,
			New = 5
		}

		/// <summary>
		/// This field is read once from the Recent store when the type is first used and is shared
		/// by all instances. -1 means that no style has been stored yet.
		/// </summary>
		static int style = Recent.getInt("NewProjectStyle", -1);

		/// <summary>
		/// dir, name and ext start as the directory, base name and extension of the constructor
		/// path. Subclass constructors then rewrite dir or name, and every path getter builds on
		/// the rewritten values.
		/// </summary>
		protected string dir;
		protected string name;
		protected string ext;

		/// <summary>
		/// Builds the layout selected by style on the real disk through DiskFileSystem. It returns
		/// null together with the error text when init reports a failure, and otherwise returns the
		/// project with error set to null.
		/// </summary>
		public static ProjectStyle createNewProject(string path, AlvetroReferenceSystem geodesy, Wizards.Config config, out string error)
		{
			ProjectStyle pr = null;
			// Without a stored choice, Matt is the default. The default is kept in the static
			// field but is written to Recent only by s_onSaveStyle.
			if (style == -1)
				style = (int)SaveStyle.Matt;
			if (style == (int)SaveStyle.Classic)
				pr = new SaveStyleClassic(path);
			if (style == (int)SaveStyle.Miv)
				pr = new SaveStyleMiv(path);
			if (style == (int)SaveStyle.MivExtended)
				pr = new SaveStyleMivExtended(path);
			if (style == (int)SaveStyle.Matt)
				pr = new SaveStyleMatt(path);

			error = pr.init(new DiskFileSystem(), geodesy, config);
			if (error != null)
				return null;
			return pr;
		}

		/// <summary>
		/// Returns null for a null or empty path before touching any file system, and falls back to
		/// the real disk when fs is omitted. The probes run in the order Matt, MivExtended, Miv,
		/// Classic, and the first non-null result wins. A path that fits several layouts is
		/// therefore reported as the earliest of them, so reordering these calls changes how
		/// existing projects are read.
		/// </summary>
		public static ProjectStyle fromExistingPath(string path, EFileSystem fs=null)
		{
			if (String.IsNullOrEmpty(path))
				return null;
			if (fs==null)
				fs = new DiskFileSystem();
		  	ProjectStyle ps;
            ps = SaveStyleMatt.fromPath(path, fs);
            if (ps != null)
                return ps;
            ps = SaveStyleMivExtended.fromPath(path, fs);
            if (ps != null)
                return ps;
            ps = SaveStyleMiv.fromPath(path, fs);
            if (ps != null)
                return ps;
            ps = SaveStyleClassic.fromPath(path, fs);
            return ps;
        }

		/// <summary>
		/// Advances style cyclically 1→2→3→4→1 and resets any out-of-range value to Classic.
		/// Example: -1 becomes 0, which is below Classic, so it is reset to 1; 4 becomes 5, which
		/// reaches New, so it is also reset to 1. The new value is stored under "NewProjectStyle"
		/// and logged.
		/// </summary>
		public static void s_onSaveStyle()
		{
			style++;
			if (style >= (int)SaveStyle.New || style < (int)SaveStyle.Classic)
				style = (int)SaveStyle.Classic;
			string styl_str = "";
			if (style == (int)SaveStyle.Classic)
				styl_str = "1 Name.nmp (classic)";
			if (style == (int)SaveStyle.Miv)
				styl_str = "2 Name.nmp/Project.nmp (miv)";
			if (style == (int)SaveStyle.MivExtended)
				styl_str = "3 Name.nmp/Name.nmp (okr)";
			if (style == (int)SaveStyle.Matt)
				styl_str = "3 Name/Name.nmp (matt)";
			
			Recent.setInt("NewProjectStyle", style);
			GlobalSingleton.LogMessage("Save style = " + styl_str);
		}

		/// <summary>
		/// Example: "c:\temp\name.nmp" gives dir "c:\temp", name "name" and ext ".nmp".
		/// </summary>
		protected ProjectStyle(string path)
		{
			dir = System.IO.Path.GetDirectoryName(path);
			name = System.IO.Path.GetFileNameWithoutExtension(path);
			ext = System.IO.Path.GetExtension(path);
		}

		// Almost pure virtual functions
		public abstract string init(EFileSystem fs, AlvetroReferenceSystem geodesy, Wizards.Config config);
		public abstract string GetNMPfullpath();
		public abstract string GetProjectPath();
		public abstract string GetProjectName();
		public abstract string getPalettesDir();
       
        /// <summary>
        /// The base folder is dir\name; Matt overrides this with dir itself because its dir already
        /// includes the name.
        /// </summary>
        public virtual string GetProjectFolder() 
		{ 
			return System.IO.Path.Combine(dir, name);
		}
		public virtual string GetProjectNameForProjectTree() 
		{ 
			return name + ext;
		}
		public virtual string GetApplicationTitle() 
		{ 
			return name + ext;
		}
		public virtual string GetExtension()
		{ 
			return ext;
		}

		//! Implemented to avoid hardcoding of folder names in code.
		//! It helps save / load, and it helps when copying the nmp folder and showing it in the project tree. It also helps cleaning up the project tree.
		//! It's actually not used very much.
		public virtual string GetSettingsFolderName() { return "Toppings"; }
		/// <summary>
		/// In the base layout, settings and data share the Toppings folder; Matt overrides both
		/// names.
		/// </summary>
		public virtual string GetDataFolderName() { return "Toppings"; }
		public virtual string GetExportFolderName() { return "Export"; }
		public virtual string GetPalettesFolderName() { return "Palettes"; }
    
		//! These functions defines the folder structure of the project.
		//! GetMandatoryFilesFolder returns the location of all folders that shall never be changed by users.
		//! GetDataFolderPath returns the folder for all prosessing of data, such as segmentation or row detection, but the data is preprocessed by podium.		
		public virtual string GetMandatoryFilesFolderPath() { return System.IO.Path.Combine(dir, name, GetSettingsFolderName()); }
		public virtual string GetDataFolderPath(string subFolderName=null) { return System.IO.Path.Combine(dir, name, GetDataFolderName()); }
		public virtual string GetExportFolderPath() { return System.IO.Path.Combine(dir, name, GetExportFolderName()); }

	    //! These functions define the names of mandatory project items and their file extensions
		public virtual string GetGeodesyFileNameWithExt() { return "Geodesy.conf"; }
		public virtual string GetSettingsFileNameWithExt() { return "Settings.xml"; }
		public virtual string GetWindowsFileNameWithExt() { return "windows.xml"; }
		public virtual string GetToolbarLayoutFileNameWithExt() { return "ToolbarLayout.xml"; }


		//! Prefixes used in nmp file
		public virtual string GetGeodesyProjectFileTag() { return "Geodesy"; }
		public virtual string GetSettingsProjectFileTag() { return "ProjectSettings"; }
		public virtual string GetToolbarLayoutProjectFileTag() { return "ToolbarLayout"; }
		public virtual string GetWindowsProjectFileTag() { return "Windows"; }

		//! Functions returning paths to mandatory project items
        //! Use the default relative path to be independent of the type of project style
		public virtual string GetGeodesyFilePath(out string relativePath)
		{
			var fullpath = System.IO.Path.Combine(GetMandatoryFilesFolderPath(), GetGeodesyFileNameWithExt());
			relativePath = PathTool.getRelativePath(fullpath, GlobalSingleton.DataModel.getProjectFolder());
  			return fullpath;
		}
        public virtual string GetWindowsFilePath(out string relativePath)
		{
            // In the base layout, the windows and toolbar files sit directly in dir\name rather
            // than in the settings folder; Matt moves them into Settings.
            var fullpath = System.IO.Path.Combine(System.IO.Path.Combine(dir, name), GetWindowsFileNameWithExt());
			relativePath = PathTool.getRelativePath(fullpath, GlobalSingleton.DataModel.getProjectFolder());
            return fullpath;
		}
        public virtual string GetToolbarLayoutFilePath(out string relativePath)
		{
			var fullpath = System.IO.Path.Combine(System.IO.Path.Combine(dir, name), GetToolbarLayoutFileNameWithExt());	
			relativePath = PathTool.getRelativePath(fullpath, GlobalSingleton.DataModel.getProjectFolder());
  			return fullpath;
		}
		public virtual string GetSettingsFilePath(out string relativePath)
		{	
			var fullpath = System.IO.Path.Combine(GetMandatoryFilesFolderPath(), GetSettingsFileNameWithExt());
			relativePath = PathTool.getRelativePath(fullpath, GlobalSingleton.DataModel.getProjectFolder());
  			return fullpath;
		}

		public string GetThumbnailFileName()
		{
			// Example: "name.nmp" goes through ConstructThumbnailFileName and becomes
			// "namenmp.png".
			return ConstructThumbnailFileName(GetTextForThumbnail());
		}

		protected virtual string GetTextForThumbnail()
		{
			return name+ext;
		}

		/// <summary>
		/// Lowercases the text and keeps only the ASCII letters a–z and digits, then appends
		/// ".png". Example: "My Proj_2.nmp" becomes "myproj2nmp.png", and text with no such
		/// characters gives ".png".
		/// </summary>
		private string ConstructThumbnailFileName(string text)
		{
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
            string text_lower = text.ToLower();
            for (int i = 0; i < text_lower.Length; i++)
            {
                char c = text_lower[i];
                if (('a' <= c && c <= 'z') || ('0' <= c && c <= '9'))
                {
                    sb.Append(c);
                }
            }
            sb.Append(".png");
            return sb.ToString();
		}

		/// <summary>
		/// Reads palettes with System.IO on the real disk rather than through an EFileSystem. Files
		/// that LoadPal rejects are skipped, and a missing palette folder gives an empty list.
		/// </summary>
		public List<NMPalette> getPalettes()
		{
			string dest = this.getPalettesDir();
			List<NMPalette> res = new List<NMPalette>();
			if (System.IO.Directory.Exists(dest))
			{
				string[] files = System.IO.Directory.GetFiles(dest);
				foreach (string file in files)
				{	
					NMPalette pal = new NMPalette();
					if (pal.LoadPal(file))
						res.Add(pal);
				}
				return res;
			}
			else 	//!< no palette dir is present, return empty list
				return res;
		}

		/// <summary>
		/// The destination is emptied first, so palettes that are not in v are removed. Each
		/// palette is written as its EModel.Name plus ".pal", so two palettes with the same name
		/// end up as one file.
		/// </summary>
		public void savePalettes(List<NMPalette> v)
		{
			string dest = this.getPalettesDir();
			EUtil.emptyDirectory(dest);
			foreach(NMPalette p in v) 
				p.save(dest + "\\" + p.EModel.Name + ".pal");
		}

		/// <summary>
		/// The shared creation sequence: it checks write access on dir, creates folders, writes the
		/// project file and the geodesy file, then creates the palette folder. Only fulldir comes
		/// from the parameters; the settings, export, project file and palette paths come from the
		/// overridable getters and the instance fields. It returns null on success, and the check's
		/// message or an exception's message on failure.
		/// </summary>
		protected string Init(string dir, string name, AlvetroReferenceSystem geodesy, Wizards.Config config, EFileSystem fs)
		{
			try 
			{
				string retval = fs.hasWriteAccess(dir);
				if (retval!=null) 
					return retval;
				string fulldir = System.IO.Path.Combine(dir, name);

				var mandatoryFilesFolderPath = GetMandatoryFilesFolderPath();
				var exportFolderPath = GetExportFolderPath();
				var geodesyFilenameWithExt = GetGeodesyFileNameWithExt();

				// Folders are created before any file is written into them. The export and
				// settings folders lie under fulldir in all four layouts.
				fs.CreateDirectory(fulldir);
				fs.CreateDirectory(mandatoryFilesFolderPath);
				fs.CreateDirectory(exportFolderPath);
	
				var geodesyFilenameWithPath = System.IO.Path.Combine(mandatoryFilesFolderPath, geodesyFilenameWithExt);
				// The geodesy path is stored relative to the project folder, e.g.
				// "Toppings\Geodesy.conf" for Classic and "Settings\Geodesy.conf" for Matt.
				var geodesyFileRelativePath = PathTool.getRelativePath(geodesyFilenameWithPath, fulldir); //! The geodesy file

				// The project file is XML with a PROJECT root that carries a VERSION attribute and
				// one Geodesy element holding the relative path of the geodesy file.
				var rootNode = new System.Xml.Linq.XDocument(
					new System.Xml.Linq.XDeclaration("1.0","utf-8","yes"),
						new System.Xml.Linq.XElement("PROJECT", 
					new System.Xml.Linq.XAttribute("VERSION", EUtil.GetApplicationVersionSVNRevCompensated()),
					new System.Xml.Linq.XElement(GetGeodesyProjectFileTag(),geodesyFileRelativePath)
					)
					);
 
				var nmp_xmlstrnew = rootNode.ToString();
 				// The project file is written even when geodesy is null; in that case it refers to
 				// a geodesy file that is not written here.
 				fs.WriteAllText(GetNMPfullpath(), nmp_xmlstrnew);
				if (geodesy!=null) //! need to save geodesy config only if desirable
					fs.WriteAllText(geodesyFilenameWithPath, geodesy.Save().ToString());

				// The palette folder comes last, so an exception there returns a message after the
				// project file has already been written.
				string palDir = this.getPalettesDir();	
				createPaletteFolder(fs, palDir);
 
				return null;
			} catch (Exception e) 
			{
				return e.Message;
			}
		}

		/// <summary>
		/// Creates the palette folder, then copies every file from the Palettes folder of the
		/// program data folder into it. If that source folder is absent, the palette folder is left
		/// empty.
		/// </summary>
		private void createPaletteFolder(EFileSystem fs, string project_palettes_dir)
		{		
			// Create palette dir and copy all palettes from program data folders to whereever palettes are saved
            fs.CreateDirectory(project_palettes_dir);
			string src = EUtil.GetProgramDataFolder() + @"\Palettes";
			if (fs.DirectoryExists(src))
			{
				string[] files = System.IO.Directory.GetFiles(src);
				foreach (string file in files)
					EUtil.copy(file, project_palettes_dir);
			}
		}
	}

    /// <summary>
    /// Classic layout: the project file dir\name.ext sits beside a same-named folder dir\name that
    /// holds Toppings and Export.
    /// </summary>
    public class SaveStyleClassic : ProjectStyle
    {
		public SaveStyleClassic(string path) : base(path) {}
		public override string init(EFileSystem fs, AlvetroReferenceSystem geodesy, Wizards.Config config) 
		{
			return this.Init(dir, name, geodesy, config, fs);
		}
		public override string GetNMPfullpath() 
		{
			return System.IO.Path.Combine(dir, name+ext);
		}
		public override string getPalettesDir()
		{
			return dir + "\\" + name + "\\Toppings\\Palettes";
		}
        public override string GetProjectPath() 
        { 
            return System.IO.Path.Combine(dir, name + ext);
        }
        public override string GetProjectName()
        {
            return name;
        }
		/// <summary>
		/// Accepts only an existing file with a project extension that has a sibling folder with
		/// the same base name. Example: c:\p\a.nmp requires the folder c:\p\a. A file whose name
		/// equals its parent folder's name, such as c:\p\a.nmp\a.nmp, is rejected.
		/// </summary>
		public static SaveStyleClassic fromPath(string fn, EFileSystem fs)
		{
			string ext = System.IO.Path.GetExtension(fn);
			if (!Program.ProjectExtensions.Contains(ext))
				return null;
			string filnavn = System.IO.Path.GetFileName(fn);
			string sidstemappe = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(fn));
			if (filnavn == sidstemappe) // Then we have Matt
				return null;			
			if (!fs.FileExists(fn))
				return null;
			string container = System.IO.Path.GetDirectoryName(fn);
			string filename_wo_ext = System.IO.Path.GetFileNameWithoutExtension(fn);
			if (!fs.DirectoryExists(container + "\\" + filename_wo_ext))
				return null;
			return new SaveStyleClassic(fn);
		}
    }

    public class SaveStyleMiv : ProjectStyle
    {
        /// <summary>
        /// Example: "c:\temp\name.nmp" gives dir "c:\temp\name.nmp" and name "Project", while ext
        /// stays ".nmp", so the project file is dir\Project.nmp and the data sits in dir\Project.
        /// </summary>
        public SaveStyleMiv(string path) : base(path)
        {
			// Reset the folder name to name and change the project name to Project
            dir = System.IO.Path.Combine(dir, name + ext);
			name = "Project";
        }
        public override string init(EFileSystem fs, AlvetroReferenceSystem geodesy, Wizards.Config config) 
		{
            try 
			{
                // Init begins with a write-access check on dir, so the outer name.nmp folder is
                // created first. Failures here are returned as a message, the same way Init
                // reports its own.
                fs.CreateDirectory(dir);
 				return Init(dir, name, geodesy, config, fs);
            } catch (Exception e) 
			{
                return e.Message;
            }
        }
		public override string GetNMPfullpath() 
		{
			return System.IO.Path.Combine(dir, name + ext);
		}
	    public override string getPalettesDir() 
		{
            return System.IO.Path.Combine(dir, name, "Toppings\\Palettes");
		}
        public override string GetProjectPath() 
        { 
            return dir;
        }
        public override string GetProjectName() 
        { 
            return name;
        }
		public override string GetProjectNameForProjectTree()
		{
			return System.IO.Path.GetFileName(dir);
		}
		public override string GetApplicationTitle()
		{
			return System.IO.Path.GetFileName(dir); ;
		}

		protected override string GetTextForThumbnail()
		{
			return System.IO.Path.GetFileName(dir);
		}

        /// <summary>
        /// Accepts either the project folder or a file inside it; a file is replaced by its parent
        /// folder. The expected file is Project plus the folder's own extension, e.g.
        /// c:\p\a.nmp\Project.nmp. The match against GetFiles is an exact string comparison.
        /// </summary>
        public static SaveStyleMiv fromPath(string fn, EFileSystem fs)
        {
            if (fs.FileExists(fn))
                fn = System.IO.Path.GetDirectoryName(fn);  // Convert to dir
            string dir = fn;  // //data/miv.nmp
            string projfn = dir + "\\Project" + System.IO.Path.GetExtension(dir);
            if (fs.DirectoryExists(dir) && fs.GetFiles(dir).Contains(projfn))
                return new SaveStyleMiv(fn);
            return null;
        }
    }

    public class SaveStyleMivExtended : ProjectStyle
    {
        /// <summary>
        /// Example: "c:\temp\name.nmp" gives dir "c:\temp\name.nmp" with name "name", so the
        /// project file is dir\name.nmp and the data folder is dir\name.
        /// </summary>
        public SaveStyleMivExtended(string path) : base(path) 
		{
			// Reset the folder name to name
            dir = System.IO.Path.Combine(dir, name + ext);
		}
        public override string init(EFileSystem fs, AlvetroReferenceSystem geodesy, Wizards.Config config)
		{
            try 
			{
                fs.CreateDirectory(dir);
                return Init(dir, name, geodesy, config, fs);
            } catch (Exception e) 
			{
                return e.Message;
            }
		}
	    public override string getPalettesDir()
	    {
			return dir + "\\" + name + "\\Toppings\\Palettes";
		}
		public override string GetNMPfullpath() 
		{
			return System.IO.Path.Combine(dir, name + ext);
		}
        public override string GetProjectPath() 
        { 
            return dir;
        }
        public override string GetProjectName() 
        { 
            return name;
        }
		/// <summary>
		/// Two forms are accepted. In the first, a file inside a folder with the same name and a
		/// Toppings folder under container\base name is built from the container folder. In the
		/// second, a folder path holds a same-named file and a subfolder with the base name.
		/// Example: c:\p\a.nmp\a.nmp and c:\p\a.nmp both give dir c:\p\a.nmp.
		/// </summary>
		public static SaveStyleMivExtended fromPath(string fn, EFileSystem fs)
		{
			string container = System.IO.Path.GetDirectoryName(fn);
			string filename_wo_ext = System.IO.Path.GetFileNameWithoutExtension(fn);
			string ext = System.IO.Path.GetExtension(fn);
			string filename = System.IO.Path.GetFileName(fn);
			string lastdir = System.IO.Path.GetFileName(container);
			if (filename == lastdir && 
				fs.FileExists(fn) && fs.DirectoryExists(container+"\\"+filename_wo_ext+"\\"+"Toppings"))
				return new SaveStyleMivExtended(container);			
			if (fs.FileExists(fn+"\\"+filename) && fs.DirectoryExists(fn+"\\"+filename_wo_ext))
				return new SaveStyleMivExtended(fn);	
			return null;
		}
    }
    public class SaveStyleMatt : ProjectStyle
    {
        /// <summary>
        /// Example: "c:\temp\name.nmp" gives dir "c:\temp\name", and every project item lives under
        /// that folder.
        /// </summary>
        public SaveStyleMatt(string path) : base(path) 
		{
			// Reset the folder name to name, remove extension and remove project name
			dir = System.IO.Path.Combine(dir, name);
		}
        public override string init(EFileSystem fs, AlvetroReferenceSystem geodesy, Wizards.Config config)
		{
			// Init combines its dir and name arguments into the project folder, so passing the
			// parent of dir together with name rebuilds dir, e.g. c:\temp plus name gives
			// c:\temp\name.
			string container = System.IO.Path.GetDirectoryName(dir);
			return Init(container, name, geodesy, config, fs);
		}
		public override string GetNMPfullpath() 
		{
			return System.IO.Path.Combine(dir, name + ext);
		}

		public override string getPalettesDir()
		{
			// Palettes go under Settings, e.g. c:\temp\name\Settings\Palettes, instead of the
			// Toppings path used by the other layouts.
			return System.IO.Path.Combine(GetMandatoryFilesFolderPath(), GetPalettesFolderName());
		}
        public override string GetProjectPath() 
        { 
            return dir;
        }
        public override string GetProjectFolder() 
        { 
            return dir;
        }
        public override string GetProjectName() 
        { 
            return name;
        }
		public override string GetProjectNameForProjectTree()
		{
			return GetDataFolderName();
		}


		/// <summary>
		/// The folder form is tried before the project file form.
		/// </summary>
		public static SaveStyleMatt fromPath(string fn, EFileSystem fs)
		{
			SaveStyleMatt ss = null;
			ss = fromFolder(fn, fs);
			if (ss != null) 
				return ss;
			ss = fromNmp(fn, fs);
			if (ss != null) 
				return ss;
			return null;
		}
		/// <summary>
		/// Requires Export and a file named after the folder (both checked by isFolder) as well as
		/// a Settings folder. It passes path plus the extension so that the constructor rebuilds
		/// dir as the folder itself: c:\p\a becomes c:\p\a.nmp, which gives dir c:\p\a.
		/// </summary>
		private static SaveStyleMatt fromFolder(string path, EFileSystem fs)
		{
			if (isFolder(path, fs)) 
			{
				if (!fs.DirectoryExists(System.IO.Path.Combine(path, "Settings")))
					return null;
				var foldername = System.IO.Path.GetFileName(path);
				var allpathprefix = System.IO.Path.Combine(path, foldername);
                foreach (var projext in Program.ProjectExtensions)
                {
                    var allpath = allpathprefix + projext;
                    if (fs.FileExists(allpath))
					    return new SaveStyleMatt(path + projext);
                    
                }
			}
			return null;
		}
		/// <summary>
		/// Relies only on the parent folder's Export folder and same-named project file; Settings
		/// is not checked here.
		/// </summary>
		private static SaveStyleMatt fromNmp(string nmp, EFileSystem fs)
		{
			if (isNmp(nmp, fs)) 
			{
				var projectPath = nmp;
				FixPathIfNecessary(nmp, ref projectPath);
				return new SaveStyleMatt(projectPath);
			}
			return null;
		}

		/// <summary>
		/// Example: c:\p\a\a.nmp becomes c:\p\a.nmp, so the constructor sets dir to c:\p\a rather
		/// than c:\p\a\a. When the folder name differs from the file's base name, the path is
		/// passed on unchanged.
		/// </summary>
		private static void FixPathIfNecessary(string nmp, ref string projectPath)
		{
			var project_file_from_nmp = System.IO.Path.GetFileName(nmp);
			var project_file_wo_extension = System.IO.Path.GetFileNameWithoutExtension(project_file_from_nmp);
			var folder_from_nmp = System.IO.Path.GetDirectoryName(nmp);
			// If the subfolder is the same as the project name, the dir variable needs to be assigned to the parent folder
			// Because dir shall not include project name for this project configuration
			if (System.IO.Path.GetFileName(folder_from_nmp) == project_file_wo_extension)
			{
				var parentFolderToNmp = System.IO.Path.GetDirectoryName(folder_from_nmp);
				projectPath = System.IO.Path.Combine(parentFolderToNmp, project_file_from_nmp);
			}
		}

		// Final logic regarding how the style is decided based on path
		private static bool isFolder(string path, EFileSystem fs)
		{
			if (fs.DirectoryExists(path+"\\Export"))
			{
				var foldername = System.IO.Path.GetFileName(path);
                foreach (var projext in Program.ProjectExtensions)
                {
                    if (fs.FileExists(path+"\\"+foldername+ projext))
						return true;
                }
			}
			return false;
		}
		/// <summary>
		/// Only the parent folder is checked, so fn itself is never tested for existence.
		/// </summary>
		private static bool isNmp(string fn, EFileSystem fs)
		{
			return isFolder(System.IO.Path.GetDirectoryName(fn), fs);
		}

		public override string GetSettingsFolderName() { return "Settings"; }
		public override string GetDataFolderName() { return "Data"; }

		//! Function return project structure in the complete and instructed way...
		public override string GetMandatoryFilesFolderPath() { return System.IO.Path.Combine(dir, GetSettingsFolderName()); }
		public override string GetExportFolderPath() { return System.IO.Path.Combine(dir, GetExportFolderName()); }
		/// <summary>
		/// Example: subFolderName "seg" gives c:\temp\name\Data\seg, and null gives
		/// c:\temp\name\Data.
		/// </summary>
		public override string GetDataFolderPath(string subFolderName = null)
		{
			string subpath = "";
			if (subFolderName != null)
				subpath = System.IO.Path.Combine(dir, GetDataFolderName(), subFolderName);
			else
				subpath = System.IO.Path.Combine(dir, GetDataFolderName());
			return subpath;
		}

        //! The windows and toolbar are saved via mainform to be consistent

		public override string GetWindowsFilePath(out string relativePath)
		{
            var fullpath = System.IO.Path.Combine(GetMandatoryFilesFolderPath(), GetWindowsFileNameWithExt());
			relativePath = PathTool.getRelativePath(fullpath, GlobalSingleton.DataModel.getProjectFolder());
            return fullpath;
		}

		public override string GetToolbarLayoutFilePath(out string relativePath)
		{
			var fullpath = System.IO.Path.Combine(GetMandatoryFilesFolderPath(), GetToolbarLayoutFileNameWithExt());
			relativePath = PathTool.getRelativePath(fullpath, GlobalSingleton.DataModel.getProjectFolder());
			return fullpath;
		}
    }


}
