/*
 * Splits a byte buffer into lines on successive ReadLine calls, with a cursor that CurrentOffset
 * exposes.
 */
namespace Cysafen.Knight.KnightServer
{
    internal class ByteParser
    {
        private byte[] _bytes;
        private int _pos;

        public ByteParser(byte[] bytes)
        {
            _bytes = bytes;
            _pos = 0;
        }

        public int CurrentOffset
        {
            get { return _pos; }
        }

        /// <summary>
        /// Drops the '\n' and one '\r' before it; a blank line gives a zero-length token, and null
        /// means nothing is left.
        /// </summary>
        public ByteString ReadLine()
        {
            ByteString token = null;
            for (int i = _pos; i < _bytes.Length; i++)
            {
                if (_bytes[i] == '\n')
                {
                    int len = i - _pos;
                    if (len > 0 && _bytes[i - 1] == '\r')
                        --len;
                    token = new ByteString(_bytes, _pos, len);
                    _pos = i + 1;
                    return token;
                }
            }

            // Text after the last '\n' comes back as a final line, so "ab\r\nc" yields "ab", then
            // "c".
            if (_pos < _bytes.Length)
                token = new ByteString(_bytes, _pos, _bytes.Length - _pos);
            _pos = _bytes.Length;
            return token;
        }
    }
}
