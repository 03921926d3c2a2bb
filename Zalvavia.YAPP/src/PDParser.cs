namespace Zalvavia.YAPP
{
    /// <summary>
    /// Builds PDF objects from the tokens of a <see cref="PDLexer"/>: arrays, dictionaries and
    /// references are assembled, operators come out as Cmd objects, the end as an EOF object.
    /// </summary>
    public class PDParser
    {
        private readonly PDLexer _lexer;
        private PDObject _buf1, _buf2;

        public PDParser(PDLexer lexer)
        {
            _lexer = lexer;
            _buf1 = _lexer.GetToken();
            _buf2 = _lexer.GetToken();
        }

        private void Shift()
        {
            // The ID operator of an inline image is followed by binary data; it is skipped when
            // ID reaches the front, before the token after it is read.
            _buf1 = _buf2;
            if (_buf1.IsCmd("ID"))
            {
                _lexer.SkipInlineImageData();
            }
            _buf2 = _lexer.GetToken();
        }

        /// <summary>Next object of the data.</summary>
        public PDObject getObj()
        {
            return GetObj(0);
        }

        private PDObject GetObj(int depth)
        {
            PDObject o;
            if (_buf1.IsCmd("[") && depth < 100)
            {
                Shift();
                var arr = new PDArray(null);
                while (!_buf1.IsCmd("]") && !_buf1.IsEOF())
                    arr.Add(GetObj(depth + 1));
                if (_buf1.IsCmd("]")) Shift();
                return PDObject.MakeArray(arr);
            }
            if (_buf1.IsCmd("<<") && depth < 100)
            {
                Shift();
                var dict = new PDDictionary();
                while (!_buf1.IsCmd(">>") && !_buf1.IsEOF())
                {
                    if (!_buf1.IsName())
                    {
                        Shift(); // a key that is not a name is dropped
                        continue;
                    }
                    string key = _buf1.NameValue;
                    Shift();
                    if (_buf1.IsEOF() || _buf1.IsCmd(">>")) break;
                    dict.Set(key, GetObj(depth + 1));
                }
                if (_buf1.IsCmd(">>")) Shift();
                return PDObject.MakeDict(dict);
            }
            if (_buf1.IsInt() && _buf2.IsInt())
            {
                // "num gen R" is a reference; two tokens of look-ahead decide it.
                PDObject num = _buf1;
                Shift();
                if (_buf2.IsCmd("R"))
                {
                    int gen = _buf1.IntValue;
                    Shift();
                    Shift();
                    return PDObject.MakeRef(num.IntValue, gen);
                }
                return num;
            }
            o = _buf1;
            if (!o.IsEOF()) Shift();
            return o;
        }
    }
}
