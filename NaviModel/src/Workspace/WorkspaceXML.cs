/*
 * Base for workspace files stored as XML, where each subclass supplies the root tag, file name and
 * default content. CreateDefaultIfNeeded must run first, since it sets the file path, writes the
 * default text when the file is missing, and calls Init when the file is present. GetXmlData then
 * loads the file, falls back to the default content when loading fails, and records the write time
 * that IsFileUpdated compares against.
 */
using Alvetro.Utils;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace NaviModel.Workspace
{
    public abstract class WorkspaceXML
    {
        /// <summary>
        /// Write time seen at the last load, and MinValue until GetXmlData runs.
        /// </summary>
        DateTime _FileModifyDate = DateTime.MinValue;
        private FileInfo _FilePath;

        EFileSystemWatcher _Watcher = new EFileSystemWatcher();

        /// <summary>
        /// Refreshes the cached file info so that a write made since the last load shows up as a
        /// different time.
        /// </summary>
        public bool IsFileUpdated()
        {
            _FilePath.Refresh();
            return _FileModifyDate != _FilePath.LastWriteTime;
        }


        public abstract string GetXMLTag();
        public abstract string GetDefault();
        public abstract string GetFileName();

        /// <summary>
        /// Spaces become underscores before encoding and GetStringFromXml turns them back, so "Open
        /// File" round-trips through "Open_File". An underscore in the original text comes back as
        /// a space.
        /// </summary>
        protected string GetXmlString(string str) => XmlConvert.EncodeName(str.Replace(" ", "_"));

        public static string GetStringFromXml(string xmlName)
        {
            var name = XmlConvert.DecodeName(xmlName);
            return name == null ? string.Empty : name.Replace("_", " ");
        }

        public void RemoveWatcher()
        {
            _Watcher.stop();
        }

        public void SetupFileWatcher(Action onFileChanged)
        {
            _Watcher.start(_FilePath?.Directory?.FullName, _FilePath?.Name, onFileChanged, false);
        }

        public virtual void Init()
        {

        }

        /// <summary>
        /// Without a path, the error is logged on a background task after five seconds and null is
        /// returned. A file that fails to load is logged the same way and replaced by parsing
        /// GetDefault, so callers get null only when no path is set.
        /// </summary>
        public XElement GetXmlData()
        {
            if (_FilePath == null)
            {
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(5000);
                    GlobalSingleton.LogMessage("-----Workspace Error-----");
                    GlobalSingleton.LogMessage(string.Format("Error reading file..." + GetType()));
                    GlobalSingleton.LogMessage(string.Format("The default workspace file have been used instead"));
                });
                return null;
            }
            // Recorded before loading, so IsFileUpdated counts even a failed load as seen.
            _FileModifyDate = _FilePath.LastWriteTime;
            var xmlData = EUtil.LoadXml(_FilePath.FullName);
            if (xmlData == null)
            {
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(5000);
                    GlobalSingleton.LogMessage("-----Workspace Error-----");
                    GlobalSingleton.LogMessage(string.Format("Error reading file: {0}", _FilePath.FullName));
                    GlobalSingleton.LogMessage(string.Format("The default workspace file have been used instead"));
                });
                xmlData = XElement.Load(new MemoryStream(Encoding.Default.GetBytes(GetDefault())));
            }

            return xmlData;
        }

        public void CreateDefaultIfNeeded(DirectoryInfo folder)
        {
            // A null file name skips the whole setup and leaves _FilePath unset. A failed write is
            // logged instead of thrown.
            if (GetFileName() is string fileName)
            {
                _FilePath = new FileInfo(Path.Combine(folder.FullName, fileName));
                if (!_FilePath.Exists)
                {
                    try
                    {
                        File.WriteAllText(_FilePath.FullName, GetDefault(), Encoding.Default);
                    }
                    catch (Exception e)
                    {
                        ECrashLog.sLogMessage($"ERROR: {e.Message}");
                    }
                }
                if (_FilePath.Exists)
                {
                    Init();
                }
            }

        }
    }
}
