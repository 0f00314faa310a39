/*
 * Tests for licence checking and for data calls when no database is reachable: the machine code
 * and refusal codes, figures read from accepted licence settings, the module XML, and the error
 * results that Login and the VAT model return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DORDARIA.COMMON;
using Xunit;

namespace DORDARIA.Tests
{
    // The licence tests share SessionManager.LicenseSettings, so they stay in one class and run one at a time.
    public class LicenseAndDataTests
    {
        [Fact]
        public void WithoutALicenceTheCheckRefuses()
        {
            ForwardProgress fp = new ForwardProgress();
            string code, message;
            // With no licence file next to the program, the check fails with code "1".
            Assert.False(fp.CheckForwardProgress(true, out code, out message));
            Assert.Equal("1", code);
            // The machine code is four groups of four uppercase hex digits joined by hyphens, and
            // a fresh instance gives the same code.
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", fp.GetFormattedCode());
            Assert.Equal(fp.GetFormattedCode(), new ForwardProgress().GetFormattedCode());

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DORDARIA.lic");
            // A licence holding only the matching code and a Server flag is still refused, now
            // with code "2".
            File.WriteAllText(file, "<L><Code>" + fp.GetFormattedCode() + "</Code><Server>TRUE</Server></L>");
            try
            {
                Assert.False(fp.CheckForwardProgress(true, out code, out message));
                Assert.Equal("2", code);
            }
            finally
            {
                // The file is deleted in finally so that the other tests again run without a
                // licence.
                File.Delete(file);
            }
        }

        [Fact]
        public void LicenceFiguresComeFromTheAcceptedLicence()
        {
            // The Users text becomes the count, Expiry is parsed into a date, and SiteMap "true"
            // becomes true.
            SessionManager.LicenseSettings = new Dictionary<string, string> { { "Users", "10" }, { "Expiry", "2027-03-31" }, { "SiteMap", "true" } };
            int count;
            DateTime? expiry;
            bool siteMap;
            ForwardProgress.GetLinceInfo(out count, out expiry, out siteMap);
            Assert.Equal(10, count);
            Assert.Equal(new DateTime(2027, 3, 31), expiry);
            Assert.True(siteMap);
        }

        [Fact]
        public void ModuleXmlListsTheLicensedModules()
        {
            // The comma-separated Modules value, with spaces trimmed, becomes one Row element per
            // module in the listed order.
            SessionManager.LicenseSettings = new Dictionary<string, string> { { "Modules", "BASE, MRP" } };
            Assert.Equal("<XML><Row Mod=\"BASE\"/><Row Mod=\"MRP\"/></XML>", SessionManager.GetModuleXML());
        }

        [Fact]
        public void UnreachableServerGivesTheErrorTableLoginReports()
        {
            ArrayList userdetails = new ArrayList { "admin", 1 };
            long result;
            // With no reachable server, the call gives -1 and a one-row table with an ErrorMessage
            // column instead of throwing.
            DataSet ds = new DBHandler.DBHandler().GetUserDetails(0, userdetails, out result);
            Assert.Equal(-1, result);
            Assert.True(ds.Tables[0].Columns.Contains("ErrorMessage"));
            Assert.Equal(1, ds.Tables[0].Rows.Count);
        }

        [Fact]
        public void ModuleVersionIsEmptyOnADatabaseError()
        {
            string error;
            // A failed database call gives an empty version and fills the error text.
            Assert.Equal("", VAT.VATModel.GetVersion(out error));
            Assert.NotEqual("", error);
        }
    }
}
