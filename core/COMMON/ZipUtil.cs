/*
 * Each public method passes its PassCode, or null for none, to one of two private workers. Null is
 * the only value that turns encryption off.
 */
using System;
using Ionic.Zip;

namespace DORDARIA.COMMON
{
    /// <summary>
    /// Zips a folder's contents (at the root of the archive) and unzips an archive into a folder,
    /// through DotNetZip. Each method returns false and puts the error's type and text in ErrMsg
    /// when it fails; an encrypted archive opened without its passcode fails with
    /// "BadPasswordException".
    /// </summary>
    public class ZipUtil
    {
        public bool ZipOnly(string FolderPath, string ZipFile, ref string ErrMsg)
        {
            return Zip(FolderPath, ZipFile, null, ref ErrMsg);
        }

        public bool ZipAndEncrypt(string FolderPath, string ZipFile, string PassCode, ref string ErrMsg)
        {
            return Zip(FolderPath, ZipFile, PassCode, ref ErrMsg);
        }

        public bool UnzipOnly(string ZipFile, string FolderPath, ref string ErrMsg)
        {
            return Unzip(ZipFile, FolderPath, null, ref ErrMsg);
        }

        public bool DecryptAndUnzip(string ZipFile, string FolderPath, string PassCode, ref string ErrMsg)
        {
            return Unzip(ZipFile, FolderPath, PassCode, ref ErrMsg);
        }

        private static bool Zip(string FolderPath, string ZipFile, string PassCode, ref string ErrMsg)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Zip64 is used only when the archive needs it, such as beyond 4 GB or 65535
                    // entries.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    if (PassCode != null)
                    {
                        // Password and Encryption are set before AddDirectory because DotNetZip
                        // applies them to the entries added after they are set.
                        zip.Password = PassCode;
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }
                    // The empty directory name places the folder's files and subfolders at the
                    // archive's root, not under the folder's own name.
                    zip.AddDirectory(FolderPath, "");
                    zip.Save(ZipFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                // ErrMsg is written only on failure, so callers should check the return value
                // before reading it.
                ErrMsg = ex.GetType().Name + ": " + ex.Message;
                Logger.ErrorLog("ZipUtil", "Zip", ErrMsg);
                return false;
            }
        }

        private static bool Unzip(string ZipFile, string FolderPath, string PassCode, ref string ErrMsg)
        {
            try
            {
                using (ZipFile zip = Ionic.Zip.ZipFile.Read(ZipFile))
                {
                    // The password is checked as each entry is extracted, so a wrong one fails
                    // during ExtractAll.
                    if (PassCode != null)
                        zip.Password = PassCode;
                    // Files of the same name are overwritten without asking, and other files
                    // already in the folder stay.
                    zip.ExtractAll(FolderPath, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.GetType().Name + ": " + ex.Message;
                Logger.ErrorLog("ZipUtil", "Unzip", ErrMsg);
                return false;
            }
        }
    }
}
