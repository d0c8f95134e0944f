/*
 * Exposes database, backup, configuration and FTP administration operations as ASMX SOAP methods,
 * and each method is a thin forwarder to a static helper, singleton or newly created object in the
 * core library. Every published method takes the UserHeader SOAP header into _Uh and is wrapped by
 * KnightSoapExtension, so whatever that extension does with the header happens before the call
 * reaches the helper. The service keeps no state of its own apart from the logger. Shared state
 * lives in the helpers, such as the database name that is set on SqlManager before each query. Two
 * public methods carry no WebMethod attribute and are not published over SOAP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cysafen.Knight.Core;
using Cysafen.Knight.Core.Database;
using Cysafen.Knight.Core.Files;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService.SoapHandler;
using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;
using Cysafen.Knight.Core.Ftp;

namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// DbService 的摘要说明
    /// </summary>
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = "http://tempuri.org/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class DbService : WebService
    {
        /// <summary>
        /// ASP.NET fills this from the incoming UserHeader SOAP header for every method marked
        /// SoapHeader("_Uh"). It must stay a public member with exactly this name for that binding
        /// to work.
        /// </summary>
        public UserHeader _Uh;

        /// <summary>
        /// This is a logger keyed by the declaring type. In a field initializer GetCurrentMethod is
        /// the constructor, so DeclaringType resolves to DbService.
        /// </summary>
        private log4net.ILog log4 = Log.GetInstance(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 修改数据库
        /// </summary>
        /// <param name="type">数据库类型(MSSQL,MySql)</param>
        /// <param name="DbName">数据库名字</param>
        /// <param name="DbOldName">数据库旧名</param>
        /// <param name="DbSize">数据大小[MB]、增长[%]</param>
        /// <param name="DbPath">数据库文件存放路径、路径</param>
        /// <param name="DbLogSize">日志大小[MB]、增长[%]</param>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "数据库编辑")]
        [KnightSoapExtension]
        public bool DataBaseEdt(DatabaseType type, string DbName, string DbOldName, int DbSize, string DbPath,
            int DbLogSize)
        {
            log4.Info("数据库编辑");
            // GetInstance picks the controller for the given DatabaseType, so the same call edits
            // either engine. The controller's boolean is returned unchanged.
            return DataBaseController.GetInstance(type).DataBaseEdt(DbName, DbOldName, DbSize, DbPath, DbLogSize);
        }
        
        
        /// <summary>
        /// 创建文件备份
        /// </summary>
        /// <param name="strname">备份名</param>
        /// <param name="frompath">源文件路径</param>
        /// <param name="topath">备份存放路径</param>
        /// <returns>true成功，false失败</returns>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "文件备份")]
        public bool fileBak(string strname, string frompath, string topath)
        {
            log4.Info("文件备份");
            // Delegates to the static FileBak helper and returns its result as the success flag.
            return FileBak.fileBak(strname, frompath, topath);
        }
        /// <summary>
        /// 创建站点时创建默认的数据库，如果在计划书上设置了默认数据库名等信息，就会自动创建数据库并返回true；没有设置信息或者设置信息中有一些问题就会返回false
        /// </summary>
        /// <param name="SiteName">网站名字；用于创建数据库名</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="dbName">数据库名字</param>
        /// <param name="dbUser">数据库用户名</param>
        /// <param name="dbPwd">属性库密码</param>
        /// <returns>true成功，false失败</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "创建站点时创建默认的数据库")]
        [KnightSoapExtension]
        public bool AutoDbCrt(DatabaseType dbType, string SiteName, string dbName, string dbUser, string dbPwd)
        {
            log4.Info("创建站点时创建默认的数据库");
            // The default-database creation and the GetDbInfo lookup below both go through MsSql,
            // with the requested DatabaseType passed on to it.
            return MsSql.AutoDbCrt(dbType, SiteName, dbName, dbUser, dbPwd);
        }
        /// <summary>
        /// 点击站点时获取默认创建的数据库信息
        /// </summary>
        /// <param name="SiteName">站点名称</param>
        /// <returns>true成功，false失败</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "点击站点时获取默认创建的数据库信息")]
        public bool GetDbInfo(DatabaseType type, string SiteName)
        {
            log4.Info("点击站点时获取默认创建的数据库信息");
            return MsSql.GetDbInfo(type, SiteName);
        }
        /// <summary>
        /// 获取某一MySql数据库下的表
        /// </summary>
        /// <param name="dbName">数据库名</param>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "获取某一MySql数据库下的表")]
        [KnightSoapExtension]
        public ArrayList getTableList(string dbName)
        {
            // This is MySQL only. The MySqlManager singleton supplies the table list as an untyped
            // ArrayList.
            return MySqlManager.Instance.getTableList(dbName);
        }
        /// <summary>
        /// 获取所有MySql数据库的data路径
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "获取所有MySql数据库的data路径")]
        [KnightSoapExtension]
        public string getDbPath()
        {
            // Returns the MySQL data directory path as reported by the MySqlManager singleton.
            return MySqlManager.Instance.getDbPath();
        }
        /// <summary>
        /// 获取mysql的大小
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取mysql的大小")]
        public long GetDirectoryLength(string dirPath)
        {
            // The size is measured for whatever dirPath the caller passes, for example the path
            // returned by getDbPath. MySqlManager computes the total as a long.
            return MySqlManager.Instance.GetDirectoryLength(dirPath);
        }
        /// <summary>
        /// 获取可操作mysql的用户
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "获取可操作mysql的用户")]
        [KnightSoapExtension]
        public ArrayList GetDbUser(string dbName)
        {
            // Lists the MySQL users that can operate on dbName, taken from MySqlManager.
            return MySqlManager.Instance.GetDbUser(dbName);
        }
        /// <summary>
        /// 判断mysql用户是否存在
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "获取可操作mysql的用户")]
        [KnightSoapExtension]
        public bool ExistMysqlUser(string userName)
        {
            // A null or empty name returns false at once without querying MySQL, so a caller
            // cannot tell an empty name from a user that does not exist.
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }
            // The lookup goes through the MySql.instance object rather than MySqlManager.
            return MySql.instance.ExistUser(userName);
        }
        /// <summary>
        /// 返回dataTable
        /// </summary>
        /// <param name="dbName">数据库的名</param>
        /// <param name="safeSql">要执行的SQL语句</param>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "返回dataTable")]
        public DataTable GetDataTable(string dbName, string safeSql)
        {
            // Returning null rather than an empty table signals a missing database name or SQL
            // text, and nothing is executed in that case.
            if (string.IsNullOrEmpty(dbName) || string.IsNullOrEmpty(safeSql))
            {
                return null;
            }
            // DBName is a static on SqlManager, shared by every request in the process. It must be
            // set before Instance is used so that the SQL runs against dbName. Concurrent calls
            // naming different databases all write this one value.
            SqlManager.DBName = dbName;
            return SqlManager.Instance.GetDataTable(safeSql);
        }

        /// <summary>
        /// 执行sql文件
        /// </summary>
        /// <param name="dbName">数据库名</param>
        /// <param name="file">文件路径</param>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "执行sql文件")]
        public bool ExecSqlFile(DatabaseType type, string dbName, string file)
        {
            if (string.IsNullOrEmpty(dbName) || string.IsNullOrEmpty(file))
            {
                return false;
            }
            SqlManager.DBName = dbName;
            // ExecSqlStr returning -1 means failure, and any other value, including 0, counts as
            // success. The file path is handed to ExecSqlStr as given.
            return SqlManager.Instance.ExecSqlStr(file) != -1;
        }
        /// <summary>
        /// 获取mssql的连接情况
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取mssql的连接情况")]
        public bool GetSqlConn()
        {
            log4.Info("获取mssql的连接情况");
            // Logs the request, then reports whether SqlConn can open a connection to MSSQL.
            return SqlConn.ConnSql();
        }

        /// <summary>
        /// 获取MYSQL的配置信息
        /// </summary>
        /// <returns>MySqlDBInfo</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取MYSQL的配置信息")]
        public MySqlDBInfo GetMySqlConnectionStr()
        {
            // Returns the MySQL connection settings held by MysqlHelper. SetMySqlConnectionStr is
            // the matching setter.
            return MysqlHelper.GetDBInfo;
        }

        /// <summary>
        /// 获取MSSQL的配置信息
        /// </summary>
        /// <returns>MsSqlDBInfo</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取MSSQL的配置信息")]
        public MsSqlDBInfo GetMsSqlConnectionStr()
        {
            // Returns the MsSqlDBInfo held by SqlHelper. SetMsSqlConnectionStr is the matching
            // setter.
            return SqlHelper.GetDBInfo;
        }

        /// <summary>
        /// 设置MSSQL的配置信息
        /// </summary>
        /// <param name="model">MsSqlDBInfo</param>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "设置MYSQL的配置信息")]
        public void SetMsSqlConnectionStr(MsSqlDBInfo model)
        {
            // Writes the MSSQL settings through SqlHelper and returns nothing, so the caller gets
            // no success flag.
            SqlHelper.SetDBInfo(model);
        }
        /// <summary>
        /// 设置MYSQL的配置信息
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "设置MSSQL的配置信息")]
        public void SetMySqlConnectionStr(MySqlDBInfo model)
        {
            MysqlHelper.SetDBInfo(model);
        }
        /// <summary>
        /// 创建自动备份任务
        /// </summary>
        /// <param name="model">DBBackupInfo</param>
        /// <returns>Boolean</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "创建自动备份任务")]
        public bool CreateTask(DBBackupInfo model)
        {
            // Hands the backup task description to DataBackup and returns its success flag.
            return DataBackup.CreateTask(model);
        }
        /// <summary>
        /// 创建自动备份信息
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "创建自动备份信息")]
        public bool InsertBackInfo(TimingBackupInfo model)
        {
            // A fresh Backup object is created for each call, and the record is stored through its
            // InsertBackup.
            return new Backup().InsertBackup(model);
        }
        /// <summary>
        /// 开启自动备
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "开启自动备")]
        public void StartBackup()
        {
            // Starts the static KnightTimer. No method in this service stops it.
            KnightTimer.Start();
        }
        /// <summary>
        /// 调用执行计划备份方法（本来是运行时才调用的）
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "调用执行计划备份方法")]
        public void ExecBackup()
        {
            // Calls the timer handler directly with a null sender and null event arguments, so the
            // backup pass runs on this request thread and the SOAP call returns only after it
            // finishes. The handler must therefore not depend on its arguments.
            Backup.time_Elapsed(null, null);
        }
        /// <summary>
        /// 获取MyConfig的节点值
        /// </summary>
        /// <param name="nodeName">节点名</param>
        /// <returns>节点值</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取MyConfig的节点值")]
        public string GetMyConfigNodeText(string nodeName)
        {
            // Reads a named setting through SqlHelper.getAppSetting. The result for an unknown
            // name is whatever that helper returns.
            return SqlHelper.getAppSetting(nodeName);
        }

        /// <summary>
        /// 获取MyConfig的文件夹路径
        /// </summary>
        /// <returns>MyConfig的路径</returns>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取MyConfig的文件夹路径")]
        public string GetConfigPath()
        {
            // Returns the configuration folder path held in SqlHelper.cfgPath.
            return SqlHelper.cfgPath;
        }

        /// <summary>
        /// 生成xml
        /// </summary>
        /// <param name="dbName">数据库名</param>
        /// <param name="dbUser">数据库用户名</param>
        /// <param name="dbPwd">数据库密码</param>
        /// <returns>true表示生成成功false表示生成失败</returns>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "生成xml(创建数据库)")]
        public bool CreXmlDoc(DatabaseType type, string dbName, string dbUser, string dbPwd)
        {
            // Forwards the database type and credentials to xmlDoc.CreXmlDoc, whose flag reports
            // whether generation succeeded.
            return xmlDoc.CreXmlDoc(type, dbName, dbUser, dbPwd);
        }

        /// <summary>
        /// 初始化数据库服务器，创建备份和恢复的存储过程
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = " 初始化mssql数据库服务器，创建备份和恢复的存储过程")]
        public bool MssqlInitDb()
        {
            // Prepares the MSSQL server through SqlHelper.initDb. MysqlIniDb is the MySQL
            // counterpart.
            return SqlHelper.initDb();
        }

        /// <summary>
        /// 初始化数据库服务器，创建备份和恢复的存储过程
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = " 初始化mysql数据库服务器，创建备份和恢复的存储过程")]
        public bool MysqlIniDb()
        {
            // MySQL counterpart of MssqlInitDb, running through MysqlHelper.IniDb.
            return MysqlHelper.IniDb();
        }
        
        /// <summary>
        /// 添加ftp用户
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "添加ftp用户")]
        public bool AddFTPUser(string ftpUser, string ftpPwd, int DiskQuota, string documentroot)
        {
            // Adds an FTP account via the FtpManager singleton, passing the quota and document
            // root through unchanged.
            return FtpManager.Instance.AddFTPUser(ftpUser, ftpPwd, DiskQuota, documentroot);
        }
        /// <summary>
        /// 获取自动备份列表
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取自动备份列表")]
        public List<TimingBackupInfo> GetBackupList()
        {
            // Each backup method below creates a new KnightConfig, so nothing is cached between
            // calls here. This one uses the no-argument GetBackUpList, unlike GetLocalBackupList,
            // which passes fixed filter values.
            return new KnightConfig().GetBackUpList();
        }
        /// <summary>
        /// 根据Id更新IsBackup字段为2
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "根据Id更新IsBackup字段为2")]
        public bool UpdateBackupIsBakup(int id)
        {
            // Updates the backup record with this id through KnightConfig, and the boolean reports
            // success.
            return new KnightConfig().UpdateBackupIsBakup(id);
        }
        /// <summary>
        /// 根据Id更新State字段为1
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "根据Id更新State字段为1")]
        public bool UpdateBackupState(int id)
        {
            return new KnightConfig().UpdateBackupState(id);
        }

        /// <summary>
        /// 根据Id更新Model类
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "根据Id更新Model类")]
        public bool UpdateBackupModel(TimingBackupInfo model)
        {
            // The id carried inside model selects which record KnightConfig overwrites with the
            // rest of the model.
            return new KnightConfig().UpdateBackupInfo(model);
        }
        /// <summary>
        /// 根据Id删除备份类
        /// </summary>
        [KnightSoapExtension]
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [WebMethod(Description = "根据Id删除备份类")]
        public bool DeleteBackup(int id)
        {
            return new KnightConfig().DeleteBackup(id);
        }
        /// <summary>
        /// 获取备份文件
        /// </summary>
        [SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
        [WebMethod(Description = "获取备份文件")]
        public List<TimingBackupInfo> GetBackupInfo(int id)
        {
            KnightConfig config = new KnightConfig();
            if (string.IsNullOrEmpty(id.ToString()))
            {
                return null;
            }
            // A list is returned even though a single id is looked up. The records come from
            // GetSingleInfo.
            return config.GetSingleInfo(id);
        }

        /// <summary>
        /// 数据库修改密码
        /// </summary>
        public bool ModifyDBPassword(DatabaseType type,string userName, string password)
        {
            // This method is not marked WebMethod, so ASMX does not publish it and it is reachable
            // only from code. The controller for the given type changes the password first.
            bool result = DataBaseController.GetInstance(type).ModifyDBPassword(userName, password);
            // The stored configuration is updated under the MySQL entry only after a successful
            // change of the MySQL root password, so the saved credentials follow the server. For
            // other users, for MSSQL, or when the change fails, the configuration is left
            // untouched.
            if (result && type == DatabaseType.MySql && "root".Equals(userName))
            {
                new KnightConfig().UpdateConfigDBUserName("MySQL", userName, password);
            }
            return result;
        }
        /// <summary>
        /// 获取本地备份信息列表
        /// </summary>
        public IList<TimingBackupInfo> GetLocalBackupList()
        {
            // Also not a WebMethod. It calls the filtered GetBackUpList overload with fixed
            // arguments and returns that list as an IList.
            return new KnightConfig().GetBackUpList(-1, 2, -1, 1);
        }
    }
}
