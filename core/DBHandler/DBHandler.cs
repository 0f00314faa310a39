using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using DORDARIA.COMMON;

namespace DORDARIA.DBHandler
{
    /// <summary>
    /// The data layer on SQL Server. The first int is the database index: 0 is DORDARIA2C, n is
    /// DORDARIA2C&lt;n&gt;, and -1 is master. Members that return a DataSet give, on a failure, a
    /// table whose ErrorMessage (ServerMessage for EncryptUserPwd) column carries the server's
    /// text, with the count set to -1.
    /// </summary>
    public class DBHandler
    {
        /// <summary>
        /// Built from the DBServer, DBUserID, DBPassword and DBPasswordEncrypted settings the way
        /// AdminOptions.ExecuteScripts_VP builds it.
        /// </summary>
        internal static string ConnectionString(int DBIndex)
        {
            string database = DBIndex < 0 ? "master" : "DORDARIA2C" + (DBIndex == 0 ? "" : DBIndex.ToString());
            string connectionstring = "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=" + database + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=";
            if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
            {
                connectionstring += Util.DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
            }
            else
            {
                connectionstring += ConfigurationManager.AppSettings["DBPassword"];
            }
            return connectionstring;
        }

        private static SqlCommand Command(SqlConnection Conn, string Sql, object[] Parameters)
        {
            SqlCommand cmd = new SqlCommand(Sql, Conn);
            cmd.CommandTimeout = 0;
            for (int i = 0; i < Parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)Parameters[i], Parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Runs Sql in the database DBIndex with the parameters given as name, value pairs and
        /// returns every result set.
        /// </summary>
        internal static DataSet Fill(int DBIndex, string Sql, params object[] Parameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString(DBIndex)))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(Command(conn, Sql, Parameters)).Fill(ds);
                return ds;
            }
        }

        internal static int Execute(int DBIndex, string Sql, params object[] Parameters)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString(DBIndex)))
            {
                conn.Open();
                return Command(conn, Sql, Parameters).ExecuteNonQuery();
            }
        }

        internal static DataSet Error(string Method, Exception Ex, string Column = "ErrorMessage")
        {
            Logger.ErrorLog("DBHandler", Method, Ex.Message, Ex);
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add(Column);
            dt.Rows.Add(Ex.Message);
            return ds;
        }

        /// <summary>
        /// Fill, with the error table and -1 on a failure and the first table's row count
        /// otherwise.
        /// </summary>
        private static DataSet Query(string Method, int DBIndex, out long Rows, string Sql, params object[] Parameters)
        {
            try
            {
                DataSet ds = Fill(DBIndex, Sql, Parameters);
                Rows = ds.Tables.Count > 0 ? ds.Tables[0].Rows.Count : 0;
                return ds;
            }
            catch (Exception ex)
            {
                Rows = -1;
                return Error(Method, ex);
            }
        }

        /// <summary>
        /// Execute, with the server's text as the message and -1 on a failure.
        /// </summary>
        private static string NonQuery(string Method, int DBIndex, out long Rows, string Sql, params object[] Parameters)
        {
            try
            {
                Rows = Execute(DBIndex, Sql, Parameters);
                return "Success";
            }
            catch (Exception ex)
            {
                Rows = -1;
                Logger.ErrorLog("DBHandler", Method, ex.Message, ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Whether DORDARIA2C exists. An unreachable server counts as existing, so that the
        /// login reports it instead of a database create that cannot succeed.
        /// </summary>
        public bool IsDatabaseExists()
        {
            try
            {
                return Fill(-1, "select db_id('DORDARIA2C')").Tables[0].Rows[0][0] != DBNull.Value;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("DBHandler", "IsDatabaseExists", ex.Message, ex);
                return true;
            }
        }

        /// <summary>
        /// Creates the database Name, with its files in the folder Path when one is given.
        /// </summary>
        public bool CreateDatabase(string Name, string Path)
        {
            long rows;
            NonQuery("CreateDatabase", -1, out rows, @"declare @sql nvarchar(max) = N'CREATE DATABASE ' + quotename(@Name)
if isnull(@Path, '') <> ''
    set @sql += N' ON (NAME = ' + quotename(@Name) + N', FILENAME = N''' + replace(@Path + N'\' + @Name + N'.mdf', N'''', N'''''')
        + N''') LOG ON (NAME = ' + quotename(@Name + N'_log') + N', FILENAME = N''' + replace(@Path + N'\' + @Name + N'_log.ldf', N'''', N'''''') + N''')'
exec (@sql)", "@Name", Name, "@Path", Path);
            return rows != -1;
        }

        /// <summary>
        /// Runs Script as given in the database DBIndex. Status is "Success" or the server's text.
        /// </summary>
        public bool ExecuteScript(int DBIndex, string Script, out string Status)
        {
            long rows;
            Status = NonQuery("ExecuteScript", DBIndex, out rows, Script);
            return rows != -1;
        }

        /// <summary>
        /// [mode, version folder, script text, script no, module, language]. Mode 0 stores a
        /// company script and mode 1 a central one, replacing the one with the same version and
        /// number and module. Mode 2 records, for the module, the version given, or when it is empty the
        /// highest stored central script version, as the central database's version, with the
        /// user name that the third entry carries.
        /// </summary>
        public string SetScript(int DBIndex, ArrayList Details, out long Rows)
        {
            if (Convert.ToInt32(Details[0]) == 2)
            {
                return NonQuery("SetScript", DBIndex, out Rows, @"declare @Version nvarchar(20) = @VersionNo
if @Version = ''
    set @Version = (select top 1 VersionNo from ADM_Scripts where IsCentral = 1 and Module = @Module order by convert(int, replace(VersionNo, '.', '')) desc)
if @Version is not null and not exists(select 1 from ADM_Versions where VersionNo = @Version and Module = @Module)
    insert into ADM_Versions(VersionNo, Module, CreatedBy, CreatedDate) values(@Version, @Module, @UserName, getdate())",
                    "@VersionNo", Details[1], "@Module", Details[4], "@UserName", Details[2]);
            }
            return NonQuery("SetScript", DBIndex, out Rows, @"update ADM_Scripts set Script = @Script
where VersionNo = @VersionNo and ScriptNo = @ScriptNo and Module = @Module and IsCentral = @IsCentral
if @@rowcount = 0
    insert into ADM_Scripts(VersionNo, ScriptNo, Module, IsCentral, Script, CreatedDate) values(@VersionNo, @ScriptNo, @Module, @IsCentral, @Script, getdate())",
                "@VersionNo", Details[1], "@Script", Details[2], "@ScriptNo", Convert.ToInt32(Details[3]), "@Module", Details[4],
                "@IsCentral", Convert.ToInt32(Details[0]) == 1);
        }

        /// <summary>
        /// [user name, language]: the user (0), the user's companies (1), the central database's
        /// version (2) and the highest stored central script version (3).
        /// </summary>
        public DataSet GetUserDetails(int DBIndex, ArrayList Details, out long Rows)
        {
            return Query("GetUserDetails", DBIndex, out Rows, @"select UserID, UserName, Password, IsPassEncr,
    case StatusID when 1 then 'Active' when 3 then 'Blocked' else 'InActive' end Status
from ADM_Users where UserName = @UserName
select c.CompanyID, c.Name, c.DBIndex, c.VersionNo, convert(int, replace(c.VersionNo, '.', '')) NumVersionNo
from ADM_Company c join ADM_UserCompanyMap m on m.CompanyID = c.CompanyID join ADM_Users u on u.UserID = m.UserID
where u.UserName = @UserName order by c.Name
select isnull((select top 1 VersionNo from ADM_Versions where Module = 'BASE' order by convert(int, replace(VersionNo, '.', '')) desc), '0') VersionNo
select isnull((select top 1 VersionNo from ADM_Scripts where IsCentral = 1 order by convert(int, replace(VersionNo, '.', '')) desc), '0') VersionNo",
                "@UserName", Details[0]);
        }

        /// <summary>
        /// [user name, language]: the user's companies.
        /// </summary>
        public DataSet GetCompanyList(int DBIndex, ArrayList Details, out long Rows)
        {
            return Query("GetCompanyList", DBIndex, out Rows, @"select c.CompanyID, c.Name, c.DBIndex, c.VersionNo
from ADM_Company c join ADM_UserCompanyMap m on m.CompanyID = c.CompanyID join ADM_Users u on u.UserID = m.UserID
where u.UserName = @UserName order by c.Name", "@UserName", Details[0]);
        }

        /// <summary>
        /// [company ID, modules XML, user ID, language]. Runs in the company's database, in one
        /// transaction, the stored company scripts newer than its version for those modules, in
        /// version and script order, then records the new version there and in ADM_Company.
        /// </summary>
        public string ExecuteVersionScripts(int DBIndex, ArrayList Details, out long Rows)
        {
            try
            {
                DataRow company = Fill(DBIndex, "select DBIndex, isnull(convert(int, replace(VersionNo, '.', '')), 0) NumVersionNo from ADM_Company where CompanyID = @CompanyID",
                    "@CompanyID", Convert.ToInt64(Details[0])).Tables[0].Rows[0];
                DataTable scripts = Fill(DBIndex, @"declare @Mods xml = @Modules
select VersionNo, Script from ADM_Scripts
where IsCentral = 0 and convert(int, replace(VersionNo, '.', '')) > @NumVersionNo
    and Module in (select T.c.value('@Mod', 'nvarchar(50)') from @Mods.nodes('/XML/Row') T(c))
order by convert(int, replace(VersionNo, '.', '')), ScriptNo", "@NumVersionNo", company["NumVersionNo"], "@Modules", Details[1]).Tables[0];
                string version = null;
                using (SqlConnection conn = new SqlConnection(ConnectionString(Convert.ToInt32(company["DBIndex"]))))
                {
                    conn.Open();
                    using (SqlTransaction trans = conn.BeginTransaction())
                    {
                        foreach (DataRow script in scripts.Rows)
                        {
                            SqlCommand cmd = Command(conn, script["Script"].ToString(), new object[0]);
                            cmd.Transaction = trans;
                            cmd.ExecuteNonQuery();
                            version = script["VersionNo"].ToString();
                        }
                        if (version != null)
                        {
                            SqlCommand cmd = Command(conn, @"declare @Mods xml = @Modules
insert into ADM_Versions(VersionNo, Module, CreatedDate) select @VersionNo, T.c.value('@Mod', 'nvarchar(50)'), getdate() from @Mods.nodes('/XML/Row') T(c)",
                                new object[] { "@VersionNo", version, "@Modules", Details[1] });
                            cmd.Transaction = trans;
                            cmd.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                }
                if (version != null)
                {
                    Execute(DBIndex, "update ADM_Company set VersionNo = @VersionNo where CompanyID = @CompanyID", "@VersionNo", version, "@CompanyID", Convert.ToInt64(Details[0]));
                }
                Rows = 1;
                return version == null ? "No scripts to run" : "Updated to " + version;
            }
            catch (Exception ex)
            {
                Rows = -1;
                Logger.ErrorLog("DBHandler", "ExecuteVersionScripts", ex.Message, ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// [user name, company ID, active, language].
        /// </summary>
        public string SetCompanyStatus(int DBIndex, ArrayList Details, out long Rows)
        {
            return NonQuery("SetCompanyStatus", DBIndex, out Rows, "update ADM_Company set StatusID = case when @Active = 1 then 1 else 2 end where CompanyID = @CompanyID",
                "@CompanyID", Convert.ToInt64(Details[1]), "@Active", Convert.ToBoolean(Details[2]));
        }

        /// <summary>
        /// [user name, company ID, language]: drops the company's database and removes the company.
        /// </summary>
        public string DeleteCompany(int DBIndex, ArrayList Details, out long Rows)
        {
            return NonQuery("DeleteCompany", DBIndex, out Rows, @"declare @DBName nvarchar(128) = (select 'DORDARIA2C' + convert(nvarchar, DBIndex) from ADM_Company where CompanyID = @CompanyID)
if db_id(@DBName) is not null
begin
    declare @sql nvarchar(max) = N'ALTER DATABASE ' + quotename(@DBName) + N' SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE ' + quotename(@DBName)
    exec (@sql)
end
delete from ADM_UserCompanyMap where CompanyID = @CompanyID
delete from ADM_Company where CompanyID = @CompanyID", "@CompanyID", Convert.ToInt64(Details[1]));
        }

        /// <summary>
        /// [user name, language]: enables Italian in the company's database.
        /// </summary>
        public string EnableLanguage(int DBIndex, ArrayList Details, out long Rows)
        {
            return NonQuery("EnableLanguage", DBIndex, out Rows, "update ADM_Languages set IsEnabled = 1 where Name = 'Italian'");
        }

        /// <summary>
        /// [company index]: gives the company's admin (user 1) the central admin's password; index
        /// -1 ("ALL") does so in every company of ADM_Company, with Rows 1 when each was updated.
        /// </summary>
        public string UpdateAdminPwd(int DBIndex, ArrayList Details, out long Rows)
        {
            DataSet ds = Query("UpdateAdminPwd", DBIndex, out Rows, "select Password, IsPassEncr from ADM_Users where UserID = 1");
            if (Rows != 1)
                return "Admin not found";
            string sql = "update ADM_Users set Password = @Password, IsPassEncr = @IsPassEncr where UserID = 1";
            object[] admin = { "@Password", ds.Tables[0].Rows[0]["Password"], "@IsPassEncr", ds.Tables[0].Rows[0]["IsPassEncr"] };
            if (Convert.ToInt32(Details[0]) != -1)
                return NonQuery("UpdateAdminPwd", Convert.ToInt32(Details[0]), out Rows, sql, admin);
            DataSet companies = Query("UpdateAdminPwd", DBIndex, out Rows, "select DBIndex from ADM_Company");
            if (Rows < 0)
                return companies.Tables[0].Rows[0]["ErrorMessage"].ToString();
            string message = "Success";
            long updated = 0;
            foreach (DataRow company in companies.Tables[0].Rows)
            {
                string result = NonQuery("UpdateAdminPwd", Convert.ToInt32(company["DBIndex"]), out Rows, sql, admin);
                if (Rows == 1)
                    updated++;
                else
                    message = result;
            }
            Rows = updated == companies.Tables[0].Rows.Count ? 1 : 0;
            return message;
        }

        /// <summary>
        /// [mode, XML, company index, language] in that company's database. Mode 1 lists the user
        /// passwords not yet encrypted and mode 2 writes back &lt;R ID="" Pwd=""/&gt; rows; modes 3
        /// and 4 do the same for the e-mail passwords (E1, E2). Rows is 1 on success.
        /// </summary>
        public DataSet EncryptUserPwd(int DBIndex, ArrayList Details, out long Rows)
        {
            string[] sql = {
                "select UserID, UserName, Password from ADM_Users where isnull(IsPassEncr, 0) = 0",
                @"declare @x xml = @XML
update u set Password = T.c.value('@Pwd', 'nvarchar(max)'), IsPassEncr = 1
from ADM_Users u join @x.nodes('/XML/R') T(c) on u.UserID = T.c.value('@ID', 'bigint')",
                "select UserID, Email1Password, Email2Password from ADM_Users",
                @"declare @x xml = @XML
update u set Email1Password = T.c.value('@E1', 'nvarchar(max)'), Email2Password = T.c.value('@E2', 'nvarchar(max)')
from ADM_Users u join @x.nodes('/XML/R') T(c) on u.UserID = T.c.value('@ID', 'bigint')" };
            try
            {
                DataSet ds = Fill(Convert.ToInt32(Details[2]), sql[Convert.ToInt32(Details[0]) - 1], "@XML", Details[1]);
                Rows = 1;
                return ds;
            }
            catch (Exception ex)
            {
                Rows = -1;
                return Error("EncryptUserPwd", ex, "ServerMessage");
            }
        }

        /// <summary>
        /// [mode, table]. An offline company's new rows must not take the numbers of the online
        /// one's, so its identities move to a separate range: mode 1 lists the tables with an
        /// identity (TableName), mode 2 reseeds one table ("dbo.name") a thousand million higher.
        /// Rows is 1 on success.
        /// </summary>
        public DataSet ConvertOfflineCompany(int DBIndex, ArrayList Details, out long Rows)
        {
            DataSet ds;
            if (Convert.ToInt32(Details[0]) == 1)
            {
                ds = Query("ConvertOfflineCompany", DBIndex, out Rows, @"select t.name TableName from sys.identity_columns ic join sys.tables t on t.object_id = ic.object_id
where t.schema_id = schema_id('dbo') and t.is_ms_shipped = 0 order by t.name");
            }
            else
            {
                ds = Query("ConvertOfflineCompany", DBIndex, out Rows, @"declare @sql nvarchar(max) = N'DBCC CHECKIDENT(N''' + replace(@Table, N'''', N'''''') + N''', RESEED, '
    + convert(nvarchar(30), convert(bigint, isnull(ident_current(@Table), 0)) + 1000000000) + N') WITH NO_INFOMSGS'
exec (@sql)", "@Table", Details[1]);
            }
            if (Rows != -1)
                Rows = 1;
            return ds;
        }

        /// <summary>
        /// [mode, version, files XML, user name, language]. Mode 1 lists the patch versions
        /// (Version, intVersion), mode 2 saves a version's &lt;File&gt; rows (Name, Size,
        /// ModifiedDate), giving -20 for a version the database does not know, mode 3 deletes a
        /// version and mode 4 lists its files.
        /// </summary>
        public DataSet SetPatch(int DBIndex, ArrayList Details, out long Rows)
        {
            switch (Convert.ToInt32(Details[0]))
            {
                case 1:
                    return Query("SetPatch", DBIndex, out Rows, "select Version, convert(int, replace(Version, '.', '')) intVersion from ADM_Patches group by Version");
                case 2:
                    DataSet ds = Query("SetPatch", DBIndex, out Rows, @"select 1 where exists(select 1 from ADM_Versions where VersionNo = @Version)
    or exists(select 1 from ADM_Scripts where VersionNo = @Version)", "@Version", Details[1]);
                    if (Rows == 0)
                    {
                        Rows = -20;
                        return ds;
                    }
                    if (Rows == -1)
                        return ds;
                    NonQuery("SetPatch", DBIndex, out Rows, @"declare @x xml = @XML
delete from ADM_Patches where Version = @Version and Name in (select T.c.value('Name[1]', 'nvarchar(260)') from @x.nodes('/XML/File') T(c))
insert into ADM_Patches(Version, Name, Size, ModifiedDate, CreatedBy, CreatedDate)
select @Version, T.c.value('Name[1]', 'nvarchar(260)'), T.c.value('Size[1]', 'bigint'), T.c.value('ModifiedDate[1]', 'nvarchar(50)'), @UserName, getdate()
from @x.nodes('/XML/File') T(c)", "@Version", Details[1], "@XML", Details[2], "@UserName", Details[3]);
                    return ds;
                case 3:
                    NonQuery("SetPatch", DBIndex, out Rows, "delete from ADM_Patches where Version = @Version", "@Version", Details[1]);
                    return new DataSet();
                default:
                    return Query("SetPatch", DBIndex, out Rows, "select Name, Size, ModifiedDate from ADM_Patches where Version = @Version order by Name", "@Version", Details[1]);
            }
        }

        /// <summary>
        /// [sql, user ID, language]: runs the SQL as given in the database DBIndex.
        /// </summary>
        public DataSet GetDataSet(int DBIndex, ArrayList Details)
        {
            long rows;
            return Query("GetDataSet", DBIndex, out rows, Details[0].ToString());
        }

        /// <summary>
        /// [sql, language]: runs the SQL as given in the database DBIndex.
        /// </summary>
        public DataSet ExecuteQuery(ArrayList Details, int DBIndex)
        {
            long rows;
            return Query("ExecuteQuery", DBIndex, out rows, Details[0].ToString());
        }

        public string ExecuteQuery(int DBIndex, ArrayList Details, out long Rows)
        {
            return NonQuery("ExecuteQuery", DBIndex, out Rows, Details[0].ToString());
        }

        /// <summary>
        /// [process, company ID, table, calculate, update] in the company's database:
        /// GetTables_Indexinfo lists the indexed tables (table_name), Execute_Indexinfo rebuilds
        /// one table's indexes. Result is 1 on success, or -1 with the server's text in Message.
        /// </summary>
        public DataSet ReIndexing(int DBIndex, ArrayList Details, ref string Message, ref long Result)
        {
            try
            {
                int companyIndex = Convert.ToInt32(Fill(DBIndex, "select DBIndex from ADM_Company where CompanyID = @CompanyID", "@CompanyID", Convert.ToInt64(Details[1])).Tables[0].Rows[0][0]);
                DataSet ds;
                if (Convert.ToInt32(Details[0]) == (int)REINDEXPROCESS.GetTables_Indexinfo)
                {
                    ds = Fill(companyIndex, @"select t.name table_name from sys.tables t
where t.schema_id = schema_id('dbo') and t.is_ms_shipped = 0 and exists(select 1 from sys.indexes i where i.object_id = t.object_id and i.index_id > 0)
order by t.name");
                }
                else
                {
                    ds = Fill(companyIndex, @"declare @sql nvarchar(max) = N'ALTER INDEX ALL ON dbo.' + quotename(@Table) + N' REBUILD'
exec (@sql)", "@Table", Details[2]);
                }
                Result = 1;
                Message = "";
                return ds;
            }
            catch (Exception ex)
            {
                Result = -1;
                Message = ex.Message;
                return Error("ReIndexing", ex);
            }
        }

        /// <summary>
        /// Modes in the database LCDBIndex: 5 the login sessions (GUID, UserName, SiteName,
        /// Status, LoginTime, LastAccessTime; a session unused for more than B minutes is
        /// InActive), 9 the user IDs mapped to site A, 10 maps site A to the users of the XML B,
        /// 11 ends session A, 12 stores A as the licence.
        /// </summary>
        public DataSet GetAccessRights(int Mode, int LCDBIndex, string A, string B, out long Rows)
        {
            switch (Mode)
            {
                case 5:
                    return Query("GetAccessRights", LCDBIndex, out Rows, @"select s.GUID, s.UserName, st.SiteName,
    case when u.StatusID = 3 then 'Blocked' when datediff(minute, s.LastAccessTime, getdate()) > @Minutes then 'InActive' else 'Active' end Status,
    s.LoginTime, s.LastAccessTime
from ADM_LoginSessions s left join DORDARIA2C.dbo.ADM_Users u on u.UserName = s.UserName left join ADM_Sites st on st.SiteID = s.SiteID
order by s.LoginTime", "@Minutes", Convert.ToInt32(B));
                case 9:
                    return Query("GetAccessRights", LCDBIndex, out Rows, "select UserID from ADM_SiteUserMap where SiteID = @SiteID", "@SiteID", Convert.ToInt64(A));
                case 10:
                    NonQuery("GetAccessRights", LCDBIndex, out Rows, @"set xact_abort on
declare @x xml = @XML
begin transaction
delete from ADM_SiteUserMap where SiteID = @SiteID
insert into ADM_SiteUserMap(SiteID, UserID) select @SiteID, T.c.value('@ID', 'bigint') from @x.nodes('/XML/R') T(c)
commit", "@SiteID", Convert.ToInt64(A), "@XML", B);
                    return new DataSet();
                case 11:
                    NonQuery("GetAccessRights", LCDBIndex, out Rows, "delete from ADM_LoginSessions where GUID = @GUID", "@GUID", A);
                    return new DataSet();
                case 12:
                default:
                    NonQuery("GetAccessRights", LCDBIndex, out Rows, @"update ADM_GlobalPreferences set Value = @License where Name = 'License'
if @@rowcount = 0
    insert into ADM_GlobalPreferences(Name, Value) values('License', @License)", "@License", A);
                    return new DataSet();
            }
        }

        /// <summary>
        /// Mode 8 in the database LCDBIndex: sites (SiteID, SiteName), users (UserID, UserName)
        /// and the site list with its mapped user count, in SiteID order.
        /// </summary>
        public DataSet GetAccessRights(int Mode, int LCDBIndex, out long Rows)
        {
            return Query("GetAccessRights", LCDBIndex, out Rows, @"select SiteID, SiteName from ADM_Sites order by SiteID
select UserID, UserName from ADM_Users order by UserName
select s.SiteName, count(m.UserID) Users from ADM_Sites s left join ADM_SiteUserMap m on m.SiteID = s.SiteID group by s.SiteID, s.SiteName order by s.SiteID");
        }

        /// <summary>
        /// The machines and addresses allowed to log in, in DORDARIA2C. Mode 1: the restriction
        /// flag (0) and the list (1, Code and Select); 2 adds Code and gives the list back; 3
        /// deletes Code; 4 sets the flag; 5 the flag (StatusID) and the entries matching Code or
        /// the address User.
        /// </summary>
        public DataSet MachineLicense(int Mode, bool IsMachineLevel, string Code, string User, out long Rows)
        {
            const string flag = "select isnull((select Value from ADM_GlobalPreferences where Name = 'MachineLevel'), '0') StatusID ";
            const string list = "select Code, convert(bit, 0) [Select] from ADM_MachineLicense order by Code";
            switch (Mode)
            {
                case 1:
                    return Query("MachineLicense", 0, out Rows, flag + list);
                case 2:
                    DataSet ds = Query("MachineLicense", 0, out Rows, @"if exists(select 1 from ADM_MachineLicense where Code = @Code)
    select 'Code already exists' ErrorMessage
else
begin
    insert into ADM_MachineLicense(Code, CreatedBy, CreatedDate) values(@Code, @User, getdate())
    " + list + @"
end", "@Code", Code, "@User", User);
                    Rows = ds.Tables[0].Columns.Contains("ErrorMessage") ? -1 : 1;
                    return ds;
                case 3:
                    NonQuery("MachineLicense", 0, out Rows, "delete from ADM_MachineLicense where Code = @Code", "@Code", Code);
                    return new DataSet();
                case 4:
                    NonQuery("MachineLicense", 0, out Rows, @"update ADM_GlobalPreferences set Value = @Level where Name = 'MachineLevel'
if @@rowcount = 0
    insert into ADM_GlobalPreferences(Name, Value) values('MachineLevel', @Level)", "@Level", IsMachineLevel ? "1" : "0");
                    return new DataSet();
                default:
                    return Query("MachineLicense", 0, out Rows, flag + "select Code from ADM_MachineLicense where Code in (@Code, @Address)", "@Code", Code, "@Address", User);
            }
        }
    }
}
