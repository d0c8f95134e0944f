/*
 * Keeps a process-wide key/value store in one synchronized Hashtable; Add overwrites an existing
 * key and Get returns null for a key never added.
 */
using System.Collections;

namespace Cysafen.Knight.Core.Common
{
    /// <summary>
    /// 进程内的共享缓存
    /// </summary>
    public class HashCache
    {
        private static readonly Hashtable _cache = Hashtable.Synchronized(new Hashtable());

        public static void Add(string key, object value)
        {
            _cache[key] = value;
        }

        public static object Get(string key)
        {
            return _cache[key];
        }
    }
}
