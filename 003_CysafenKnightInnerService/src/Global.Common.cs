using System.Threading;

namespace Cysafen.Knight.InnerService
{
    public partial class Global
    {
        /// <summary>
        /// ThreadTimer 的间隔：一分钟
        /// </summary>
        private const int TimerPeriod = 60000;

        private static Common _Common;
        private static Timer _Timer;

        partial void StartCommon()
        {
            _Common = new Common();
            _Common.Init();
            _Timer = new Timer(delegate { _Common.ThreadTimer(); }, null, 0, TimerPeriod);
        }
    }
}
