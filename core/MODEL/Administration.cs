using System;
using System.Collections;
using System.Data;
using DORDARIA.COMMON;

namespace DORDARIA.MODEL
{
    /// <summary>
    /// Company administration on SQL Server, through the DBHandler connections: backup and
    /// restore scripts, new company databases and their registration, and login state.
    /// </summary>
    public class Administration
    {
        /// <summary>
        /// Runs Sql as given in the database DBIndex. Returns 1, or 0 with the server's text in
        /// Error.
        /// </summary>
        public int ExecuteScript(string Sql, int DBIndex, ref string Error)
        {
            try
            {
                DBHandler.DBHandler.Execute(DBIndex, Sql);
                return 1;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Administration", "ExecuteScript", ex.Message, ex);
                Error = ex.Message;
                return 0;
            }
        }

        public int ExecuteScript(string Sql, int DBIndex)
        {
            string error = "";
            return ExecuteScript(Sql, DBIndex, ref error);
        }

        /// <summary>
        /// Creates the database for a new company under the next free index, with its files in
        /// Location. Name is not used: company databases are named DORDARIA2C&lt;index&gt;.
        /// </summary>
        public bool CreateDatabase(string Location, string Name, out string NewDbName, out string DBIndex)
        {
            DBIndex = DBHandler.DBHandler.Fill(-1, @"declare @i int = 1
while db_id('DORDARIA2C' + convert(nvarchar, @i)) is not null or exists(select 1 from DORDARIA2C.dbo.ADM_Company where DBIndex = @i)
    set @i += 1
select @i").Tables[0].Rows[0][0].ToString();
            NewDbName = "DORDARIA2C" + DBIndex;
            return new DBHandler.DBHandler().CreateDatabase(NewDbName, Location);
        }

        /// <summary>
        /// Registers a company in DORDARIA2C from the 29 entries that Restore lists: the name (1),
        /// database index (6), version (12), GUID (25) and creating user (26, 27), whom it maps to
        /// the company.
        /// </summary>
        public void CreateCompany(ArrayList Details, out long CompanyID)
        {
            CompanyID = Convert.ToInt64(DBHandler.DBHandler.Fill(0, @"insert into ADM_Company(Name, DBIndex, VersionNo, StatusID, GUID, CreatedBy, CreatedDate)
values(@Name, @DBIndex, @VersionNo, 1, @GUID, @UserName, convert(float, getdate()))
declare @CompanyID bigint = scope_identity()
insert into ADM_UserCompanyMap(UserID, CompanyID, IsDefault, GUID, CreatedBy, CreatedDate) values(@UserID, @CompanyID, 0, newid(), @UserName, convert(float, getdate()))
select @CompanyID", "@Name", Details[1], "@DBIndex", Convert.ToInt32(Details[6]), "@VersionNo", Details[12], "@GUID", Details[25],
                "@UserName", Details[26], "@UserID", Convert.ToInt64(Details[27])).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Ends every other connection to the database DBName, so that it can be restored.
        /// </summary>
        public void KillConnections(string DBName, string MachineName, int Mode, out long Killed)
        {
            Killed = Convert.ToInt64(DBHandler.DBHandler.Fill(-1, @"declare @sql nvarchar(max) = N'', @n int = 0
select @sql += N'KILL ' + convert(nvarchar, session_id) + N';', @n += 1 from sys.dm_exec_sessions where database_id = db_id(@DBName) and session_id <> @@spid
exec (@sql)
select @n", "@DBName", DBName).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Mode 2 unblocks the user (StatusID 3 back to 1) in the database DBIndex.
        /// </summary>
        public void UserLoginCheck(int DBIndex, string UserName, int Mode, out long RetValue)
        {
            RetValue = 0;
            if (Mode == 2)
            {
                RetValue = DBHandler.DBHandler.Execute(DBIndex, "update ADM_Users set StatusID = 1 where UserName = @UserName and StatusID = 3", "@UserName", UserName);
            }
        }
    }
}
