/*
 * Provides the TripleDES passphrase encryption used for the licence and the database password,
 * plus XML text escaping. It also keeps this user's personal settings in
 * SessionManager.PersonalSettings, mirrored to an XML file under roaming application data.
 * UpdatePersonalize loads the file into the dictionary. SetPersonalize changes one key and then
 * rewrites the whole file from the dictionary, so keys saved earlier stay in the file only if the
 * dictionary was loaded first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace DORDARIA.COMMON
{
    public static class Util
    {
        /// <summary>
        /// The scheme of AdminOptions.DecryptString: the MD5 hash of the passphrase between a fixed
        /// prefix and suffix is the TripleDES key, in ECB mode with PKCS7 padding, and the result is
        /// Base64.
        /// </summary>
        public static string EncryptString(string Message, string PassphraseKey)
        {
            // ECB uses no IV, so the same message and passphrase always give the same Base64 text,
            // and decrypting needs only the passphrase.
            using (TripleDES tdes = CreateTripleDES(PassphraseKey))
            {
                byte[] data = Encoding.UTF8.GetBytes(Message);
                return Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// A value that is not Base64, or does not decrypt with this passphrase, comes back
        /// unchanged, so a plain-text password still works.
        /// </summary>
        public static string DecryptString(string Password, string PassphraseKey)
        {
            using (TripleDES tdes = CreateTripleDES(PassphraseKey))
            {
                try
                {
                    byte[] data = Convert.FromBase64String(Password);
                    return Encoding.UTF8.GetString(tdes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
                }
                catch (Exception ex)
                {
                    // A FormatException from non-Base64 text, or a CryptographicException from a
                    // wrong key's bad padding, is logged here. Control then falls through to
                    // return the input unchanged, and ForwardProgress compares against that to
                    // detect a failed decrypt.
                    Logger.ErrorLog("Decrypt failed", ex);
                }
            }
            return Password;
        }

        private static TripleDES CreateTripleDES(string PassphraseKey)
        {
            PassphraseKey += "<PASSPHRASE_SUFFIX>";
            PassphraseKey = "<PASSPHRASE_PREFIX>" + PassphraseKey;
            TripleDES tdes = TripleDES.Create();
            using (MD5 md5 = MD5.Create())
            {
                // MD5 yields 16 bytes, which TripleDES accepts as a two-part key.
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(PassphraseKey));
            }
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }

        public static string EncodeXML(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // & is replaced first; otherwise the & of each new entity would be escaped again,
            // turning < into &amp;lt;.
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        private static string PersonalizeFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORDARIA", "DORDARIA.DB.Personalize.xml"); }
        }

        /// <summary>
        /// Loads this user's remembered settings into SessionManager.PersonalSettings. A missing
        /// or unreadable file leaves them empty.
        /// </summary>
        public static void UpdatePersonalize()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            try
            {
                if (File.Exists(PersonalizeFile))
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(PersonalizeFile);
                    foreach (XmlElement item in xDoc.DocumentElement.SelectNodes("Item"))
                    {
                        // Missing attributes read as empty strings, and a repeated Key keeps its
                        // last Value.
                        settings[item.GetAttribute("Key")] = item.GetAttribute("Value");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Util", "UpdatePersonalize", ex.Message);
            }
            // This is assigned even after a failure, so an unreadable file replaces any earlier
            // settings with an empty set.
            SessionManager.PersonalSettings = settings;
        }

        public static void SetPersonalize(string Key, string Value)
        {
            SessionManager.PersonalSettings[Key] = Value;
            XmlDocument xDoc = new XmlDocument();
            XmlElement root = xDoc.CreateElement("Personalize");
            xDoc.AppendChild(root);
            foreach (KeyValuePair<string, string> setting in SessionManager.PersonalSettings)
            {
                XmlElement item = xDoc.CreateElement("Item");
                item.SetAttribute("Key", setting.Key);
                item.SetAttribute("Value", setting.Value);
                root.AppendChild(item);
            }
            try
            {
                // The folder may not exist on the first save; CreateDirectory does nothing when it
                // already exists. A failed save is only logged, and the in-memory value stays.
                Directory.CreateDirectory(Path.GetDirectoryName(PersonalizeFile));
                xDoc.Save(PersonalizeFile);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Util", "SetPersonalize", ex.Message);
            }
        }
    }
}
