/*
 * Checks whether a remote kit destination can be reached, and uploads files to ftp addresses. The
 * address's prefix picks an ftp listing, an http HEAD request or a file-system check. Both ftp
 * calls take their login from the address's user part through SetCredentials.
 */
using System;
using System.IO;
using System.Net;

namespace DORDARIA.COMMON
{
    /// <summary>
    /// The remote kit's destination: an ftp or http address, or a local or shared folder.
    /// </summary>
    public static class DordariaFile
    {
        public static bool IsPathExists(string Path)
        {
            try
            {
                // Each branch returns from inside the try, so only addresses with neither prefix
                // reach the folder check. An https address takes the http branch.
                if (Path.StartsWith("ftp"))
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(Path);
                    request.Method = WebRequestMethods.Ftp.ListDirectory;
                    SetCredentials(request);
                    using (request.GetResponse())
                    {
                        return true;
                    }
                }
                if (Path.StartsWith("http"))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Path);
                    // HEAD asks only for headers. An error status makes GetResponse throw a
                    // WebException, which is logged and gives false.
                    request.Method = "HEAD";
                    using (request.GetResponse())
                    {
                        return true;
                    }
                }
                // A path that names a file, not a folder, gives false.
                return Directory.Exists(Path);
            }
            catch (WebException ex)
            {
                Logger.ErrorLog("DordariaFile", "IsPathExists", Path + " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uploads LocalFile to the ftp address RemotePath, with the user and password that the
        /// address carries, if any.
        /// </summary>
        public static void ftpUpload(string RemotePath, string LocalFile)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(RemotePath);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            SetCredentials(request);
            // The request stream is closed before GetResponse, which completes the transfer. A
            // server failure throws to the caller, because nothing here catches it.
            using (Stream requestStream = request.GetRequestStream())
            using (FileStream file = File.OpenRead(LocalFile))
            {
                file.CopyTo(requestStream);
            }
            using (request.GetResponse())
            {
            }
        }

        private static void SetCredentials(FtpWebRequest request)
        {
            string userInfo = Uri.UnescapeDataString(request.RequestUri.UserInfo);
            if (userInfo.Length > 0)
            {
                string[] parts = userInfo.Split(new[] { ':' }, 2);
                request.Credentials = new NetworkCredential(parts[0], parts.Length > 1 ? parts[1] : "");
            }
        }
    }
}
