/*
 * Downloads a file by FTP URI to a local path, optionally reads its lines into a caller's list,
 * and returns the file's byte length, reporting failure as -1 with the message kept in a shared
 * static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Alvetro.Common.Licence.EUtil;

namespace Alvetro.Common.Licence.Etil
{
    public class EQuickFtp
    {

        private static FtpWebRequest createFtpRequest(string uri, string user, string pass)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(user, pass);
            request.Proxy = null;
            request.UsePassive = true;
            request.KeepAlive = false;
            return request;
        }


        /// <summary>
        /// Holds the message of the last exception caught by GetTextFile; it is not cleared on
        /// success.
        /// </summary>
        public static string latestError = "";

        // return length of the file downloaded
        public static int GetTextFile(string sFtpFile, string sLocalFolder, List<string> vLines, string sUser, string sPass)
        {
            string LocalFile;

            try
            {
                LocalFile = null;
                if (sLocalFolder == null)
                {
                    // Without a folder, the file goes to the temp folder under a name hashed from
                    // the URI, and is deleted after reading.
                    LocalFile = Alvetro.Utils.EUtil.getTempFolder(null) + "\\" + Alvetro.Utils.EUtil.GetHashCode32(sFtpFile);
                }
                else
                {
                    LocalFile = sLocalFolder + "\\" + (sFtpFile.Split('/')).Last();
                }

                //DOWNLOAD
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(sUser, sPass);
                    client.DownloadFile(sFtpFile, LocalFile);
                }

                //FIND OUT FILE SIZE
                FileInfo fileInfo = new FileInfo(LocalFile);
                // Length is read before the temp copy may be deleted below.
                int length = (int)fileInfo.Length;

                //READ INTO MEMORY IF REQUESTED
                if (vLines != null)
                {
                    vLines.AddRange(System.IO.File.ReadAllLines(LocalFile));
                   
                }

                //DELETE LOCAL IF NO FOLDER WAS REQUESTED
                if (sLocalFolder == null)
                {
                    System.IO.File.Delete(LocalFile);
                }

                return length;

            }
            catch (Exception ex)
            {
                latestError = ex.Message;
                return -1;
            }
        }
    }
}
