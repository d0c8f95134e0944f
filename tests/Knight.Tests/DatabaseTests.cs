using System;
using System.IO;
using Cysafen.Knight.Core.Database;
using Cysafen.Knight.Entity;
using Microsoft.Win32;
using Xunit;
using KConfig = Cysafen.Knight.Core.KnightConfig.KnightConfig;

namespace Knight.Tests
{
    /// <summary>
    /// MySQL（MariaDB，.ci/run 启动并建好账号）与 SQL Server 的设置部分。连接配置取环境变量
    /// KNIGHT_MYSQL_HOST/PORT/USER/PWD，默认值与 .ci/run 建的账号一致。
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private static readonly string Cfg = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"), "KnightConfig.xml");
        private readonly string _saved = File.Exists(Cfg) ? File.ReadAllText(Cfg) : null;
        private readonly string _tmp = TestEnv.TempDir();
        private readonly DataBaseController _my = DataBaseController.GetInstance(DatabaseType.MySql);

        private static string Env(string name, string def) { return Environment.GetEnvironmentVariable(name) ?? def; }

        private static readonly MySqlDBInfo Account = new MySqlDBInfo
        {
            Server = Env("KNIGHT_MYSQL_HOST", "127.0.0.1"), Port = int.Parse(Env("KNIGHT_MYSQL_PORT", "3306")),
            User = Env("KNIGHT_MYSQL_USER", "knight"), Password = Env("KNIGHT_MYSQL_PWD", "knight")
        };

        public DatabaseTests()
        {
            Assert.True(MysqlHelper.SetDBInfo(Account));
        }

        public void Dispose()
        {
            MysqlHelper.SetDBInfo(Account);
            foreach (string db in new[] { "kt_a", "kt_b", "kt_c", "kt_bak", "kt_site" }) _my.ExecQuery("DROP DATABASE IF EXISTS " + db);
            _my.ExecQuery("DROP USER IF EXISTS kt_user, kt_site_user; DROP PROCEDURE IF EXISTS mysql.knight_backup; DROP PROCEDURE IF EXISTS mysql.knight_restore");
            if (_saved == null) File.Delete(Cfg); else File.WriteAllText(Cfg, _saved);
            Directory.Delete(_tmp, true);
        }

        [Fact]
        public void MySqlSettingsAndLogin()
        {
            Assert.Equal(Account.Port, MysqlHelper.GetDBInfo.Port);
            Assert.True(MySql.instance.MySqlLogin());
            Assert.True(DataBaseUtility.ChkMYSvrIsRun());
            Assert.StartsWith("10.", MySqlManager.Instance.GetVersion());
            // MySqlConfig 保存配置后 GetDBStr 有值；密码错时登录失败
            Assert.True(new KConfig().UpdateConfigDBUserName("MySQL", Account.User, "wrong"));
            Assert.Contains("Password=wrong", new KConfig().GetDBStr());
            Assert.False(MySql.instance.MySqlLogin());
            Assert.True(MysqlHelper.ResetPWD(Account.Password));
            Assert.True(MySql.instance.MySqlLogin());
        }

        [Fact]
        public void MySqlDatabaseJobs()
        {
            string sql = Path.Combine(_tmp, "init.sql");
            File.WriteAllText(sql, "CREATE TABLE t (id INT, s VARCHAR(20)); INSERT INTO t VALUES (1, 'one'), (2, 'two');");
            Assert.True(_my.DataBaseCrt("kt_a", 10, "", 5));
            Assert.True(_my.DataBaseCrt("kt_b", 10, "", 5));
            Assert.True(_my.DataBaseExists("kt_a"));
            Assert.Equal(2, MySql.instance.ExecSqlStr(sql, "kt_a"));
            Assert.Equal(new[] { "t" }, MySqlManager.Instance.getTableList("kt_a").ToArray());
            Assert.True(_my.ExecQuery("UPDATE kt_a.t SET s = 'uno' WHERE id = 1") > -1);
            Assert.Equal("uno", _my.DoExecSql("SELECT s FROM kt_a.t ORDER BY id").Tables[0].Rows[0][0]);
            Assert.Contains(_my.Databases().Tables[0].Select(), r => (string)r[0] == "kt_b");
            Assert.True(_my.DataBaseZip("kt_a"));

            // 备份、删除、恢复；reName 时旧备份改名保留
            string bak = Path.Combine(_tmp, "bak", "kt_a");
            Assert.True(_my.DataBaseBak("kt_a", bak, false));
            Assert.True(_my.DataBaseBak("kt_a", bak, true));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_tmp, "bak")).Length);
            Assert.True(_my.DataBaseDel("kt_a"));
            Assert.False(_my.DataBaseExists("kt_a"));
            Assert.True(_my.DataBaseRecover("kt_a", bak));
            Assert.Equal(2L, Convert.ToInt64(_my.DoExecSql("SELECT COUNT(*) FROM kt_a.t").Tables[0].Rows[0][0]));

            // 附加：备份文件建成新库；改名：表移到新库
            Assert.True(_my.AttachDatabase(bak + ".sql", "kt_c"));
            Assert.True(_my.DataBaseEdt("kt_bak", "kt_c", 0, "", 0));
            Assert.False(_my.DataBaseExists("kt_c"));
            Assert.Equal(new[] { "t" }, MySqlManager.Instance.getTableList("kt_bak").ToArray());

            string data = DataBaseController.GetDbPath(DatabaseType.MySql);
            Assert.Equal(MySqlManager.Instance.getDbPath(), data);
            Assert.True(MySqlManager.Instance.GetDirectoryLength(Path.Combine(data, "kt_a")) > 0);
        }

        [Fact]
        public void MySqlUsersAndPasswords()
        {
            Assert.True(_my.DataBaseCrt("kt_b", 0, "", 0));
            Assert.True(_my.DataBaseUserCrt("kt_user", "pw'1", "kt_b"));
            Assert.True(MySql.instance.ExistUser("kt_user"));
            Assert.False(MySql.instance.ExistUser("kt_nobody"));
            Assert.Equal(new[] { "kt_user" }, MySqlManager.Instance.GetDbUser("kt_b").ToArray());
            Assert.True(_my.ModifyDBPassword("kt_user", "pw2"));
            Assert.False(_my.ModifyDBPassword("kt_nobody", "pw2"));

            MysqlHelper.SetDBInfo(new MySqlDBInfo { Server = Account.Server, Port = Account.Port, User = "kt_user", Password = "pw2" });
            Assert.True(MySql.instance.MySqlLogin());
            MysqlHelper.SetDBInfo(Account);

            // MySQLPwdReSet：改连接配置中账号的密码，配置随之更新；再改回
            try
            {
                Assert.True(MySqlManager.Instance.ResetPassword("knight-2"));
                Assert.Equal("knight-2", MysqlHelper.GetDBInfo.Password);
                Assert.True(MySql.instance.MySqlLogin());
            }
            finally
            {
                Assert.True(MySqlManager.Instance.ResetPassword(Account.Password));
            }
        }

        [Fact]
        public void MySqlIniDbProcedures()
        {
            Assert.True(MysqlHelper.IniDb());
            Assert.True(_my.DataBaseCrt("kt_a", 0, "", 0));
            Assert.True(_my.ExecQuery("CREATE TABLE kt_a.t (id INT); INSERT INTO kt_a.t VALUES (7)") > -1);
            Assert.True(_my.ExecQuery("CALL mysql.knight_backup('kt_a', 'kt_bak')") > -1);
            Assert.True(_my.ExecQuery("DELETE FROM kt_a.t") > -1);
            Assert.True(_my.ExecQuery("CALL mysql.knight_restore('kt_bak', 'kt_a')") > -1);
            Assert.Equal(7, Convert.ToInt32(_my.DoExecSql("SELECT id FROM kt_a.t").Tables[0].Rows[0][0]));
        }

        [Fact]
        public void MySqlErrorPaths()
        {
            Assert.Equal(-1, _my.ExecQuery("UPDAT nothing"));
            Assert.Null(_my.DoExecSql("SELECT * FROM kt_missing.t"));
            Assert.False(_my.DataBaseDel("kt_missing"));
            Assert.False(_my.DataBaseRecover("kt_a", Path.Combine(_tmp, "none")));
            Assert.Equal(-1, MySql.instance.ExecSqlStr(Path.Combine(_tmp, "none.sql"), "kt_a"));
            Assert.Empty(MySqlManager.Instance.getTableList("kt_missing"));
        }

        [Fact]
        public void MySqlServerInstall()
        {
            string root = TestEnv.TempDir();
            File.WriteAllText(Path.Combine(root, "my.ini"), "[client]\r\nport=3306\r\n[mysqld]\r\nport=3306\r\n");
            using (RegistryKey services = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services"))
            {
                Assert.False(DataBaseUtility.ChkMYSQLSvrExists());
                using (RegistryKey key = services.CreateSubKey("MySQL"))
                    key.SetValue("ImagePath", "\"" + Path.Combine(root, "bin", "mysqld.exe") + "\" --defaults-file=\"" + Path.Combine(root, "my.ini") + "\" MySQL");
                try
                {
                    Assert.True(DataBaseUtility.ChkMYSQLSvrExists());
                    Assert.Equal(root, MySqlManager.Instance.GetRootPath());
                    Assert.True(MySqlManager.Instance.ResetListenPort(3307));
                    Assert.Equal(3307, MySqlManager.Instance.ResetListenPort());
                    Assert.Equal(2, File.ReadAllText(Path.Combine(root, "my.ini")).Split(new[] { "port=3307" }, StringSplitOptions.None).Length - 1);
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
            Assert.False(MsSql.AutoDbCrt(DatabaseType.MySql, "site1", "kt_site", "kt_site_user", ""));
            Assert.True(MsSql.AutoDbCrt(DatabaseType.MySql, "site1", "kt_site", "kt_site_user", "pw"));
            Assert.True(MsSql.GetDbInfo(DatabaseType.MySql, "site1"));
            Assert.False(MsSql.GetDbInfo(DatabaseType.MySql, "site2"));
            Assert.False(MsSql.AutoDbCrt(DatabaseType.MySql, "site2", "kt_site", "kt_site_user", "pw"));
        }

        [Fact]
        public void MsSqlSettingsConfigAndNoServer()
        {
            Assert.True(SqlHelper.SetDBInfo(new MsSqlDBInfo { Server = "127.0.0.1", Port = 1, User = "sa", Password = "p" }));
            MsSqlDBInfo info = SqlHelper.GetDBInfo;
            Assert.Equal(new object[] { "127.0.0.1", 1, "sa", "p" }, new object[] { info.Server, info.Port, info.User, info.Password });
            Assert.Equal(Account.User, MysqlHelper.GetDBInfo.User);
            Assert.False(SqlConn.ConnSql());
            Assert.False(DataBaseController.GetInstance(DatabaseType.MsSql).DataBaseExists("master"));

            string old = SqlHelper.cfgPath;
            SqlHelper.cfgPath = _tmp;
            try
            {
                File.WriteAllText(Path.Combine(_tmp, "MyConfig.xml"), "<MyConfig><DbPath>D:\\Data</DbPath></MyConfig>");
                Assert.Equal("D:\\Data", SqlHelper.getAppSetting("DbPath"));
                Assert.Equal("", SqlHelper.getAppSetting("Missing"));
            }
            finally
            {
                SqlHelper.cfgPath = old;
            }
        }
    }
}
