/*
 * Base for classes that work on one IIS metabase node through ADSI. The constructor binds entry to
 * a path, and derived classes read and write its properties through the PropertyValue overloads.
 * Reads turn failures into null, while writes commit at once and let exceptions reach the caller.
 */
using System;
using System.DirectoryServices;

namespace Cysafen.Knight.Core.WebComponent
{
    /// <summary>
    /// IIS 6 元数据库（ADSI）目录项的基类：entry 为构造时绑定的目录项
    /// </summary>
    public abstract class DirectoryBase
    {
        /// <summary>
        /// 构造时绑定的目录项
        /// </summary>
        protected DirectoryEntry entry;

        #region 构造
        protected DirectoryBase(string path)
        {
            // Entry is called from the base constructor and only creates the DirectoryEntry for
            // the path.
            entry = Entry(path);
        }
        #endregion

        #region 目录项
        /// <summary>
        /// 按 ADSI 路径取目录项
        /// </summary>
        /// <param name="path">如 IIS://LOCALHOST/W3SVC/1</param>
        /// <returns></returns>
        protected DirectoryEntry Entry(string path)
        {
            return new DirectoryEntry(path);
        }

        /// <summary>
        /// 调用目录项上的方法（如 Start、Stop、Pause）
        /// </summary>
        protected object EntryInvoke(DirectoryEntry dirEntry, string methodName)
        {
            // Calls the method with no arguments and passes its return value back as is.
            return dirEntry.Invoke(methodName, new object[0]);
        }

        /// <summary>
        /// 关闭并释放目录项
        /// </summary>
        protected void Dispose(DirectoryEntry dirEntry)
        {
            // Acts on the entry passed in, not on the bound entry.
            dirEntry.Close();
            dirEntry.Dispose();
        }
        #endregion

        #region 属性
        /// <summary>
        /// 读取绑定目录项的属性，没有时为 null
        /// </summary>
        protected object PropertyValue(string name)
        {
            return PropertyValue(entry, name);
        }

        /// <summary>
        /// 写入绑定目录项的属性并提交
        /// </summary>
        protected void PropertyValue(string name, object value)
        {
            // Commits right after setting, so each call is a separate metabase write. Errors are
            // not caught here.
            entry.Properties[name].Value = value;
            entry.CommitChanges();
        }

        /// <summary>
        /// 读取指定目录项的属性，没有时为 null
        /// </summary>
        protected object PropertyValue(DirectoryEntry dirEntry, string name)
        {
            try
            {
                // Any exception while reading becomes null.
                return dirEntry.Properties[name].Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
