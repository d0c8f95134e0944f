using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using Cysafen.Knight.Core;
using Cysafen.Knight.Core.KnightConfig;
using Cysafen.Knight.Core.WebComponent;
using Cysafen.Knight.Entity;
using Xunit;

namespace Knight.Tests
{
    /// <summary>
    /// 环境配置：所列软件的安装、卸载（WebSvrController.InstallSofts/UnInstallSofts），自定义安装PHP。
    /// </summary>
    public class SoftsTests : IDisposable
    {
        private readonly string _cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "KnightConfig.xml");
        private readonly string _saved;
        private readonly string _dir = TestEnv.TempDir();

        public SoftsTests()
        {
            _saved = File.Exists(_cfg) ? File.ReadAllText(_cfg) : null;
        }

        public void Dispose()
        {
            if (_saved == null) File.Delete(_cfg); else File.WriteAllText(_cfg, _saved);
            Directory.Delete(_dir, true);
        }

        /// <summary>压缩包：文件名与内容交替</summary>
        private string Zip(string name, params string[] files)
        {
            string zip = Path.Combine(_dir, name + ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                for (int i = 0; i < files.Length; i += 2)
                    using (StreamWriter w = new StreamWriter(archive.CreateEntry(files[i]).Open()))
                        w.Write(files[i + 1]);
            return zip;
        }

        private string Read(params string[] path)
        {
            return File.ReadAllText(Path.Combine(_dir, Path.Combine(path)));
        }

        /// <summary>Nginx、PHP、Zend、phpMyAdmin 装到 _dir\soft</summary>
        private WebSvrController InstallNginx()
        {
            WebSvrController controller = new WebSvrController(WebSvrType.Nginx);
            controller.InstallSofts(WebSvrType.Nginx, new ArrayList { "nginx", "PHP", "Zend", "phpMyAdmin" }, Path.Combine(_dir, "soft"), 8080, new string[] {
                Zip("n", "nginx-1.0.4/nginx.exe", "", "nginx-1.0.4/conf/nginx.conf", "events {\n}\nhttp {\n    server {\n        listen 80;\n    }\n}\n"),
                Zip("p", "php-cgi.exe", "", "php.ini-recommended", "[PHP]\nfile_uploads = On\n"),
                Zip("z", "ZendOptimizer-3.3.3/lib/ZendExtensionManager.dll", "", "ZendOptimizer-3.3.3/lib/Optimizer-3.3.3/x.dll", ""),
                Zip("a", "phpMyAdmin-3.3.10/index.php", "<?php") });
            return controller;
        }

        [Fact]
        public void InstallSoftsUnpacksAndConfigures()
        {
            WebSvrController controller = InstallNginx();
            string php = Path.Combine(_dir, "soft", "PHP");
            Assert.Equal(Path.Combine(_dir, "soft", "Nginx", "nginx-1.0.4"), NginxController.RootPath);
            Assert.Contains("listen 8080;", Read("soft", "Nginx", "nginx-1.0.4", "conf", "nginx.conf"));
            Assert.Equal(php, controller.WebServer.PhpRootPath());
            Assert.True(controller.WebServer.PhpExist());
            Assert.Contains("file_uploads = On", Read("soft", "PHP", "php.ini"));
            Assert.Equal("3.3.3", new PhpManager(php).ZendVersion());
            Assert.Contains("optimizer_ts=\"" + Path.Combine(_dir, "soft", "Zend", "ZendOptimizer-3.3.3", "lib", "Optimizer-3.3.3"), Read("soft", "PHP", "php.ini"));
            Assert.Equal(Path.Combine(_dir, "soft", "phpMyAdmin", "phpMyAdmin-3.3.10"), controller.WebServer.PhpMyAdminPath());
            Assert.Equal("安装完成", GlobalEvent.CurrentEvent());

            // 压缩包不存在：该软件安装失败，其余照常
            controller.InstallSofts(WebSvrType.Nginx, new ArrayList { "PHP" }, _dir, 80, new string[] { Path.Combine(_dir, "none.zip") });
            Assert.Equal("安装完成，失败：PHP", GlobalEvent.CurrentEvent());
        }

        [Fact]
        public void UnInstallSoftsRemovesConfiguration()
        {
            WebSvrController controller = InstallNginx();
            string php = Path.Combine(_dir, "soft", "PHP");
            controller.UnInstallSofts(WebSvrType.Nginx, new ArrayList { "zend", "phpMyAdmin", "PHP" }, true);
            Assert.False(new PhpManager(php).ZendExist());
            Assert.DoesNotContain("[Zend]", File.ReadAllText(Path.Combine(php, "php.ini")));
            Assert.DoesNotContain("fastcgi_pass", Read("soft", "Nginx", "nginx-1.0.4", "conf", "php.conf"));
            Assert.DoesNotContain("phpadmin", Read("soft", "Nginx", "nginx-1.0.4", "conf", "nginx.conf"));
            Assert.Equal("", NginxController.RootPath);
            Assert.Equal("卸载完成", GlobalEvent.CurrentEvent());
        }

        [Fact]
        public void PhpCustomInstallForApache()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "conf"));
            File.WriteAllText(Path.Combine(_dir, "conf", "httpd.conf"), "LoadModule rewrite_module modules/mod_rewrite.so\nListen 80\n");
            new KnightConfig().EditEnvironmentConfig("Apache", "path", _dir);
            string php = Path.Combine(_dir, "php");
            Directory.CreateDirectory(php);
            File.WriteAllText(Path.Combine(php, "php.ini-production"), "[PHP]\n");

            Assert.True(new WebSvrController(WebSvrType.Apache).PHPCustomInstall(php, WebSvrType.Apache));
            Assert.True(File.Exists(Path.Combine(php, "php.ini")));
            Assert.Contains("LoadModule php5_module \"" + php.Replace('\\', '/') + "/php5apache2_2.dll\"", Read("conf", "httpd.conf"));
            Assert.False(new WebSvrController(WebSvrType.Apache).PHPCustomInstall(Path.Combine(_dir, "none"), WebSvrType.Apache));
        }
    }
}
