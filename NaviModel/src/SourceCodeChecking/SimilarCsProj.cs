/*
 * Compares each program's .csproj with the NaviModel Producer project and logs the first
 * difference found in each. The lines are read with the project name replaced by PROJECT_NAME and
 * with ProjectReference elements removed, so only the remaining structure has to match line for
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NaviModel.Workspace;

namespace NaviModel.SourceCodeChecking
{
	class SimilarCsProj
	{
		public static void checkProjFilesAreSimilar(IssueRepo errors)
		{
			string producer = "NaviModel Producer";
			string[] reference = getCsProjLines(errors.rootdir, producer);
			foreach (string progname in Compiler.getPrograms().Where(x => x != producer))
			{
				checkProject(progname, reference, errors);
			}
		}

		private static string[] getCsProjLines(string rootdir, string projname)
		{
			var fullpath = GetCsProjFilePath(rootdir, projname);
			var ln = File.ReadAllLines(fullpath);
			for (int i = 0; i < ln.Length; i++)
			{
				// E.g. for NaviModel Producer, the forms NaviModel Producer, NaviModelProducer and
				// NaviModel_Producer all become PROJECT_NAME.
				ln[i] = ln[i]
					.Replace(projname, "PROJECT_NAME")
					.Replace(projname.Replace(" ", ""), "PROJECT_NAME")
					.Replace(projname.Replace(" ", "_"), "PROJECT_NAME")
					;
			}
			// Ignore project references
			ln = RemoveIgnoredReferences(ln);
			return ln;
		}

		private static void checkProject(string projName, string[] referenceProject, IssueRepo errors)
		{
			var cl = getCsProjLines(errors.rootdir, projName);
			var x = compareCsProj(cl, referenceProject);
			if (x == null)
				return;
			var fullpath = GetCsProjFilePath(errors.rootdir, projName);
			errors.logProblem(WarningType.ProjectDiffers, fullpath, 0, null, "Project differs " + projName + ". " + x);
		}

		private static string GetCsProjFilePath(string rootdir, string projName)
		{
			var path = rootdir + "\\renrinix\\" + projName + "\\" + projName + ".csproj";
			return path;
		}

		/// <summary>
		/// Removes either a self-closing ProjectReference line or every line from the opening tag
		/// through the line holding &lt;/ProjectReference&gt;. i then steps back by one so that the
		/// line moved into position i is examined next.
		/// </summary>
		private static string[] RemoveIgnoredReferences(string[] proj)
		{
			List<string> pr = new List<string>(proj);
			for (int i = 0; i < pr.Count; ++i)
			{
				string line = pr[i];
				if (line.Contains("<ProjectReference "))
				{
					int numLinesRemove = 0;
					if (line.Contains("/>"))
					{
						numLinesRemove = 1;
					}
					else
					{
						string next;
						do
						{
							next = pr[i + numLinesRemove];
							numLinesRemove++;
						} while (!next.Contains("</ProjectReference>"));
					}
					pr.RemoveRange(i, numLinesRemove);
					i--;//reset the position of the iterator to the current line -1 because we removed all the lines for nothing.
				}
			}
			proj = pr.ToArray();
			return proj;
		}

		/// <summary>
		/// Returns null when the files match. Otherwise it returns a message about the differing
		/// line count or names the first differing line, counted from 1. ProjectGuid lines are not
		/// compared.
		/// </summary>
		private static string compareCsProj(string[] an, string[] pr)
		{
			if (an.Length != pr.Length)
				return "Line count differs from the reference project";
			for (int i = 0; i < an.Length; ++i)
			{
				if (an[i].Contains("<ProjectGuid>")) continue;
				if (an[i] != pr[i])
				{
					return "Line " + (i + 1).ToString() + " differs from the reference project";
				}
			}
			return null;
		}
	}
}
