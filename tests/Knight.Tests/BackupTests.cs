using System;
using System.IO;
using System.Linq;
using Cysafen.Knight.Core.Database;
using Cysafen.Knight.Core.Files;
using Cysafen.Knight.Entity;
using Xunit;
using KConfig = Cysafen.Knight.Core.KnightConfig.KnightConfig;

namespace Knight.Tests
{
    /// <summary>
    /// 定时备份任务（数据库备份在 .ci/run 启动的 MariaDB 上）、文件夹备份与站点数据库配置文件。
    /// </summary>
    public class BackupTests : IDisposable
    {
        private static readonly string Cfg = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"), "KnightConfig.xml");
        private readonly string _saved = File.Exists(Cfg) ? File.ReadAllText(Cfg) : null;
        private readonly string _tmp = TestEnv.TempDir();

        public BackupTests()
        {
            File.Delete(Cfg);
            MysqlHelper.SetDBInfo(new MySqlDBInfo
            {
                Server = Environment.GetEnvironmentVariable("KNIGHT_MYSQL_HOST") ?? "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("KNIGHT_MYSQL_PORT") ?? "3306"),
                User = Environment.GetEnvironmentVariable("KNIGHT_MYSQL_USER") ?? "knight",
                Password = Environment.GetEnvironmentVariable("KNIGHT_MYSQL_PWD") ?? "knight"
            });
        }

        public void Dispose()
        {
            MySql.instance.ExecQuery("DROP DATABASE IF EXISTS kt_bk");
            if (_saved == null) File.Delete(Cfg); else File.WriteAllText(Cfg, _saved);
            Directory.Delete(_tmp, true);
        }

        [Fact]
        public void DueTasksAreBackedUpAndMarked()
        {
            string site = Path.Combine(_tmp, "site"), bak = Path.Combine(_tmp, "bak");
            Directory.CreateDirectory(site);
            File.WriteAllText(Path.Combine(site, "index.html"), "hi");
            Assert.True(MySql.instance.DataBaseCrt("kt_bk", 0, "", 0));
            Assert.True(MySql.instance.ExecQuery("CREATE TABLE kt_bk.t (id INT)") > -1);

            Assert.True(DataBackup.CreateTask(new DBBackupInfo { DbType = DatabaseType.MySql, DbName = "kt_bk", BakPath = bak, StartTime = DateTime.Now.AddMinutes(-1) }));
            Assert.True(new Backup().InsertBackup(new TimingBackupInfo { Name = "site", Type = 2, FromPath = site, ToPath = bak, StartTime = DateTime.Now.AddMinutes(-1), Cycle = 1 }));
            Assert.True(new Backup().InsertBackup(new TimingBackupInfo { Name = "later", Type = 2, FromPath = site, ToPath = bak, StartTime = DateTime.Now.AddDays(1) }));
            Assert.False(DataBackup.CreateTask(new DBBackupInfo { BakPath = bak }));

            Backup.time_Elapsed(null, null);
            string[] files = Directory.GetFiles(bak).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Matches(@"^kt_bk_\d{14}\.sql$", files[0]);
            Assert.Matches(@"^site_\d{14}\.zip$", files[1]);

            KConfig config = new KConfig();
            Assert.Equal(new[] { 2, 2, 1 }, config.GetBackUpList().Select(b => b.IsBackup).ToArray());
            Assert.Equal(new[] { 1 }, config.GetBackUpList(-1, 2, -1, 1).Select(b => b.Id).ToArray());
            Assert.True(config.GetSingleInfo(2)[0].StartTime > DateTime.Now);

            // 再次执行：一次性任务不再备份
            Backup.time_Elapsed(null, null);
            Assert.Equal(2, Directory.GetFiles(bak).Length);
        }

        [Fact]
        public void BackupListEdits()
        {
            KConfig config = new KConfig();
            Assert.True(new Backup().InsertBackup(new TimingBackupInfo { Name = "a", Type = 2, ToPath = _tmp, StartTime = DateTime.Now }));
            Assert.True(new Backup().InsertBackup(new TimingBackupInfo { Name = "b", Type = 2, ToPath = _tmp, StartTime = DateTime.Now }));
            Assert.True(config.UpdateBackupState(1));
            Assert.True(config.UpdateBackupIsBakup(2));
            TimingBackupInfo b = config.GetSingleInfo(2)[0];
            b.Name = "b2";
            Assert.True(config.UpdateBackupInfo(b));
            Assert.Equal(new[] { "a:1:1", "b2:0:2" }, config.GetBackUpList().Select(x => x.Name + ":" + x.State + ":" + x.IsBackup).ToArray());
            Assert.True(config.DeleteBackup(1));
            Assert.Equal("b2", config.GetBackUpList().Single().Name);

            // 不存在的编号
            Assert.False(config.DeleteBackup(9));
            Assert.False(config.UpdateBackupState(9));
            Assert.Empty(config.GetSingleInfo(9));
        }

        [Fact]
        public void FileBakAndSiteDbXml()
        {
            Assert.False(FileBak.fileBak("x", Path.Combine(_tmp, "missing"), _tmp));
            string old = SqlHelper.cfgPath;
            SqlHelper.cfgPath = _tmp;
            try
            {
                Assert.True(xmlDoc.CreXmlDoc(DatabaseType.MySql, "site_db", "u", "p"));
                System.Xml.XmlElement db = new System.Xml.XmlDocument { InnerXml = File.ReadAllText(Path.Combine(_tmp, "site_db.xml")) }.DocumentElement;
                Assert.Equal("MySql site_db u p " + MysqlHelper.GetDBInfo.Port, string.Join(" ", db["DbType"].InnerText, db["DbName"].InnerText, db["DbUser"].InnerText, db["DbPwd"].InnerText, db["Port"].InnerText));
            }
            finally
            {
                SqlHelper.cfgPath = old;
            }
        }
    }
}
