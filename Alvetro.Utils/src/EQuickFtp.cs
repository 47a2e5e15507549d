/*
 * Static helpers for FTP transfers: download a text file to a local or temporary path and
 * optionally read its lines, upload a list of lines as ASCII text, stream a local file in chunks
 * into a folder under the upload root (creating the folder first), list a folder's names, and
 * delete a remote file. Every FtpWebRequest is built by createFtpRequest, which fixes the shared
 * connection settings before the caller sets the method. Failures come back as -1, false, null or
 * the caught exception, and GetTextFile and GetFileList also store the message in the shared
 * static latestError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    public class EQuickFtp
    {
        /// <summary>
        /// Message of the last exception caught by GetTextFile or GetFileList; it is shared by all
        /// callers, overwritten on each such failure and not reset on success.
        /// </summary>
        public static string latestError = "";

        private const string ServerURL = "ftp://crashreport.example/";
        private const string UploadURL = "ftp://crashreport.example/upload/";
        private const string UploadUser = "<ftp-user>";
        private const string UploadPass = "<ftp-password>";
        /// <summary>
        /// Chunk size in bytes for CopyToUpload's read/write loop: 512 KiB per read.
        /// </summary>
        private const int VolumeSize = 524288;

        /// <summary>
        /// Common setup for each request here: passive mode, no proxy, and KeepAlive off so the
        /// control connection closes after the request; callers set Method and any timeout
        /// afterwards.
        /// </summary>
        static FtpWebRequest createFtpRequest(string uri, string user, string pass)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(user, pass);
            request.Proxy = null;
            request.UsePassive = true;
            request.KeepAlive = false;
            return request;
        }

        /// <summary>
        /// Get a text file from FTP server.
        /// </summary>
        /// <param name="sFtpFile">The source FTP file - including "ftp://" and name.[txt|csv|out|..]</param>
        /// <param name="sLocalFolder">Local folder. Null = temp file.</param>
        /// <param name="vLines">The text lines appended when finished. Null = no output.</param>
        /// <param name="sUser">FTP user.</param>
        /// <param name="sPass">FTP password.</param>
        /// <returns>Returns the number of bytes of the text file, or -1 if not possible.</returns>
        public static int GetTextFile(string sFtpFile, string sLocalFolder, List<string> vLines, string sUser, string sPass)
        {
            try
            {
                string sTargetFile = null;
                // With no local folder the download goes to a temp file named by the 32-bit hash
                // of the FTP URI, so repeated downloads of one URI reuse one name; it is deleted
                // below after reading.
                if (sLocalFolder == null)
                {
                    string folder = EUtil.getTempFolder(null);
                    sTargetFile = folder + "\\" + EUtil.GetHashCode32(sFtpFile).ToString();
                }
                else
                {
                    sTargetFile = sLocalFolder + "\\" + sFtpFile.Split('/').Last();
                }

                using (WebClient wc = new WebClient())
                {
                    wc.Credentials = new NetworkCredential(sUser, sPass);
                    wc.DownloadFile(sFtpFile, sTargetFile);
                }
                FileInfo fi = new FileInfo(sTargetFile);
                // The returned size is read from the downloaded file on disk, not from the server.
                int n = (int)fi.Length;

                if (vLines != null)
                {
                    vLines.AddRange(File.ReadAllLines(sTargetFile));
                }
                // Only the temp copy is removed; a copy in a caller's folder stays after the lines
                // are read.
                if (sLocalFolder == null)
                {
                    File.Delete(sTargetFile);
                }
                return n;
            }
            catch (Exception e)
            {
                latestError = e.Message;
            }
            return -1;
        }

        /// <summary>
        /// Put a text file on FTP server.
        /// </summary>
        /// <param name="sFtpFile">The destination FTP file - including "ftp://" and name.[txt|csv|out|..]</param>
        /// <param name="vLines">The text lines to use as contents.</param>
        /// <param name="sUser">FTP user.</param>
        /// <param name="sPass">FTP password.</param>
        /// <returns>True if the file was written, otherwise false.</returns>
        public static bool PutTextFile(string sFtpFile, List<string> vLines, string sUser, string sPass)
        {
            try
            {
                FtpWebRequest request = createFtpRequest(sFtpFile, sUser, sPass);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                // Binary mode passes the bytes through unchanged, so the CRLF endings written
                // below reach the server as written.
                request.UseBinary = true;
                request.Timeout = 5000;

                var writer = request.GetRequestStream();
                foreach (string sLine in vLines)
                {
                    // Each line gets CRLF and ASCII encoding, so characters outside ASCII are sent
                    // as '?'.
                    var sTot = sLine + "\r\n";
                    var bytes = Encoding.ASCII.GetBytes(sTot);
                    writer.Write(bytes, 0, bytes.Length);
                }
                writer.Close();
                // The upload is only confirmed by the server reply; a rejection surfaces here as
                // an exception and yields false, without setting latestError.
                var resp = request.GetResponse();
                resp.Close();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null on success or the caught exception; progress is reported to cb as a
        /// fraction. The target is UploadURL + folder + "/" + name, e.g. folder "r1", null name,
        /// local "C:\x\dump.zip" gives ".../upload/r1/dump.zip".
        /// </summary>
        public static Exception CopyToUpload(string sLocalFile, string sUploadFolder, string sFtpName, progressCallback cb = null)
        {
            Exception e = null;
            try
            {
                FileInfo fiSrc = new FileInfo(sLocalFile);
                if (sFtpName == null)
                {
                    sFtpName = Path.GetFileName(sLocalFile);
                }
                string sFtpUri = UploadURL + sUploadFolder + "/";
                // The folder URI, with its trailing slash, is created before uploading; errors
                // other than a 550 reply escape from here and are returned as the exception.
                MakeSureDirExist(sFtpUri);
                if (sFtpName == null)
                {
                    sFtpUri += Path.GetFileName(sLocalFile);
                }
                else
                {
                    sFtpUri += sFtpName;
                }

                FtpWebRequest request = createFtpRequest(sFtpUri, UploadUser, UploadPass);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.ContentLength = fiSrc.Length;

                Stream requestStream = request.GetRequestStream();
                Stream fileStream = new FileStream(sLocalFile, FileMode.Open, FileAccess.Read);

                Int64 cumulativeBytesRead = 0;
                Int64 bytesToRead = fiSrc.Length;
                byte[] buffer = new byte[VolumeSize];

                // Seeded non-zero so the loop runs at least once; it ends when Read returns 0 at
                // end of file, after a final zero-length Write.
                int numBytesRead = 10;
                while (numBytesRead > 0)
                {
                    numBytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    requestStream.Write(buffer, 0, numBytesRead);
                    cumulativeBytesRead += numBytesRead;
                    if (cb != null)
                    {
                        // E.g. for a 1,200,000-byte file the fractions are about 0.437, 0.874, 1.0
                        // and 1.0 again for the final empty read; an empty file gives 0/0, which
                        // is NaN.
                        cb(((double)cumulativeBytesRead) / bytesToRead, null);
                    }
                }

                // Closing the request stream ends the data transfer; GetResponse then waits for
                // the server's completion reply.
                requestStream.Close();
                fileStream.Close();
                fileStream.Dispose();
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch (Exception e1)
            {
                e = e1;
            }
            return e;
        }


        private static void MakeSureDirExist(string suri)
        {
            try
            {
                var  reqd = createFtpRequest(suri, UploadUser, UploadPass);
                reqd.Method = WebRequestMethods.Ftp.MakeDirectory;
                using (var resp = (FtpWebResponse)reqd.GetResponse())
                {
                    Console.WriteLine(resp.StatusCode);
                }
            }
            catch (System.Net.WebException e)
            {
                // Any other WebException, and any non-WebException error, propagates to the
                // caller.
                if (e.Message.Contains("550") == true)
                {
                    return; // already exist    (550 = “File Unavailable”: directory already exists and cannot be re-created)
                }
                throw;      // some other problem
            }
        }

        /// <summary>
        /// Lists the simple file names in a small guest folder. Important: This will not work on big folders.
        /// </summary>
        /// <returns>List of file names</returns>
        public static string[] GetFileList(string sGuestFolder)
        {
            try
            {
                // The folder is appended to ServerURL with no separator added, so the caller
                // supplies a relative path such as "guest/a".
                String sURL = ServerURL + sGuestFolder;
                FtpWebRequest reqFTP;
                reqFTP = createFtpRequest(sURL, UploadUser, UploadPass);
                reqFTP.UseBinary = false;
                reqFTP.Timeout = 20000;
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;      //http://msdn.microsoft.com/en-us/library/4252tf96.aspx

                WebResponse res = reqFTP.GetResponse();
                StreamReader sr = new StreamReader(res.GetResponseStream());
                List<string> list = new List<string>();
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    // Names may come back with a leading path; GetFileName keeps the last part,
                    // e.g. "guest/a.txt" becomes "a.txt". The whole listing is gathered in memory
                    // before returning.
                    line = Path.GetFileName(line);
                    list.Add(line);
                }
                sr.Close();
                res.Close();
                return list.ToArray();
            }
            catch (Exception e)
            {
                latestError = e.Message;
            }
            return null;
        }

        /// <summary>
        /// Deletes a file on the ftp server.
        /// </summary>
        /// <param name="sFtpFile">File path on ftp server.</param>
        /// <param name="sUser">Ftp user name.</param>
        /// <param name="sPass">Ftp password.</param>
        /// <returns>True if the file was deleted, otherwise false.</returns>
        public static bool DeleteFile(string sFtpFile, string sUser, string sPass)
        {
            // Stays false unless GetResponse returns, i.e. the server replied to the delete; any
            // exception is swallowed.
            bool b = false;
            try
            {
                FtpWebRequest request = createFtpRequest(sFtpFile, sUser, sPass);
                request.Method = WebRequestMethods.Ftp.DeleteFile;
                request.Timeout = 5000;
                var resp = request.GetResponse();
                resp.Close();
                b = true;
            }
            catch (Exception)
            {
            }
            return b;
        }
    }
}
