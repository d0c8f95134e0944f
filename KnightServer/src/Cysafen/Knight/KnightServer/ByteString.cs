/*
 * Wraps a slice of a byte array by reference, so later changes to the array show through.
 */
using System.Text;

namespace Cysafen.Knight.KnightServer
{
    /// <summary>
    /// 字节数组中的一段（请求行、头部行），不复制数据。
    /// </summary>
    internal class ByteString
    {
        private byte[] _bytes;
        private int _offset;
        private int _length;

        /// <summary>
        /// offset and length are not checked against the array; an out-of-range slice only fails
        /// when GetString runs.
        /// </summary>
        public ByteString(byte[] bytes, int offset, int length)
        {
            _bytes = bytes;
            _offset = offset;
            _length = length;
        }

        /// <summary>
        /// 空行（头部结束）
        /// </summary>
        public bool IsEmpty
        {
            // A zero-length slice is how a blank line, marking the end of the headers, is
            // recognised.
            get { return _length == 0; }
        }

        public string GetString()
        {
            // Decodes as UTF-8, so non-ASCII header bytes become Unicode text and invalid
            // sequences are replaced rather than rejected.
            return Encoding.UTF8.GetString(_bytes, _offset, _length);
        }
    }
}
