/*
 * Downloads a remote log tree over FTP in the background. Download claims the single running slot
 * under stateLock and hands off to DownloadInternal on the thread pool. DownloadInternal lists
 * every file breadth-first through GetFilesFrom, then copies each one through CopyFilesTo, and
 * ends in DownloadingSuccess unless a step set Failed or Cancel set Cancelled. State is shared
 * across threads through stateLock, and Cancel also raises isCancelled, which the listing loop
 * checks between directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace NaviModel.Photogrammetry.LogDownloader
{
	public class BradanexRemoteLogDownloader : ILogDownloader
	{
		private readonly ISLAMLogger logger;
		/// <summary>
		/// Fraction of listed files copied, from 0 to 1; reset at each start.
		/// </summary>
		private double progress;
		private bool isCancelled;
		public LogDownloaderState State { get; private set; }

		private readonly object stateLock = new object();

		public BradanexRemoteLogDownloader(ISLAMLogger logger)
		{
			this.logger = logger;
		}

		private void SetStartState()
		{
			State = LogDownloaderState.DownloadingInProgress;
			isCancelled = false;
			progress = 0;
		}

		private List<string> GetFilesFrom(string remotePath, ISLAMLogger logger)
		{
			// Directories wait in a FIFO queue, so the tree is walked level by level from
			// remotePath.
			Queue<string> unexploredDirectories = new Queue<string>();
			List<string> filesFound = new List<string>();
			string currentDir = remotePath;

			try
			{
				do
				{
					if (isCancelled)
					{
						// A cancel returns null instead of a partial list; Cancel has already set
						// State, so DownloadInternal stops before copying.
						return null;
					}

					logger?.LogCrashMessage("Getting files from: " + currentDir);
					FtpWebRequest request = CreateFtpRequest(currentDir, WebRequestMethods.Ftp.ListDirectoryDetails);
					using (StreamReader reader = new StreamReader(GetResponseStream(request)))
					{
						ExploreDirectory(reader, currentDir, ref unexploredDirectories, ref filesFound);
					}

					if (isCancelled)
					{
						return null;
					}

					logger?.LogCrashMessage($"Files found from {currentDir}: {filesFound.Count}");
					logger?.LogCrashMessage($"Unexplored directories: {unexploredDirectories.Count}");
					currentDir = GetNextDirectory(ref unexploredDirectories);
				} while (currentDir != null);
			}
			catch (Exception ex)
			{
				// Any listing or network error marks the whole download Failed, and the partial
				// list is then not copied.
				logger?.LogCrashMessage($"Error while downloading logs from {remotePath}: {ex}");
				lock (stateLock)
				{
					State = LogDownloaderState.Failed;
				}
			}

			return filesFound;
		}

		private FtpWebRequest CreateFtpRequest(string address, string method)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(address);
			request.Method = method;
			return request;
		}

		private Stream GetResponseStream(FtpWebRequest request)
		{
			return ((FtpWebResponse)(request.GetResponse())).GetResponseStream();
		}

		private void ExploreDirectory(StreamReader reader, string rootAddress, ref Queue<string> unexploredDirectories, ref List<string> filesFound)
		{
			while (!reader.EndOfStream)
			{
				lock (stateLock)
				{
					if (State == LogDownloaderState.Cancelled)
					{
						break;
					}
				}

				string currLine = reader.ReadLine();
				// Each line is read as an ls -l style entry: the name is its last space-separated
				// field and the first character gives the type.
				string currItemAddress = currLine.Split(' ').Last();
				string currItemFullAddress = $"{rootAddress}/{currItemAddress}";

				// 'd' queues a directory and '-' records a regular file; any other entry type is
				// skipped.
				if (currLine.StartsWith("d"))
				{
					unexploredDirectories.Enqueue(currItemFullAddress);
				}
				else if (currLine.StartsWith("-"))
				{
					filesFound.Add(currItemFullAddress);
				}
			}
		}

		private string GetNextDirectory(ref Queue<string> unexploredDirectories)
		{
			return unexploredDirectories.Any() ? unexploredDirectories.Dequeue() : null;
		}

		private void CopyFilesTo(string localPath, List<string> files, ISLAMLogger logger)
		{
			if (!Directory.Exists(localPath))
			{
				Directory.CreateDirectory(localPath);
			}

			int totalFiles = files.Count;
			int currentFile = 1;

			try
			{
				foreach (var file in files)
				{
					lock (stateLock)
					{
						if (State == LogDownloaderState.Cancelled)
						{
							return;
						}
					}

					// Find /logs/ starting point and build relative path
					Uri logFileUri = new Uri(file);
					string[] segments = logFileUri.Segments;
					// Keeps the path from the logs segment on: segments /, var/, logs/, app/,
					// a.log give index 2 and the path logs/app/a.log. With no logs segment,
					// FindIndex gives -1 and Skip(-1) keeps the whole path.
					int logsStartIndex = Array.FindIndex(segments, s => s.TrimEnd('/').Equals("logs", StringComparison.OrdinalIgnoreCase));
					string remoteRelativePath = string.Join("", segments.Skip(logsStartIndex));
					string normalizedPath = remoteRelativePath.Replace("/", Path.DirectorySeparatorChar.ToString());

					// Remove leading separators
					string relativePath = normalizedPath.TrimStart(Path.DirectorySeparatorChar, '/');

					// The remote layout is rebuilt under localPath, and FileMode.Create overwrites
					// an existing file.
					string localFilePath = Path.Combine(localPath, relativePath);
					string localDir = Path.GetDirectoryName(localFilePath);

					if (!Directory.Exists(localDir))
					{
						Directory.CreateDirectory(localDir);
					}

					FtpWebRequest request = CreateFtpRequest(file, WebRequestMethods.Ftp.DownloadFile);
					using (Stream response = GetResponseStream(request))
					using (FileStream file_stream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write))
					{
						response.CopyTo(file_stream);
					}

					// currentFile starts at 1 and is post-incremented, so 4 files give 0.25, 0.5,
					// 0.75 and 1; an empty list leaves progress at 0.
					progress = (double)currentFile++ / totalFiles;
					logger?.LogCrashMessage("Copied: " + normalizedPath + " to " + localFilePath);
				}
			}
			catch (Exception ex)
			{
				// A failure part way stops the remaining copies, and files already copied stay in
				// place.
				logger?.LogCrashMessage($"Error while copying logs to {localPath}: {ex}");
				lock (stateLock)
				{
					State = LogDownloaderState.Failed;
				}
			}
		}

		public void Download(string localPath, string remotePath)
		{
			if (localPath == null) return;
			if (remotePath == null) return;

			lock (stateLock)
			{
				// The check and SetStartState share one lock, so only one of two concurrent calls
				// starts. A call during a run does nothing, while any finished, failed or
				// cancelled state allows a restart.
				if (State == LogDownloaderState.DownloadingInProgress)
				{
					return;
				}

				SetStartState();
			}

			string pathToLogs = string.Empty;
			// A value that already carries the ftp scheme is used as given; a bare host gets the
			// scheme and a /logs suffix.
			if (remotePath.Contains("ftp://"))
			{
				pathToLogs = remotePath;
			}
			else
			{
				pathToLogs = "ftp://" + remotePath + "/logs";
			}

			Task.Run(() => DownloadInternal(localPath, pathToLogs));
		}

		private void DownloadInternal(string localPath, string remotePath)
		{
			logger?.LogCrashMessage("Initiating log download from " + remotePath + " to " + localPath);
			List<string> files = GetFilesFrom(remotePath, logger);
			lock (stateLock)
			{
				if (State == LogDownloaderState.Failed ||
				    State == LogDownloaderState.Cancelled)
				{
					return;
				}
			}

			CopyFilesTo(localPath, files, logger);
			lock (stateLock)
			{
				if (State == LogDownloaderState.Failed ||
				    State == LogDownloaderState.Cancelled)
				{
					return;
				}

				// Set under the same lock as the check, so it never overwrites a Failed or
				// Cancelled state seen there.
				State = LogDownloaderState.DownloadingSuccess;
			}
		}

		public void Cancel()
		{
			lock (stateLock)
			{
				// Cancel is ignored only when idle; from any other state, even after success, it
				// marks Cancelled.
				if (State == LogDownloaderState.Idle)
				{
					return;
				}

				State = LogDownloaderState.Cancelled;
			}

			isCancelled = true;
		}

		public double GetProgress()
		{
			return progress;
		}

		public LogDownloaderState GetState()
		{
			lock (stateLock)
			{
				return State;
			}
		}
	}
}
