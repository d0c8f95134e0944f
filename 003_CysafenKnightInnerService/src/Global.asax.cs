using System;
using System.Web;

namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// Web 应用程序：启动时初始化下载设置，并定时运行 Common.ThreadTimer()（见 Global.Common.cs）。
    /// </summary>
    public partial class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            StartCommon();
        }

        /// <summary>
        /// Common.Init() 和 Common.ThreadTimer() 的定时器
        /// </summary>
        partial void StartCommon();
    }
}
