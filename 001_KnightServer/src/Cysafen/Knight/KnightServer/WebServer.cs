using System.ServiceProcess;

namespace Cysafen.Knight.KnightServer
{
    public class WebServer : ServiceBase
    {
    }
}
