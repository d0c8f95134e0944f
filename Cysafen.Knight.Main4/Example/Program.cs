/*
 * The log of sec is printed by the list dialog's callback after each add or delete, and the site
 * editor opens only when two arguments are given, with the server type matched without regard to
 * case.
 */
using System;
using System.Windows.Forms;
using Cysafen.Knight.Entity;
using Cysafen.Knight.Main4.KnightUserControls.SecurityStrategy;
using Cysafen.Knight.Main4.KnightUserControls.SiteManager;
using Cysafen.Knight.WebServicesHelp;

namespace Cysafen.Knight.Main4.Example
{
    /// <summary>
    /// 窗体库的示例：对运行中的KnightServer打开IP黑白名单窗体，再打开站点编辑窗体。
    /// 用法：Cysafen.Knight.Main4.Example.exe [IIS|Apache|Nginx 站点名]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            SS sec = new SS();
            // 添加或删除筛选器之后打印安全策略操作日志
            using (FrmSecurityManagement frm = new FrmSecurityManagement(delegate { Console.WriteLine(sec.GetLogs()); }))
            {
                frm.ShowDialog();
            }
            if (args.Length < 2)
                return;
            // A name that is not a WebSvrType member throws here and ends the program before any
            // editor opens.
            WebSvrType type = (WebSvrType)Enum.Parse(typeof(WebSvrType), args[0], true);
            using (EditorSite editor = new EditorSite())
            {
                // The parsed member's own name is passed on, so input such as "iis" reaches the
                // editor in the enum's casing.
                editor.NodeFather = type.ToString();
                editor.siteManger = new IS().SiteInfo(type, args[1]);
                Console.WriteLine("EditorSite: " + editor.ShowDialog());
            }
        }
    }
}
