/*
 * Two contracts: IisSvr holds the per-feature checks and switches, and WebSvr extends it with
 * install, version and start/stop control, so one WebSvr reference reaches every operation.
 * NginxController implements WebSvr and answers the IIS-only members with false or an empty list,
 * which lets callers treat IIS and Nginx alike.
 */
using System.Collections.Generic;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// IIS 各版本（IIS6Controller、IIS7Controller）共有的操作：PHP、URL重写、phpMyAdmin、Web服务扩展、应用程序池
    /// </summary>
    public interface IisSvr
    {
        bool PhpExist();
        string PhpVersion();
        string PhpRootPath();
        bool PhpSupport(string PhpDir);
        bool DisabledPhp();
        bool RewriteExist();
        bool RewriteEnable();
        bool DisabledRewrite();
        bool PhpMyAdminExist();
        string PhpMyAdminPath();
        bool InstallPhpAdmin(string PhpAdminPath);
        bool EnableWebSvcExt(string webExtName, bool isEnable);
        bool WebSvcExtExist(string webExtName);
        IList<string> GetApplicationPools();
    }

    /// <summary>
    /// 一种Web服务器（IIS、Apache、Nginx）：服务的控制、安装，以及 IisSvr 的各项操作
    /// </summary>
    public interface WebSvr : IisSvr
    {
        bool Exist();
        bool CanUse();
        bool Status();
        bool Start();
        bool Stop();
        bool Restart();
        bool InstallServer(string path, int port);
        void UnInstallServer();
        string Version();
    }
}
