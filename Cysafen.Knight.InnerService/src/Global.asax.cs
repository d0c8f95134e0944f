/*
 * Performs application-wide setup once: it creates a Common, calls Init on it, and then calls that
 * object's ThreadTimer once a minute from a timer, with the first call firing immediately.
 */
using System;
using System.Threading;
using System.Web;

namespace Cysafen.Knight.InnerService
{
    /// <summary>
    /// Web 应用程序：启动时初始化下载设置，并每分钟运行一次 Common.ThreadTimer()。
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// ThreadTimer 的间隔：一分钟
        /// </summary>
        private const int TimerPeriod = 60000;

        private static Common _Common;
        /// <summary>
        /// Kept in a static field so the timer stays referenced. A System.Threading.Timer that
        /// nothing references can be collected and stop firing.
        /// </summary>
        private static Timer _Timer;

        protected void Application_Start(object sender, EventArgs e)
        {
            _Common = new Common();
            _Common.Init();
            // A due time of 0 fires the first tick at once. Ticks run on thread-pool threads, and
            // a slow ThreadTimer call does not hold back the next tick.
            _Timer = new Timer(delegate { _Common.ThreadTimer(); }, null, 0, TimerPeriod);
        }
    }
}
