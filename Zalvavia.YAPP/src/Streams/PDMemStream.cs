namespace Zalvavia.YAPP.Streams
{
    /// <summary>
    /// Byte source over a buffer in memory, read by <see cref="PDLexer"/>.
    /// </summary>
    public class PDMemStream
    {
        private readonly byte[] _data;
        private int _pos;

        public PDMemStream(byte[] data)
        {
            _data = data ?? new byte[0];
        }

        internal int Position { get { return _pos; } set { _pos = value; } }

        internal int Length { get { return _data.Length; } }

        /// <summary>Next byte, or -1 at the end.</summary>
        internal int Peek()
        {
            return _pos < _data.Length ? _data[_pos] : -1;
        }

        internal int PeekAt(int ahead)
        {
            int p = _pos + ahead;
            return p < _data.Length ? _data[p] : -1;
        }

        internal int Read()
        {
            return _pos < _data.Length ? _data[_pos++] : -1;
        }
    }
}
