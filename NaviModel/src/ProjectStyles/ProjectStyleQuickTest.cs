/*
 * Builds project layouts in an in-memory FakeFS and checks that ProjectStyle.fromExistingPath
 * finds each layout from both its folder path and its project file path. It also checks that each
 * SaveStyle subclass derives the expected paths, names and thumbnail file name from
 * "c:\temp\name.nmp", and that init creates the expected folders and files. Each method returns
 * true only if all of its checks hold, and the checks are chained with && or & into one flag.
 * getUtm32 supplies the reference system that init saves into Geodesy.conf.
 */
using Alvetro.Utils;
using Alvetro.MGeodesy.Definitions;

namespace NaviModel.ProjectStyles
{
	public class ProjectStyleQuickTest
	{
		/// <summary>
		/// Classic layout: the project file a.nmp sits beside a folder a that holds Toppings, and
		/// only the file path is probed.
		/// </summary>
		public static bool isClassic()
		{
			var fs = new FakeFS();
			fs.files.Add("c:\\temp\\myprojects\\a.nmp");
			fs.dirs.Add("c:\\temp\\myprojects\\a\\Toppings");
			ProjectStyle ps = ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a.nmp", fs);
			bool a = ps != null && ps is SaveStyleClassic;
			return a;
		}
		public static bool isMivStyle()
		{
			var fs = new FakeFS();
			fs.files.Add("c:\\temp\\myprojects\\a.nmp\\Project.nmp");
			fs.dirs.Add("c:\\temp\\myprojects\\a.nmp\\Project\\Toppings");
			// The non-short-circuit & runs both probes even when the first fails, so the folder
			// path c:\temp\myprojects\a.nmp and the Project.nmp file inside it must both resolve
			// to SaveStyleMiv.
			bool a =
				ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a.nmp", fs) is SaveStyleMiv 
				& ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a.nmp\\Project.nmp", fs) is SaveStyleMiv;
			return a;
		}
		public static bool isMivExtendedStyle()
		{
			var fs = new FakeFS();
			// MivExtended layout: the folder a.nmp holds a file with the same name, a.nmp, and a
			// subfolder a that holds Toppings.
			fs.files.Add("c:\\temp\\myprojects\\a.nmp\\a.nmp");
			fs.dirs.Add("c:\\temp\\myprojects\\a.nmp\\a\\Toppings");
			bool a =
				ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a.nmp", fs) is SaveStyleMivExtended 
				& ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a.nmp\\a.nmp", fs) is SaveStyleMivExtended;
			return a;
		}
		public static bool isMattStyle()
		{
			var fs = new FakeFS();
			// Matt layout: the folder a holds a.nmp plus Export and Settings. The Matt probe looks
			// for Export and for a file named after the folder, and the folder form also requires
			// Settings.
			fs.files.Add("c:\\temp\\myprojects\\a\\a.nmp");
			fs.dirs.Add("c:\\temp\\myprojects\\a\\Export");
			fs.dirs.Add("c:\\temp\\myprojects\\a\\Settings");

			bool a =
				ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a", fs) is SaveStyleMatt
			& ProjectStyle.fromExistingPath("c:\\temp\\myprojects\\a\\a.nmp", fs) is SaveStyleMatt;
			return a;
		}
		public static bool createClassic()
		{
			bool res = true;
			// The path getters are checked before init, so they depend only on how the constructor
			// splits the path: dir c:\temp, name "name", ext ".nmp". The thumbnail name is
			// "name.nmp" lowercased with the dot dropped.
			ProjectStyle ps = new SaveStyleClassic(@"c:\temp\name.nmp");
			res = res
			&& ps.GetNMPfullpath() == @"c:\temp\name.nmp"
			&& ps.getPalettesDir() == @"c:\temp\name\Toppings\Palettes"
			&& ps.GetProjectPath() == @"c:\temp\name.nmp"
			&& ps.GetProjectFolder() == @"c:\temp\name"
			&& ps.GetProjectName() == @"name"
			&& ps.GetThumbnailFileName() == @"namenmp.png"
			&& ps.GetApplicationTitle() == @"name.nmp"
			&& ps.GetProjectNameForProjectTree() == @"name.nmp";
			EFileSystem fs = new FakeFS();
			// Init starts with a write-access check on the parent folder, so c:\temp is created in
			// the fake file system first.
			fs.CreateDirectory(@"c:\temp");
			// The error string that init returns is discarded, so a failed init shows up only as a
			// missing folder or file in the checks below. Config is passed as null.
			ps.init(fs, getUtm32(), null);
			return res 
			&& fs.DirectoryExists(@"c:\temp\name") && fs.DirectoryExists(@"c:\temp\name\Toppings") && fs.FileExists(@"c:\temp\name\Toppings\Geodesy.conf") && fs.DirectoryExists(@"c:\temp\name\Export") && fs.FileExists(@"c:\temp\name.nmp");
		}
		public static bool createMiv()
		{
			bool res = true;
			// Miv moves the project into the folder name.nmp and renames the inner project
			// "Project". The project file, folder and name therefore differ from Classic, while
			// the title, tree name and thumbnail still come from the folder name "name.nmp".
			SaveStyleMiv ps = new SaveStyleMiv(@"c:\temp\name.nmp");
			res = res
			&& ps.GetNMPfullpath() == @"c:\temp\name.nmp\" + "Project.nmp"
			&& ps.getPalettesDir() == @"c:\temp\name.nmp\Project\Toppings\Palettes"
			&& ps.GetProjectFolder() == @"c:\temp\name.nmp\Project"
			&& ps.GetProjectPath() == @"c:\temp\name.nmp"
			&& ps.GetProjectName() == @"Project"
			&& ps.GetThumbnailFileName() == @"namenmp.png"
			&& ps.GetApplicationTitle() == @"name.nmp"
			&& ps.GetProjectNameForProjectTree() == @"name.nmp";
			EFileSystem fs = new FakeFS();
			fs.CreateDirectory(@"c:\temp");
			ps.init(fs, getUtm32(), null);
			return res && fs.DirectoryExists(@"c:\temp\name.nmp") && fs.DirectoryExists(@"c:\temp\name.nmp\Project") && fs.DirectoryExists(@"c:\temp\name.nmp\Project\Toppings") && fs.DirectoryExists(@"c:\temp\name.nmp\Project\Export") && fs.FileExists(@"c:\temp\name.nmp\Project\Toppings\Geodesy.conf") && fs.FileExists(@"c:\temp\name.nmp\Project.nmp");
		}
		public static bool createMivExtended()
		{
			bool res = true;
			// MivExtended keeps the name "name" inside the folder name.nmp, which gives the
			// project file c:\temp\name.nmp\name.nmp and the project folder c:\temp\name.nmp\name.
			SaveStyleMivExtended ps = new SaveStyleMivExtended(@"c:\temp\name.nmp");
			res = res
			&& ps.GetNMPfullpath() == @"c:\temp\name.nmp\" + "name.nmp"
			&& ps.getPalettesDir() == @"c:\temp\name.nmp\name\Toppings\Palettes"
			&& ps.GetProjectFolder() == @"c:\temp\name.nmp\name"
			&& ps.GetProjectPath() == @"c:\temp\name.nmp"
			&& ps.GetProjectName() == @"name"
			&& ps.GetThumbnailFileName() == @"namenmp.png"
			&& ps.GetApplicationTitle() == @"name.nmp"
			&& ps.GetProjectNameForProjectTree() == @"name.nmp";
			EFileSystem fs = new FakeFS();
			fs.CreateDirectory(@"c:\temp");
			ps.init(fs, getUtm32(), null);
			return res && fs.DirectoryExists(@"c:\temp\name.nmp") && fs.DirectoryExists(@"c:\temp\name.nmp\name") && fs.DirectoryExists(@"c:\temp\name.nmp\name\Toppings") && fs.DirectoryExists(@"c:\temp\name.nmp\name\Export") && fs.FileExists(@"c:\temp\name.nmp\name\Toppings\Geodesy.conf") && fs.FileExists(@"c:\temp\name.nmp\name.nmp");
		}
		public static bool createMatt()
		{
			bool res = true;
			// Matt drops the extension from the folder, so everything lives under c:\temp\name.
			// Palettes and Geodesy.conf sit under Settings instead of Toppings, and the project
			// tree shows "Data".
			SaveStyleMatt ps = new SaveStyleMatt(@"c:\temp\name.nmp");
			res = res
			&& ps.GetNMPfullpath() == @"c:\temp\name\name.nmp"
			&& ps.getPalettesDir() == @"c:\temp\name\Settings\Palettes"
			&& ps.GetProjectFolder() == @"c:\temp\name"
			&& ps.GetProjectPath() == @"c:\temp\name"
			&& ps.GetProjectName() == @"name"
			&& ps.GetThumbnailFileName() == @"namenmp.png"
			&& ps.GetApplicationTitle() == @"name.nmp"
			&& ps.GetProjectNameForProjectTree() == @"Data";
			EFileSystem fs = new FakeFS();
			fs.CreateDirectory(@"c:\temp");
			ps.init(fs, getUtm32(), null);
			return res && fs.DirectoryExists(@"c:\temp\name") && fs.DirectoryExists(@"c:\temp\name\Export") && fs.FileExists(@"c:\temp\name\Settings\Geodesy.conf") && fs.FileExists(@"c:\temp\name\name.nmp");
		}
		/// <summary>
		/// All four layouts of the same project are expected to give "name.nmp": a top-level file,
		/// a Project.nmp inside the folder, a same-named file inside the folder, and a file inside
		/// a folder without extension.
		/// </summary>
		public static bool GetProjectName()
		{
			bool res = true;
			res = res && Alvetro.Utils.EUtil.GetProjectName(@"c:\temp\name.nmp") == @"name.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectName(@"c:\temp\name.nmp\Project.nmp") == @"name.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectName(@"c:\temp\name.nmp\name.nmp") == @"name.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectName(@"c:\temp\name\name.nmp") == @"name.nmp";
			return res;
		}
		/// <summary>
		/// Each pair is a project file path and the project path that EUtil.GetProjectPath should
		/// return. A Project file or a same-named file inside a folder that carries the extension
		/// maps to that folder, for both .nmp and .hmd and for network paths. A file placed
		/// directly in an ordinary folder maps to itself.
		/// </summary>
		public static bool GetProjectPath()
		{
			bool res = true;
			var fn = @"C:\Users\user1\Documents\NaviModel Producer\Harbour profile.nmp\Project.nmp";
			var proj = @"C:\Users\user1\Documents\NaviModel Producer\Harbour profile.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			fn = @"\\fileserver.example\data\Users\user2\Scan Wall 11_01_2021\_user1 navimodel project\wall.nmp\Project.nmp";
			proj = @"\\fileserver.example\data\Users\user2\Scan Wall 11_01_2021\_user1 navimodel project\wall.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			fn = @"C:\temp\Project.nmp";
			proj = @"C:\temp\Project.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			fn = @"\\fileserver.example\data\DataSets\Internal_use_only\RobotTests\NM4.6\pipewrap\testdata\wrap.nmp";
			proj = @"\\fileserver.example\data\DataSets\Internal_use_only\RobotTests\NM4.6\pipewrap\testdata\wrap.nmp";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			fn = @"C:\Users\user1\projects\AA.hmd\Project.hmd";
			proj = @"C:\Users\user1\projects\AA.hmd";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			fn = @"C:\temp\Project.hmd";
			proj = @"C:\temp\Project.hmd";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			fn = @"C:\temp\k.hmd\k.hmd";
			proj = @"C:\temp\k.hmd";
			res = res && Alvetro.Utils.EUtil.GetProjectPath(fn) == proj;
			return res;
		}
		/// <summary>
		/// Geodesy.init runs on every call, before the WGS84 UTM zone 32N reference system is
		/// constructed.
		/// </summary>
		static AlvetroReferenceSystem getUtm32()
		{
			Geodesy.init();
			var utm32 = new AlvetroReferenceSystem(ReferenceSystem.WGS84_UTM32N);
		    return utm32;
		}
	}
}
