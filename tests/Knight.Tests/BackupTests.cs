/*
 * Tests DbService's scheduled backups, backup list edits, folder backup and per-site database XML
 * against the MariaDB reached through DatabaseTests.Account. Each test starts with the Cfg file
 * deleted and a fresh temp folder. Dispose restores the saved Cfg, drops kt_bk and removes the
 * temp folder.
 */
using System;
using System.IO;
using System.Linq;
using Cysafen.Knight.Core.Database;
using Cysafen.Knight.Entity;
using Cysafen.Knight.InnerService;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// DbService 的备份方法：定时备份任务（数据库备份在 .ci/run 启动的 MariaDB 上）、文件夹备份与站点数据库配置文件。
    /// </summary>
    public class BackupTests : IDisposable
    {
        private static readonly string Cfg = DatabaseTests.Cfg;
        /// <summary>
        /// This is read during field initialization, before the constructor deletes Cfg, so Dispose
        /// can put back the user's file or delete one that a test created.
        /// </summary>
        private readonly string _saved = File.Exists(Cfg) ? File.ReadAllText(Cfg) : null;
        private readonly string _tmp = TestEnv.TempDir();
        private readonly DbService _db = new DbService();

        public BackupTests()
        {
            // The ids asserted below, such as 1 and 2, assume each test starts without this file.
            File.Delete(Cfg);
            _db.SetMySqlConnectionStr(DatabaseTests.Account);
        }

        public void Dispose()
        {
            // The database is dropped here rather than in the test, so a failing assert leaves no
            // kt_bk behind.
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

            // Both due tasks started a minute ago while "later" starts tomorrow. A database task
            // with no name must be refused.
            Assert.True(_db.CreateTask(new DBBackupInfo { DbType = DatabaseType.MySql, DbName = "kt_bk", BakPath = bak, StartTime = DateTime.Now.AddMinutes(-1) }));
            Assert.True(_db.InsertBackInfo(new TimingBackupInfo { Name = "site", Type = 2, FromPath = site, ToPath = bak, StartTime = DateTime.Now.AddMinutes(-1), Cycle = 1 }));
            Assert.True(_db.InsertBackInfo(new TimingBackupInfo { Name = "later", Type = 2, FromPath = site, ToPath = bak, StartTime = DateTime.Now.AddDays(1) }));
            Assert.False(_db.CreateTask(new DBBackupInfo { BakPath = bak }));

            _db.ExecBackup();
            string[] files = Directory.GetFiles(bak).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Matches(@"^kt_bk_\d{14}\.sql$", files[0]);
            // Sorting by name puts kt_bk_ before site_, so files[0] is the database dump and
            // files[1] the folder zip, each stamped with 14 digits.
            Assert.Matches(@"^site_\d{14}\.zip$", files[1]);
            // The two due tasks end with IsBackup 2, while the one not yet due keeps 1.
            Assert.Equal(new[] { 2, 2, 1 }, _db.GetBackupList().Select(b => b.IsBackup).ToArray());
            Assert.Equal(new[] { 1 }, _db.GetLocalBackupList().Select(b => b.Id).ToArray());
            Assert.True(_db.GetBackupInfo(2)[0].StartTime > DateTime.Now);

            // 再次执行：一次性任务不再备份
            _db.ExecBackup();
            Assert.Equal(2, Directory.GetFiles(bak).Length);
        }

        [Fact]
        public void BackupListEdits()
        {
            Assert.True(_db.InsertBackInfo(new TimingBackupInfo { Name = "a", Type = 2, ToPath = _tmp, StartTime = DateTime.Now }));
            Assert.True(_db.InsertBackInfo(new TimingBackupInfo { Name = "b", Type = 2, ToPath = _tmp, StartTime = DateTime.Now }));
            Assert.True(_db.UpdateBackupState(1));
            Assert.True(_db.UpdateBackupIsBakup(2));
            TimingBackupInfo b = _db.GetBackupInfo(2)[0];
            b.Name = "b2";
            Assert.True(_db.UpdateBackupModel(b));
            // Each entry reads as Name:State:IsBackup. UpdateBackupState(1) sets a's State to 1,
            // UpdateBackupIsBakup(2) sets b's IsBackup to 2, and UpdateBackupModel saves the
            // rename to b2.
            Assert.Equal(new[] { "a:1:1", "b2:0:2" }, _db.GetBackupList().Select(x => x.Name + ":" + x.State + ":" + x.IsBackup).ToArray());
            Assert.True(_db.DeleteBackup(1));
            Assert.Equal("b2", _db.GetBackupList().Single().Name);

            // 不存在的编号
            Assert.False(_db.DeleteBackup(9));
            Assert.False(_db.UpdateBackupState(9));
            Assert.Empty(_db.GetBackupInfo(9));
        }

        [Fact]
        public void FileBakAndSiteDbXml()
        {
            Assert.False(_db.fileBak("x", Path.Combine(_tmp, "missing"), _tmp));
            string old = SqlHelper.cfgPath;
            // cfgPath is a static setting, so it points at the temp folder only inside this block
            // and is restored in finally.
            SqlHelper.cfgPath = _tmp;
            try
            {
                Assert.True(_db.CreXmlDoc(DatabaseType.MySql, "site_db", "u", "p"));
                System.Xml.XmlElement db = new System.Xml.XmlDocument { InnerXml = File.ReadAllText(Path.Combine(_tmp, "site_db.xml")) }.DocumentElement;
                // The XML must hold the type, name, user and password, followed by the port that
                // MysqlHelper.GetDBInfo reports.
                Assert.Equal("MySql site_db u p " + MysqlHelper.GetDBInfo.Port, string.Join(" ", db["DbType"].InnerText, db["DbName"].InnerText, db["DbUser"].InnerText, db["DbPwd"].InnerText, db["Port"].InnerText));
            }
            finally
            {
                SqlHelper.cfgPath = old;
            }
        }
    }
}
