using System;
using System.IO;
using System.IO.Compression;
using Cysafen.Knight.Core.Compress;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// PhpManager 对 php.ini 的编辑，以及 FileZip 的解压。
    /// </summary>
    public class PhpTests : IDisposable
    {
        private readonly string _dir = TestEnv.TempDir();
        private readonly string _ini;

        public PhpTests()
        {
            _ini = Path.Combine(_dir, "php.ini");
            File.WriteAllText(_ini, "[PHP]\r\nfile_uploads = On\r\n;upload_max_filesize = 2M\r\n;extension=php_gd2.dll\r\nextension=php_mysql.dll\r\n"
                + "[Zend]\r\nzend_extension_ts=\"C:\\Zend\\ZendOptimizer-3.3.3\\lib\\ZendExtensionManager.dll\"\r\n");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Ini { get { return File.ReadAllText(_ini).Replace("\r\n", "\n"); } }

        [Fact]
        public void UploadSizeAndFileUpload()
        {
            PhpManager php = new PhpManager(_dir);
            Assert.Equal("", php.GetMaxUploadFileSize());
            Assert.True(php.SetMaxUploadFileSize(20));
            Assert.Contains("\nupload_max_filesize = 20M\n", Ini);
            Assert.Equal("20M", php.GetMaxUploadFileSize());
            Assert.True(php.FileUpload());
            Assert.True(php.FileUpload(false));
            Assert.Contains("\nfile_uploads = Off\n", Ini);
            Assert.False(php.FileUpload());
            Assert.False(new PhpManager(Path.Combine(_dir, "none")).FileUpload(true));
        }

        [Fact]
        public void ExtendSetting()
        {
            PhpManager php = new PhpManager(_dir);
            Assert.True(php.PhpExtendSetting(PhpExtend.php_gd2, true));
            Assert.True(php.PhpExtendSetting(PhpExtend.php_mysql, false));
            Assert.True(php.PhpExtendSetting(PhpExtend.php_curl, true));
            Assert.True(php.PhpExtendSetting(PhpExtend.php_zip, false));
            Assert.Contains("\nextension=php_gd2.dll\n;extension=php_mysql.dll\n", Ini);
            Assert.EndsWith("\nextension=php_curl.dll\n", Ini);
            Assert.DoesNotContain("php_zip", Ini);
        }

        [Fact]
        public void Zend()
        {
            PhpManager php = new PhpManager(_dir);
            Assert.True(php.ZendExist());
            Assert.Equal(@"C:\Zend\ZendOptimizer-3.3.3", php.ZendPath());
            Assert.Equal("3.3.3", php.ZendVersion());
            File.WriteAllText(_ini, ";zend_extension_ts=\"C:\\Zend\\ZendExtensionManager.dll\"\r\n");
            Assert.False(php.ZendExist());
            Assert.Equal("", php.ZendVersion());
        }

        [Fact]
        public void UnZip()
        {
            string zip = Path.Combine(_dir, "a.zip"), target = Path.Combine(_dir, "out");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(_ini, "php.ini");
                archive.CreateEntryFromFile(_ini, "etc/php.ini");
            }
            new FileZip().UnZip(zip, target);
            new FileZip().UnZip(zip, target);
            Assert.Equal(File.ReadAllText(_ini), File.ReadAllText(Path.Combine(target, "etc", "php.ini")));
            Assert.True(File.Exists(Path.Combine(target, "php.ini")));
            // InService.UnZip answers false when the call throws.
            Assert.ThrowsAny<IOException>(() => new FileZip().UnZip(Path.Combine(_dir, "missing.zip"), target));
        }
    }
}
