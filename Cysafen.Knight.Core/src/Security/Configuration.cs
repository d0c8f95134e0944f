/*
 * Gives one shared instance that reads the stored administrator user and password tokens through
 * KnightConfig.GetAdmin with the keys User and Pwd, and writes both together through SetAdmin.
 */
namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// 管理员登录信息，以令牌保存在核心的配置文件（Config\KnightConfig.xml）中。
    /// 不建默认账户：AdminEdit 之前登录总是失败。
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Created once when the class is first used; every caller shares it and its KnightConfig.
        /// </summary>
        private static readonly Configuration instance = new Configuration();
        private readonly KnightConfig.KnightConfig _config = new KnightConfig.KnightConfig();

        public static Configuration Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 保存的用户名令牌
        /// </summary>
        public string User()
        {
            return _config.GetAdmin("User");
        }

        /// <summary>
        /// 保存的密码令牌
        /// </summary>
        public string Pwd()
        {
            return _config.GetAdmin("Pwd");
        }

        /// <summary>
        /// 保存新的用户名和密码令牌
        /// </summary>
        public bool SetUserInfo(string user, string pwd)
        {
            return _config.SetAdmin(user, pwd);
        }
    }
}
