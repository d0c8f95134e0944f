/*
 * Tests the database methods of InService and DbService against a live MySQL server, reached
 * through environment variables with local defaults, and the SQL Server settings with no server
 * present. Every test starts with DbService pointed at the shared Account. Dispose reconnects
 * MysqlHelper with that account and drops the fixed-name kt_ databases, users and procedures that
 * any test may create. It then restores KnightConfig.xml and removes the temp folder. Because
 * cleanup works by fixed names, tests reuse names such as kt_a and kt_bak and leave the teardown
 * to Dispose.
 */
using System;
using System.IO;
using Cysafen.Knight.Core.Database;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Microsoft.Win32;
using Xunit;
using KConfig = Cysafen.Knight.Core.KnightConfig.KnightConfig;

namespace Knight.Tests
{
    /// <summary>
    /// InService/DbService 的数据库方法：MySQL（MariaDB，.ci/run 启动并建好账号；连接取环境变量
    /// KNIGHT_MYSQL_HOST/PORT/USER/PWD）与 SQL Server 的设置部分。
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The KnightConfig.xml file in the base directory's Config folder. FtpTests also saves and
        /// restores it through this field.
        /// </summary>
        internal static readonly string Cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "KnightConfig.xml");
        /// <summary>
        /// Read when the test instance is built, so Dispose can write the original content back, or
        /// delete the file if there was none.
        /// </summary>
        private readonly string _saved = File.Exists(Cfg) ? File.ReadAllText(Cfg) : null;
        private readonly string _tmp = TestEnv.TempDir();
        private readonly InService _in = new InService();
        private readonly DbService _db = new DbService();
        private const DatabaseType My = DatabaseType.MySql;

        private static string Env(string name, string def) { return Environment.GetEnvironmentVariable(name) ?? def; }

        /// <summary>
        /// int.Parse throws if KNIGHT_MYSQL_PORT holds a non-number, which fails the whole class
        /// when the type is initialised.
        /// </summary>
        internal static readonly MySqlDBInfo Account = new MySqlDBInfo
        {
            Server = Env("KNIGHT_MYSQL_HOST", "127.0.0.1"), Port = int.Parse(Env("KNIGHT_MYSQL_PORT", "3306")),
            User = Env("KNIGHT_MYSQL_USER", "knight"), Password = Env("KNIGHT_MYSQL_PWD", "knight")
        };

        public DatabaseTests()
        {
            // Reset for every instance because MySqlConfig, SetMySqlConnectionStr and
            // MySQLPwdReSet in the tests change the stored connection.
            _db.SetMySqlConnectionStr(Account);
        }

        public void Dispose()
        {
            // Reconnects with the known account first, so cleanup still runs if a test left a
            // wrong password or another user in effect.
            MysqlHelper.SetDBInfo(Account);
            // IF EXISTS keeps the drops harmless when a test never created that object.
            foreach (string db in new[] { "kt_a", "kt_b", "kt_c", "kt_bak", "kt_site" }) _in.ExecNonQuery(My, "DROP DATABASE IF EXISTS " + db);
            _in.ExecNonQuery(My, "DROP USER IF EXISTS kt_user, kt_site_user; DROP PROCEDURE IF EXISTS mysql.knight_backup; DROP PROCEDURE IF EXISTS mysql.knight_restore");
            if (_saved == null) File.Delete(Cfg); else File.WriteAllText(Cfg, _saved);
            Directory.Delete(_tmp, true);
        }

        [Fact]
        public void MySqlSettingsAndLogin()
        {
            Assert.True(_in.MySqlLogin());
            Assert.True(_in.MySQLState());
            Assert.StartsWith("10.", _in.MySqlVer());
            // MySqlConfig 保存配置；密码错时登录失败
            Assert.True(_in.MySqlConfig(Account.Server, Account.User, "wrong", Account.Port, "local"));
            Assert.True(_in.MySQLConfigureExist());
            Assert.False(_in.MySqlLogin());
            Assert.True(_in.ReSetMySQLPwd(Account.Password));
            Assert.True(_in.MySqlLogin());
        }

        [Fact]
        public void MySqlDatabaseJobs()
        {
            string sql = Path.Combine(_tmp, "init.sql");
            File.WriteAllText(sql, "CREATE TABLE t (id INT, s VARCHAR(20)); INSERT INTO t VALUES (1, 'one'), (2, 'two');");
            Assert.True(_in.DataBaseCrt(My, "kt_a", 10, "", 5));
            Assert.True(_in.DataBaseExists(My, "kt_a"));
            Assert.True(_in.ExecSqlFile(My, "kt_a", sql));
            Assert.True(_in.ExecNonQuery(My, "UPDATE kt_a.t SET s = 'uno' WHERE id = 1"));
            Assert.Equal("uno", _in.ExecDataSet(My, "SELECT s FROM kt_a.t ORDER BY id").Tables[0].Rows[0][0]);
            Assert.Contains(_in.Databases(My).Tables[0].Select(), r => (string)r[0] == "kt_a");
            Assert.True(_in.DataBaseZip(My, "kt_a"));

            // 备份、删除、恢复；reName 时旧备份改名保留
            string bak = Path.Combine(_tmp, "bak", "kt_a");
            // Two backups to the same base path leave two files in the bak folder: the renamed
            // earlier backup and the new one.
            Assert.True(_in.DataBaseBak(My, "kt_a", bak, false));
            Assert.True(_in.DataBaseBak(My, "kt_a", bak, true));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_tmp, "bak")).Length);
            Assert.True(_in.DataBaseDel(My, "kt_a"));
            Assert.False(_in.DataBaseExists(My, "kt_a"));
            // Recovery reads from the same base path the backup wrote. Two rows again show that
            // the data inserted by init.sql came back.
            Assert.True(_in.DataBaseRecover(My, "kt_a", bak));
            // The value is converted to Int64 so the comparison holds whatever numeric type the
            // driver returns for COUNT(*).
            Assert.Equal(2L, Convert.ToInt64(_in.ExecDataSet(My, "SELECT COUNT(*) FROM kt_a.t").Tables[0].Rows[0][0]));

            // 附加：备份文件建成新库；改名：表移到新库
            Assert.True(_in.DataBaseAttach(My, bak + ".sql", "kt_c"));
            // Renames kt_c to kt_bak by moving its tables. Afterwards kt_c no longer exists and
            // kt_bak holds only table t.
            Assert.True(_db.DataBaseEdt(My, "kt_bak", "kt_c", 0, "", 0));
            Assert.False(_in.DataBaseExists(My, "kt_c"));
            Assert.Equal(new[] { "t" }, _db.getTableList("kt_bak").ToArray());

            string data = _in.DataBasePath(My);
            // DataBasePath and getDbPath must give the same folder, and the recovered kt_a folder
            // inside it must not be empty.
            Assert.Equal(_db.getDbPath(), data);
            Assert.True(_db.GetDirectoryLength(Path.Combine(data, "kt_a")) > 0);
        }

        [Fact]
        public void MySqlUsersAndPasswords()
        {
            Assert.True(_in.DataBaseCrt(My, "kt_b", 0, "", 0));
            // The password contains a single quote, which checks that user creation handles
            // quoting in the password.
            Assert.True(_in.DataBaseUserCrt(My, "kt_user", "pw'1", "kt_b"));
            Assert.True(_db.ExistMysqlUser("kt_user"));
            Assert.False(_db.ExistMysqlUser("kt_nobody"));
            // An empty name must report false rather than match any user row.
            Assert.False(_db.ExistMysqlUser(""));
            Assert.Equal(new[] { "kt_user" }, _db.GetDbUser("kt_b").ToArray());
            Assert.True(_db.ModifyDBPassword(My, "kt_user", "pw2"));
            Assert.False(_db.ModifyDBPassword(My, "kt_nobody", "pw2"));
            // Logs in as the new user with its changed password, then switches back to Account for
            // the rest of the test and for Dispose.
            _db.SetMySqlConnectionStr(new MySqlDBInfo { Server = Account.Server, Port = Account.Port, User = "kt_user", Password = "pw2" });
            Assert.True(_in.MySqlLogin());
            _db.SetMySqlConnectionStr(Account);

            // 改账号的密码，连接配置随之更新；再改回
            try
            {
                // Changes the password of the shared account itself on the server. The finally
                // block sets it back even if an assertion fails, or every later test would connect
                // with a stale password.
                Assert.True(_in.MySQLPwdReSet("knight-2"));
                Assert.Equal("knight-2", _db.GetMySqlConnectionStr().Password);
                Assert.True(_in.MySqlLogin());
            }
            finally
            {
                Assert.True(_in.MySQLPwdReSet(Account.Password));
            }
        }

        [Fact]
        public void MySqlIniDbProceduresAndErrors()
        {
            // MysqlIniDb is expected to create mysql.knight_backup and mysql.knight_restore, which
            // the CALL statements below use.
            Assert.True(_db.MysqlIniDb());
            Assert.True(_in.DataBaseCrt(My, "kt_a", 0, "", 0));
            Assert.True(_in.ExecNonQuery(My, "CREATE TABLE kt_a.t (id INT); INSERT INTO kt_a.t VALUES (7)"));
            // Backup copies kt_a into kt_bak. After the row is deleted, restore copies it back, so
            // the value 7 is read again.
            Assert.True(_in.ExecNonQuery(My, "CALL mysql.knight_backup('kt_a', 'kt_bak')"));
            Assert.True(_in.ExecNonQuery(My, "DELETE FROM kt_a.t"));
            Assert.True(_in.ExecNonQuery(My, "CALL mysql.knight_restore('kt_bak', 'kt_a')"));
            Assert.Equal(7, Convert.ToInt32(_in.ExecDataSet(My, "SELECT id FROM kt_a.t").Tables[0].Rows[0][0]));

            // 错误的 SQL、不存在的库与文件
            Assert.False(_in.ExecNonQuery(My, "UPDAT nothing"));
            // A failing query gives null from ExecDataSet and false from the bool methods rather
            // than an exception.
            Assert.Null(_in.ExecDataSet(My, "SELECT * FROM kt_missing.t"));
            Assert.False(_in.DataBaseDel(My, "kt_missing"));
            Assert.False(_in.DataBaseRecover(My, "kt_a", Path.Combine(_tmp, "none")));
            Assert.False(_in.ExecSqlFile(My, "kt_a", Path.Combine(_tmp, "none.sql")));
            // A missing database gives an empty table list, not null.
            Assert.Empty(_db.getTableList("kt_missing"));
        }

        [Fact]
        public void MySqlServerInstall()
        {
            string root = TestEnv.TempDir();
            // A minimal my.ini with the same port in the client and server sections, so the port
            // change can be checked in both sections.
            File.WriteAllText(Path.Combine(root, "my.ini"), "[client]\r\nport=3306\r\n[mysqld]\r\nport=3306\r\n");
            // Creates real keys under the machine's services registry key, so the test needs
            // rights to write there.
            using (RegistryKey services = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services"))
            {
                // Checked before the MySQL key is added, so the later true comes only from the key
                // this test writes.
                Assert.False(_in.MySQLExist());
                using (RegistryKey key = services.CreateSubKey("MySQL"))
                    key.SetValue("ImagePath", "\"" + Path.Combine(root, "bin", "mysqld.exe") + "\" --defaults-file=\"" + Path.Combine(root, "my.ini") + "\" MySQL");
                try
                {
                    Assert.True(_in.MySQLExist());
                    Assert.Equal(root, _in.MySqlPath());
                    // Setting 3307 must rewrite every port=3306 line in my.ini, and
                    // MySqlListenPort reads the new value back from it.
                    Assert.True(_in.MySqlListenPortSetting(3307));
                    Assert.Equal(3307, _in.MySqlListenPort());
                    Assert.DoesNotContain("port=3306", File.ReadAllText(Path.Combine(root, "my.ini")));
                }
                finally
                {
                    services.DeleteSubKeyTree("MySQL");
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void SiteDatabaseAutoCreate()
        {
            // An empty password makes AutoDbCrt fail. The second call creates the database and
            // user and links them to site1. Reusing the same names for site2 then fails.
            Assert.False(_db.AutoDbCrt(My, "site1", "kt_site", "kt_site_user", ""));
            Assert.True(_db.AutoDbCrt(My, "site1", "kt_site", "kt_site_user", "pw"));
            Assert.True(_db.GetDbInfo(My, "site1"));
            Assert.False(_db.GetDbInfo(My, "site2"));
            Assert.False(_db.AutoDbCrt(My, "site2", "kt_site", "kt_site_user", "pw"));
        }

        [Fact]
        public void MsSqlSettingsConfigAndNoServer()
        {
            // Port 1 on loopback has no SQL Server listening, so every SQL Server call below takes
            // its failure path.
            _db.SetMsSqlConnectionStr(new MsSqlDBInfo { Server = "127.0.0.1", Port = 1, User = "sa", Password = "p" });
            MsSqlDBInfo info = _db.GetMsSqlConnectionStr();
            Assert.Equal(new object[] { "127.0.0.1", 1, "sa", "p" }, new object[] { info.Server, info.Port, info.User, info.Password });
            // Setting the SQL Server connection must leave the stored MySQL settings untouched.
            Assert.Equal(Account.User, _db.GetMySqlConnectionStr().User);
            Assert.False(_db.GetSqlConn());
            // root 的密码在 SQL Server 上改不成：MySQL 的连接配置不变
            Assert.False(_db.ModifyDBPassword(DatabaseType.MsSql, "root", "p2"));
            Assert.Equal(Account.Password, _db.GetMySqlConnectionStr().Password);
            Assert.False(_in.DataBaseExists(DatabaseType.MsSql, "master"));
            Assert.Null(_db.GetDataTable("master", "SELECT 1"));
            Assert.False(_in.MsSQLExist() || _in.MsSQLState());

            string old = _db.GetConfigPath();
            // cfgPath is a static folder that GetMyConfigNodeText reads from. It points at the
            // temp folder here and is restored in finally, so other tests see the real setting.
            SqlHelper.cfgPath = _tmp;
            try
            {
                File.WriteAllText(Path.Combine(_tmp, "MyConfig.xml"), "<MyConfig><DbPath>D:\\Data</DbPath></MyConfig>");
                Assert.Equal("D:\\Data", _db.GetMyConfigNodeText("DbPath"));
                // A missing node gives an empty string, not null.
                Assert.Equal("", _db.GetMyConfigNodeText("Missing"));
            }
            finally
            {
                SqlHelper.cfgPath = old;
            }
        }
    }
}
