/*
 * Tests InService's PHP and Zend jobs for Apache against a server tree in the test folder. The
 * constructor writes conf\httpd.conf, points KnightConfig's Apache path at the folder (WebTests
 * restores that file later) and writes a php.ini with [PHP] and [Zend] sections. The jobs find
 * php.ini through the PHP root that PhpSupport records, so tests call PhpSupport before reading or
 * changing settings. Ini reads the file back with its line endings normalized. The last test
 * covers UnZip on nested entries, a repeated extraction and a missing archive.
 */
using System.IO;
using System.IO.Compression;
using Cysafen.Knight.Entity;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// InService 的 PHP、Zend 作业（Apache 所载 PHP 目录下 php.ini 的编辑），以及 Zip 解压。
    /// </summary>
    public class PhpTests : WebTests
    {
        private const WebSvrType Apache = WebSvrType.Apache;

        public PhpTests()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "conf"));
            File.WriteAllText(Path.Combine(Dir, "conf", "httpd.conf"), "Listen 80\n");
            // Points the core's Apache path at Dir, where httpd.conf was just written.
            new Cysafen.Knight.Core.KnightConfig.KnightConfig().EditEnvironmentConfig("Apache", "path", Dir);
            // upload_max_filesize and php_gd2 start commented out and php_mysql enabled. The Zend
            // line names a versioned folder that ZendPath and ZendVer read.
            File.WriteAllText(Path.Combine(Dir, "php.ini"), "[PHP]\r\nfile_uploads = On\r\n;upload_max_filesize = 2M\r\n;extension=php_gd2.dll\r\nextension=php_mysql.dll\r\n"
                + "[Zend]\r\nzend_extension_ts=\"C:\\Zend\\ZendOptimizer-3.3.3\\lib\\ZendExtensionManager.dll\"\r\n");
        }

        /// <summary>
        /// Turns CRLF into LF so assertions can match on \n alone.
        /// </summary>
        private string Ini { get { return Read("php.ini").Replace("\r\n", "\n"); } }

        [Fact]
        public void UploadSizeAndFileUpload()
        {
            // 没有 PHP 时，读写 php.ini 的作业给出失败值
            Assert.False(Svc.PhpFileUploadSetting(Apache, true));
            Assert.True(Svc.PhpSupport(Apache, Dir));
            Assert.Equal(Dir, Svc.PhpRootPath(Apache));
            // PhpSupport adds a LoadModule line pointing at php5apache2_2.dll in the PHP folder.
            Assert.Contains("LoadModule php5_module \"" + Dir + "/php5apache2_2.dll\"", Read("conf", "httpd.conf"));

            // A commented-out upload_max_filesize reads as empty. Setting 20 writes an uncommented
            // line with the M suffix.
            Assert.Equal("", Svc.PhpUploadMaxSize(Apache));
            Assert.True(Svc.PhpUploadMaxSizeSetting(Apache, 20));
            Assert.Contains("\nupload_max_filesize = 20M\n", Ini);
            Assert.Equal("20M", Svc.PhpUploadMaxSize(Apache));
            Assert.True(Svc.PhpFileCanUpload(Apache));
            Assert.True(Svc.PhpFileUploadSetting(Apache, false));
            Assert.Contains("\nfile_uploads = Off\n", Ini);
            Assert.False(Svc.PhpFileCanUpload(Apache));
        }

        [Fact]
        public void ExtendSettingAndZend()
        {
            Assert.False(Svc.ZendExist(Apache));
            Assert.True(Svc.PhpSupport(Apache, Dir));
            // Enabling uncomments an existing line and disabling comments one out. Enabling a
            // missing extension appends it, while disabling a missing one writes nothing.
            Assert.True(Svc.PhpExtend(Apache, true, PhpExtend.php_gd2));
            Assert.True(Svc.PhpExtend(Apache, false, PhpExtend.php_mysql));
            Assert.True(Svc.PhpExtend(Apache, true, PhpExtend.php_curl));
            Assert.True(Svc.PhpExtend(Apache, false, PhpExtend.php_zip));
            Assert.Contains("\nextension=php_gd2.dll\n;extension=php_mysql.dll\n", Ini);
            Assert.Contains("\nextension=php_curl.dll\n", Ini);
            Assert.DoesNotContain("php_zip", Ini);

            Assert.True(Svc.ZendExist(Apache));
            // The path is the zend_extension_ts folder without lib and the file name; the version,
            // here 3.3.3, comes from the ZendOptimizer-3.3.3 folder.
            Assert.Equal(@"C:\Zend\ZendOptimizer-3.3.3", Svc.ZendPath(Apache));
            Assert.Equal("3.3.3", Svc.ZendVer(Apache));
            // A commented-out zend_extension_ts line counts as no Zend, and ZendVer then gives an
            // empty string.
            File.WriteAllText(Path.Combine(Dir, "php.ini"), ";zend_extension_ts=\"C:\\Zend\\ZendExtensionManager.dll\"\r\n");
            Assert.False(Svc.ZendExist(Apache));
            Assert.Equal("", Svc.ZendVer(Apache));
        }

        [Fact]
        public void UnZip()
        {
            string zip = Path.Combine(Dir, "a.zip"), target = Path.Combine(Dir, "out");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(Path.Combine(Dir, "php.ini"), "php.ini");
                archive.CreateEntryFromFile(Path.Combine(Dir, "php.ini"), "etc/php.ini");
            }
            Assert.True(Svc.UnZip(zip, target));
            // A second extraction over the existing files still succeeds.
            Assert.True(Svc.UnZip(zip, target));
            Assert.Equal(Read("php.ini"), Read("out", "etc", "php.ini"));
            Assert.True(File.Exists(Path.Combine(target, "php.ini")));
            // A missing archive gives false rather than an exception.
            Assert.False(Svc.UnZip(Path.Combine(Dir, "missing.zip"), target));
        }
    }
}
