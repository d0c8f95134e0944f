namespace Cysafen.Knight.Entity
{
    /// <summary>
    /// 可开关的PHP扩展，值名即 php.ini 中 extension= 行的扩展名（加 .dll）
    /// </summary>
    public enum PhpExtend
    {
        php_mysql,
        php_mysqli,
        php_pdo_mysql,
        php_gd2,
        php_curl,
        php_mbstring,
        php_openssl,
        php_sockets,
        php_zip
    }
}
