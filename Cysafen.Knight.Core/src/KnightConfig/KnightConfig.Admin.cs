/*
 * Stores the administrator's user and password values as two attributes on one Admin element under
 * the configuration root, read back through Load and written through Save.
 */
using System;
using System.Xml;
using Cysafen.Knight.Entity;

namespace Cysafen.Knight.Core.KnightConfig
{
    /// <summary>
    /// 管理员账户：&lt;Admin User="令牌" Pwd="令牌" /&gt;
    /// </summary>
    public partial class KnightConfig
    {
        #region 管理员

        /// <summary>
        /// 管理员的用户名或密码令牌（User/Pwd），没有设置时为空
        /// </summary>
        public string GetAdmin(string key)
        {
            // Unlike SetAdmin, exceptions from Load reach the caller here; a missing element or
            // attribute gives an empty string.
            XmlElement admin = Load().DocumentElement["Admin"];
            return admin == null ? string.Empty : admin.GetAttribute(key);
        }

        public bool SetAdmin(string user, string pwd)
        {
            try
            {
                XmlDocument doc = Load();
                // Both attributes are written together, replacing any earlier values.
                XmlElement admin = Node(doc, doc.DocumentElement, "Admin");
                admin.SetAttribute("User", user);
                admin.SetAttribute("Pwd", pwd);
                Save(doc);
                return true;
            }
            catch (Exception ex)
            {
                Logs logs = new Logs();
                logs.WriteLog(LogFile.Error, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
