/*
 * Tests installing and removing web environment software through the service's SoftsInstall,
 * SoftsUnInstall and PHPCustomInstall calls, using the Dir, Svc and Read members inherited from
 * WebTests. Each install is fed small zip archives built in Dir that hold only the files the
 * installer looks for. The uninstall test runs the same install first so there is something to
 * remove. Outcomes are checked in the written config files and in the service's summary message
 * from GlobalMsg.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// 环境配置（InService）：所列软件的安装、卸载（SoftsInstall/SoftsUnInstall），自定义安装PHP。
    /// </summary>
    public class SoftsTests : WebTests
    {
        /// <summary>
        /// The web server type passed to every call in the Nginx tests.
        /// </summary>
        private const WebSvrType Nginx = WebSvrType.Nginx;

        /// <summary>压缩包：文件名与内容交替</summary>
        private string Zip(string name, params string[] files)
        {
            // ZipArchiveMode.Create opens the file with FileMode.CreateNew, so each name can be
            // used only once per Dir or Open throws.
            string zip = Path.Combine(Dir, name + ".zip");
            // files holds pairs, entry path then entry text, so Zip("a",
            // "phpMyAdmin-3.3.10/index.php", "<?php") gives one entry containing "<?php".
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                for (int i = 0; i < files.Length; i += 2)
                    using (StreamWriter w = new StreamWriter(archive.CreateEntry(files[i]).Open()))
                        w.Write(files[i + 1]);
            return zip;
        }

        /// <summary>Nginx、PHP、Zend、phpMyAdmin 装到 Dir\soft</summary>
        private void InstallNginx()
        {
            // Archive paths are given in the same order as the software list, and port 8080 is
            // what turns "listen 80" into "listen 8080" in nginx.conf.
            Svc.SoftsInstall(Nginx, new ArrayList { "nginx", "PHP", "Zend", "phpMyAdmin" }, Path.Combine(Dir, "soft"), 8080, new string[] {
                Zip("n", "nginx-1.0.4/nginx.exe", "", "nginx-1.0.4/conf/nginx.conf", "events {\n}\nhttp {\n    server {\n        listen 80;\n    }\n}\n"),
                Zip("p", "php-cgi.exe", "", "php.ini-recommended", "[PHP]\nfile_uploads = On\n"),
                Zip("z", "ZendOptimizer-3.3.3/lib/ZendExtensionManager.dll", "", "ZendOptimizer-3.3.3/lib/Optimizer-3.3.3/x.dll", ""),
                Zip("a", "phpMyAdmin-3.3.10/index.php", "<?php") });
        }

        [Fact]
        public void InstallSoftsUnpacksAndConfigures()
        {
            InstallNginx();
            // The nginx root is the archive's single top folder, unpacked under soft\Nginx.
            Assert.Equal(Path.Combine(Dir, "soft", "Nginx", "nginx-1.0.4"), NginxController.RootPath);
            Assert.Contains("listen 8080;", Read("soft", "Nginx", "nginx-1.0.4", "conf", "nginx.conf"));
            Assert.Equal(Path.Combine(Dir, "soft", "PHP"), Svc.PhpRootPath(Nginx));
            Assert.True(Svc.PhpExist(Nginx));
            // php.ini only exists if the installer derived it from php.ini-recommended, since the
            // archive has no php.ini.
            Assert.Contains("file_uploads = On", Read("soft", "PHP", "php.ini"));
            // 3.3.3 appears only in the Zend archive's folder names, so the version must come from
            // the unpacked path.
            Assert.Equal("3.3.3", Svc.ZendVer(Nginx));
            Assert.Contains("optimizer_ts=\"" + Path.Combine(Dir, "soft", "Zend", "ZendOptimizer-3.3.3", "lib", "Optimizer-3.3.3"), Read("soft", "PHP", "php.ini"));
            Assert.Equal(Path.Combine(Dir, "soft", "phpMyAdmin", "phpMyAdmin-3.3.10"), Svc.PhpMyAdminPath(Nginx));
            Assert.Equal("安装完成", Svc.GlobalMsg());

            // 压缩包不存在：该软件安装失败，其余照常
            Svc.SoftsInstall(Nginx, new ArrayList { "PHP" }, Dir, 80, new string[] { Path.Combine(Dir, "none.zip") });
            // A missing archive fails only that software, and its name is appended to the
            // completion message.
            Assert.Equal("安装完成，失败：PHP", Svc.GlobalMsg());
        }

        [Fact]
        public void UnInstallSoftsRemovesConfiguration()
        {
            InstallNginx();
            // "zend" is lower-case while the install used "Zend", so this removal matches list
            // names regardless of case.
            Svc.SoftsUnInstall(Nginx, new ArrayList { "zend", "phpMyAdmin", "PHP" }, true);
            Assert.False(new PhpManager(Path.Combine(Dir, "soft", "PHP")).ZendExist());
            Assert.DoesNotContain("[Zend]", Read("soft", "PHP", "php.ini"));
            Assert.DoesNotContain("fastcgi_pass", Read("soft", "Nginx", "nginx-1.0.4", "conf", "php.conf"));
            Assert.DoesNotContain("phpadmin", Read("soft", "Nginx", "nginx-1.0.4", "conf", "nginx.conf"));
            Assert.Equal("", NginxController.RootPath);
            Assert.Equal("卸载完成", Svc.GlobalMsg());
        }

        [Fact]
        public void PhpCustomInstallForApache()
        {
            // A minimal Apache home with an httpd.conf, registered as the Apache path so
            // PHPCustomInstall can find the file to edit.
            Directory.CreateDirectory(Path.Combine(Dir, "conf"));
            File.WriteAllText(Path.Combine(Dir, "conf", "httpd.conf"), "LoadModule rewrite_module modules/mod_rewrite.so\nListen 80\n");
            new KnightConfig().EditEnvironmentConfig("Apache", "path", Dir);
            string php = Path.Combine(Dir, "php");
            Directory.CreateDirectory(php);
            // Only php.ini-production exists, so the php.ini checked below has to be created by
            // the call.
            File.WriteAllText(Path.Combine(php, "php.ini-production"), "[PHP]\n");

            Assert.True(Svc.PHPCustomInstall(php, WebSvrType.Apache));
            Assert.True(File.Exists(Path.Combine(php, "php.ini")));
            // The LoadModule line uses the PHP folder with backslashes turned into forward
            // slashes.
            Assert.Contains("LoadModule php5_module \"" + php.Replace('\\', '/') + "/php5apache2_2.dll\"", Read("conf", "httpd.conf"));
            // A folder that does not exist makes the call return false.
            Assert.False(Svc.PHPCustomInstall(Path.Combine(Dir, "none"), WebSvrType.Apache));
        }
    }
}
