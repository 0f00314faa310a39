using System.Collections;
using System.Data;
using DORDARIA.COMMON;
using Xunit;

namespace DORDARIA.Tests
{
    public class LicenseAndDataTests
    {
        [Fact]
        public void WithoutALicenceTheCheckRefuses()
        {
            ForwardProgress fp = new ForwardProgress();
            string code, message;
            Assert.False(fp.CheckForwardProgress(true, out code, out message));
            Assert.Equal("1", code);
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", fp.GetFormattedCode());
            Assert.Equal(fp.GetFormattedCode(), new ForwardProgress().GetFormattedCode());
        }

        [Fact]
        public void UnreachableServerGivesTheErrorTableLoginReports()
        {
            ArrayList userdetails = new ArrayList { "admin", 1 };
            long result;
            DataSet ds = new DBHandler.DBHandler().GetUserDetails(0, userdetails, out result);
            Assert.Equal(-1, result);
            Assert.True(ds.Tables[0].Columns.Contains("ErrorMessage"));
            Assert.Equal(1, ds.Tables[0].Rows.Count);
        }

        [Fact]
        public void ModuleVersionIsEmptyOnADatabaseError()
        {
            string error;
            Assert.Equal("", VAT.VATModel.GetVersion(out error));
            Assert.NotEqual("", error);
        }
    }
}
