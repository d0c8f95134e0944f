/*
 * Records the latest message for each thread name and the latest message overall, all under one
 * lock on the dictionary. Worker threads post progress with SetMsg, and any thread can read it by
 * name. Threads without a name all share the empty-name entry.
 */
using System.Collections.Generic;
using System.Threading;

namespace Cysafen.Knight.Core
{
    /// <summary>
    /// 线程消息：每个线程按名称保存它最近的一条消息，供客户端轮询。
    /// </summary>
    public class GlobalEvent
    {
        private static readonly Dictionary<string, string> _msgs = new Dictionary<string, string>();
        private static string _current = string.Empty;

        /// <summary>
        /// 设置当前线程（按线程名）的消息
        /// </summary>
        public static void SetMsg(string msg)
        {
            string name = Thread.CurrentThread.Name ?? string.Empty;
            lock (_msgs)
            {
                _msgs[name] = msg;
                _current = msg;
            }
        }

        public static string GetMsg(string thName)
        {
            lock (_msgs)
            {
                string msg;
                // A null or unknown name gives an empty string.
                return thName != null && _msgs.TryGetValue(thName, out msg) ? msg : string.Empty;
            }
        }

        public static void ClearMsg(string thName)
        {
            lock (_msgs)
            {
                // Leaves the overall latest message unchanged.
                _msgs.Remove(thName);
            }
        }

        /// <summary>
        /// 最近一条消息（任何线程）
        /// </summary>
        public static string CurrentEvent()
        {
            lock (_msgs)
            {
                return _current;
            }
        }
    }
}
