/*
 * Handles the "update" console command. "update" or "update list" asks an update server for
 * available packages, lets the user pick one and installs it, while "update create" runs an
 * external creator tool. Installing downloads the zip into the install folder, renames each
 * changed file to .updated and extracts the new one. It also writes undoUpdate.bat, whose move
 * commands put the renamed files back. CheckVersion creates the shared HttpClient that Update
 * uses, so Update only works after CheckVersion has run, as UpdateFunction ensures.
 */
using static NaviModel.ENMSelectable;
using Alvetro.Utils;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Globalization;

namespace NaviModel
{
	public class SudoFunction
	{
		public static void s_onSudo(logWindowParams parameters)
		{
			// An empty parameter list or any other first word is ignored without a message.
			if (parameters.Length > 0 && parameters[0] == "update")
			{
				if (parameters.Length == 1 || parameters[1] == "list")
				{
					UpdateFunction();
				}
				else if (parameters[1] == "create")
				{
					CreateFunction();
				}
				else
				{
					GlobalSingleton.LogMessage("Unknown update command");
				}
			}
		}

		private static void CreateFunction()
		{
			string updateEXE = "\\\\fileserver.example\\Data\\Software\\Util\\RenriNixUpdateCreator\\RenriNixUpdateCreator.exe";
			if (!File.Exists(updateEXE))
			{
				GlobalSingleton.LogMessage("Not on ALVETRO network");
				return;
			}
			string program;
			// An ONLINE application maps to the code NM and a workspace with HAS_REMOTES to HD;
			// UpdateFunction filters packages by the same codes.
			if (GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.ONLINE)
				program = "NM";
			else if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
				program = "HD";
			else
			{
				GlobalSingleton.LogMessage("Unknown program");
				return;
			}
			var comment = EUtil.GetUserString("Name(comment) of update", "Sudo update");
			if (string.IsNullOrEmpty(comment))
			{
				GlobalSingleton.LogMessage("Need a name");
				return;
			}
			// Escaping quotes keeps the user comment a single quoted argument on the command line.
			var safeComment = comment.Replace("\"", "\\\"");
			EProcess process = new EProcess();
			process.StartInfo = new ProcessStartInfo
			{
				FileName = updateEXE,
				Arguments = $@"/create -{program} ""{safeComment}"" ""{EUtil.GetInstallFolder()}""",
				UseShellExecute = false,
				RedirectStandardOutput = true,
				CreateNoWindow = true
			};
			process.Start();
			// Reading all of standard output before WaitForExit stops the child from blocking on a
			// full output pipe while this process waits for it to exit.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			GlobalSingleton.LogMessage("ExitCode: " + process.ExitCode);
			GlobalSingleton.LogMessage("output: " + output);
		}

		/// <summary>
		/// Created lazily by CheckVersion and shared with Update; it stays null until the first
		/// version check.
		/// </summary>
		static HttpClient _httpClient = null;
		private static void UpdateFunction()
		{
			try
			{
				GlobalSingleton.LogMessage("Checking for new version");
				// A null result, from an HTTP error or a missing update header, ends the command
				// after CheckVersion has logged why.
				var urls = CheckVersion()?.ToList();
				if (urls == null)
					return;
				GlobalSingleton.LogMessage(string.Join("\n", urls));
				string url = urls.FirstOrDefault();
				if (urls.Any())
				{
					// url format: "uploads/NavigationCore_NaviModel_20210422T131545.zip"
					Regex re = new Regex("(?<branch>.+)_(?<date>[0-9]{8}T[0-9]{6})(_(?<comment>.*?))??(?<program>_update_.+)?.zip");
					var rows = new List<List<string>>();
					foreach (var u in urls)
					{
						var m = re.Match(u.Replace("uploads/", ""));
						string branch = m.Groups["branch"].Value;
						// A name the pattern does not match leaves the date group empty, so
						// ParseExact throws and the catch below logs the message.
						DateTime dateTime = DateTime.ParseExact(m.Groups["date"].Value, "yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
						string comment = m.Groups["comment"].Value;
						string program = m.Groups["program"].Value.Replace("_update_", "");
						// Keeps only packages with no program suffix, or with the suffix that
						// matches this application as decided in CreateFunction.
						if (string.IsNullOrEmpty(program)
							|| (program == "NM" && GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.ONLINE)
							|| (program == "HD" && GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
							)
							rows.Add(new List<string> { branch, dateTime.ToString("s"), comment, program, u });
					}
					// A negative index cancels the whole command; otherwise column 4, which is
					// hidden from the list, supplies the full package path.
					int selectindex = EUtil.listSelectSimple(new List<string> { "Branch", "Date", "Comment", "Program" }, rows, "Select update");
					if (selectindex >= 0)
						url = rows[selectindex][4];
					else
						return;
				}
				// Button index 0 is "Yes".
				if (url != null
					&& EMessageBox.Show("Should the update: \n" + url + "\nbe installed?", "Update found", "Yes|No") == 0)
				{
					Update(url);
				}
			}
			catch (Exception e)
			{
				GlobalSingleton.LogMessage("Sudo:" + e.Message);
			}
		}

		private static void Update(string updateUrl)
		{
			string folder = EUtil.GetInstallFolder();
			string uri = "https://updates.example/update/" + updateUrl;
			// Relies on _httpClient having been created by CheckVersion. Result blocks until the
			// response stream is available.
			var task = _httpClient.GetStreamAsync(uri);
			// The local zip is named after the last segment of the package path and stored
			// directly in the install folder.
			string filename = Path.GetFileName(uri);
			string updateFile = Path.Combine(folder, filename);
			using (var fs = File.Create(updateFile))
				task.Result.CopyTo(fs);
			GlobalSingleton.LogMessage("Fetched " + filename);

			// delete old/updated files
			foreach (var updatedFilename in Directory.EnumerateFiles(folder, "*.updated", SearchOption.AllDirectories))
			{
				try
				{
					File.Delete(updatedFilename);
				}
				catch (Exception e)
				{
					try
					{
						var tempFilename = EUtil.getTempFileName(".tmp");
						GlobalSingleton.LogMessage("Sudo Update: Could not delete " + updatedFilename
							+ $", moving it to {tempFilename}, "
							+ "if update does not work, try undoUpdate.exe");
						File.Move(updatedFilename, tempFilename);
					}
					catch (Exception) { }
				}
			}
			// The batch script asks Y/N, and errorlevel 2 (N) quits; after that, one move line per
			// replaced file is appended.
			using (StreamWriter undoCommands = new StreamWriter(Path.Combine(folder, "undoUpdate.bat")))
			{
				undoCommands.WriteLine("@echo Undo last update?");
				undoCommands.WriteLine("@CHOICE /C YN /M \"Press Y for Yes, N for No\"");
				undoCommands.WriteLine("@if errorlevel 2 goto :EOF");

				// Loop through each file in the zip
				string folderRoot = Path.GetFullPath(folder);
				// The trailing separator stops a sibling folder that shares the prefix, such as
				// "App2" next to "App", from passing the StartsWith check.
				if (!folderRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
					folderRoot += Path.DirectorySeparatorChar;
				using (ZipArchive archive = ZipFile.OpenRead(updateFile))
				{
					foreach (var entry in archive.Entries)
					{
						var entryPathFromUpdateRoot = entry.FullName;
						var entryFilename = Path.GetFullPath(Path.Combine(folder, entryPathFromUpdateRoot));
						// Entries whose resolved path escapes the install folder, for example
						// through "..", are skipped.
						if (!entryFilename.StartsWith(folderRoot, StringComparison.OrdinalIgnoreCase))
						{
							GlobalSingleton.LogMessage("Skipping entry outside install folder: " + entryPathFromUpdateRoot);
							continue;
						}
						if (File.Exists(entryFilename))
						{
							var fi = new FileInfo(entryFilename);
							// Files whose timestamp equals the archive entry's are treated as
							// unchanged and get no backup and no undo line.
							if (fi.LastWriteTime == entry.LastWriteTime)
								continue; // unchanged file, do not overwrite
							GlobalSingleton.LogMessage("Updating " + entryPathFromUpdateRoot);
							// The old file is kept as the .updated backup that the undo script
							// moves back; ExtractToFile below does not overwrite, so the original
							// path has to be free first.
							File.Move(entryFilename, entryFilename + ".updated");
						}
						else
							GlobalSingleton.LogMessage("Old file not found: " + entryFilename);
						Directory.CreateDirectory(Path.GetDirectoryName(entryFilename));
						// Directory entries have an empty Name; their folder has already been
						// created on the line above.
						if (string.IsNullOrEmpty(entry.Name))
							continue; // directory entry
						entry.ExtractToFile(entryFilename);
						undoCommands.WriteLine("move /y \"" + entryFilename + ".updated" + "\" \"" + entryFilename + "\"");
					}
				}
				var verfile = Alvetro.Utils.AboutBox.ProductVersionInfo.GetVersionInfoFilePath();
				if (File.Exists(verfile))
				{
					File.Copy(verfile, verfile + ".updated");
					var lines = File.ReadAllLines(verfile);
					// Tags the version by appending "+" and the package name to the second line of
					// the version file, which therefore must have at least two lines.
					lines[1] += "+" + Path.GetFileNameWithoutExtension(uri);
					File.WriteAllLines(verfile, lines);
					undoCommands.WriteLine("move /y \"" + verfile + ".updated" + "\" \"" + verfile + "\"");
				}
			}
			// Index 0 is "Restart now". A new instance is started before this process exits.
			if (EMessageBox.Show("Update was installed. You need to restart " + GlobalSingleton.RenriNixApplication.GetApplicationType() + ".", "Update successful", "Restart now|Restart later") == 0)
			{
				EProcess.Start(System.Windows.Forms.Application.ExecutablePath);
				Environment.Exit(0);
			}
		}

		private static IEnumerable<string> CheckVersion()
		{
			var uri = @"https://updates.example/update/check.php";
			if (_httpClient == null)
			{
				_httpClient = new HttpClient();
				_httpClient.Timeout = TimeSpan.FromSeconds(10);
			}
			// Enables TLS 1.0, 1.1 and 1.2 for the whole process before the request.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			var program = EUtil.GetApplicationName();
			var version = EUtil.GetApplicationVersionSVNRevCompensated();
			var releaseType = Alvetro.Utils.AboutBox.ProductVersionInfo.Global.ReleaseType;
			using (var content = new MultipartFormDataContent())
			{
				// The values travel as headers of an otherwise empty multipart body.
				content.Headers.Add("program", program);
				content.Headers.Add("releaseType", releaseType);
				content.Headers.Add("version", version);
				var result = _httpClient.PostAsync(uri, content).Result;
				var resultAsString = result.Content.ReadAsStringAsync().Result;
				GlobalSingleton.LogMessage(resultAsString);
				if (!result.IsSuccessStatusCode)
				{
					GlobalSingleton.LogError(resultAsString);
					return null;
				}
				// Each value of the "update" response header is one package path offered to the
				// user.
				if (result.Headers.TryGetValues("update", out var uu))
				{
					return uu;
				}
				else
				{
					GlobalSingleton.LogMessage("No update found");
					return null;
				}
			}
		}
	}
}
