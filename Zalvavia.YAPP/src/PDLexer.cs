/*
 * Turns PDF syntax bytes into one object per GetToken call, reading a PDMemStream forward with
 * lookahead (Peek, PeekAt) so that each reader stops just before the byte that ends its token.
 * GetToken skips whitespace and % comments, then picks a reader by the first byte: literal
 * strings, hex strings and names have their own readers. Any other run of regular bytes is tried
 * as a number, then as true, false or null, and otherwise becomes a Cmd keyword. Brackets, braces
 * and the double angle brackets also come out as Cmd objects, while a stray > or ) yields an error
 * object. SkipInlineImageData has to be called right after the ID keyword is returned, since image
 * bytes are not PDF syntax.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zalvavia.YAPP.Streams;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// Splits PDF syntax (content streams, object text) into tokens: numbers, strings, names,
    /// keywords and the delimiters [ ] &lt;&lt; &gt;&gt;, which come out as Cmd objects.
    /// </summary>
    public class PDLexer
    {
        private readonly PDMemStream _stream;

        public PDLexer(PDMemStream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// The six PDF whitespace bytes: NUL, tab, line feed, form feed, carriage return and space.
        /// </summary>
        internal static bool IsWhite(int c)
        {
            return c == 0 || c == 9 || c == 10 || c == 12 || c == 13 || c == 32;
        }

        internal static bool IsDelimiter(int c)
        {
            return c == '(' || c == ')' || c == '<' || c == '>' || c == '[' || c == ']' || c == '{' || c == '}' || c == '/' || c == '%';
        }

        private void SkipWhiteAndComments()
        {
            while (true)
            {
                int c = _stream.Peek();
                if (IsWhite(c)) { _stream.Read(); continue; }
                if (c == '%')
                {
                    while (c != -1 && c != 10 && c != 13) c = _stream.Read();
                    continue;
                }
                return;
            }
        }

        /// <summary>Next token; an EOF object at the end of the data.</summary>
        internal PDObject GetToken()
        {
            SkipWhiteAndComments();
            int c = _stream.Peek();
            if (c == -1) return PDObject.EOFObject;

            if (c == '(') { _stream.Read(); return ReadLiteralString(); }
            if (c == '/') { _stream.Read(); return PDObject.MakeName(ReadRegular(true)); }
            if (c == '[' || c == ']' || c == '{' || c == '}') { _stream.Read(); return PDObject.MakeCmd(((char)c).ToString()); }
            if (c == '<')
            {
                _stream.Read();
                // A single < opens a hex string, while two make the dictionary opener.
                if (_stream.Peek() == '<') { _stream.Read(); return PDObject.MakeCmd("<<"); }
                return ReadHexString();
            }
            if (c == '>')
            {
                _stream.Read();
                if (_stream.Peek() == '>') { _stream.Read(); return PDObject.MakeCmd(">>"); }
                // A lone > outside a hex string has no meaning; it is consumed and an error token
                // is returned.
                return PDObject.MakeError();
            }
            if (c == ')') { _stream.Read(); return PDObject.MakeError(); }

            // ReadRegular stops at whitespace or a delimiter without consuming it, so that byte
            // starts the next token.
            string word = ReadRegular(false);
            PDObject number = ParseNumber(word);
            if (number != null) return number;
            if (word == "true") return PDObject.MakeBool(true);
            if (word == "false") return PDObject.MakeBool(false);
            if (word == "null") return PDObject.NullObject;
            return PDObject.MakeCmd(word);
        }

        private string ReadRegular(bool isName)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int c = _stream.Peek();
                if (c == -1 || IsWhite(c) || IsDelimiter(c)) break;
                _stream.Read();
                // In names, #xx is a hex escape for one byte, e.g. /A#20B gives "A B"; a # not
                // followed by two hex digits stays literal.
                if (isName && c == '#' && IsHex(_stream.Peek()) && IsHex(_stream.PeekAt(1)))
                {
                    c = HexValue(_stream.Read()) * 16 + HexValue(_stream.Read());
                }
                bytes.Add((byte)c);
            }
            byte[] b = bytes.ToArray();
            if (!isName) return PDObject.Latin1(b);
            // Name bytes are decoded as strict UTF-8; an invalid sequence makes the decoder throw,
            // and the name then falls back to one character per byte.
            try
            {
                return new UTF8Encoding(false, true).GetString(b);
            }
            catch
            {
                return PDObject.Latin1(b);
            }
        }

        private static PDObject ParseNumber(string word)
        {
            if (word.Length == 0) return null;
            bool dot = false, digit = false;
            // Only digits, one dot and a leading sign are accepted, so "1.2.3" or "1e5" is no
            // number and ends up as a keyword.
            for (int i = 0; i < word.Length; i++)
            {
                char ch = word[i];
                if (ch >= '0' && ch <= '9') digit = true;
                else if (ch == '.' && !dot) dot = true;
                else if ((ch == '+' || ch == '-') && i == 0) { }
                else return null;
            }
            if (!digit) return null;
            if (!dot)
            {
                int iv;
                // Integers that overflow int, such as 12345678901, fail here and fall through to
                // become a real.
                if (int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out iv))
                    return PDObject.MakeInt(iv);
            }
            double d;
            if (double.TryParse(word, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d))
                return PDObject.MakeReal(d);
            return null;
        }

        private PDObject ReadLiteralString()
        {
            var bytes = new List<byte>();
            // The opening parenthesis was consumed by GetToken; balanced inner parentheses are
            // kept in the string, and only the one that brings depth to zero ends it.
            int depth = 1;
            while (true)
            {
                int c = _stream.Read();
                if (c == -1) break;
                if (c == '(') depth++;
                else if (c == ')')
                {
                    if (--depth == 0) break;
                }
                else if (c == '\\')
                {
                    c = _stream.Read();
                    switch (c)
                    {
                        case 'n': bytes.Add(10); continue;
                        case 'r': bytes.Add(13); continue;
                        case 't': bytes.Add(9); continue;
                        case 'b': bytes.Add(8); continue;
                        case 'f': bytes.Add(12); continue;
                        // A backslash before an end of line is a line continuation: both are
                        // dropped, with CR LF counted as one break.
                        case 13:
                            if (_stream.Peek() == 10) _stream.Read();
                            continue;
                        case 10: continue;
                        case -1: continue;
                        default:
                            // Up to three octal digits form one byte, e.g. \101 gives 65.
                            if (c >= '0' && c <= '7')
                            {
                                int v = c - '0';
                                for (int k = 0; k < 2 && _stream.Peek() >= '0' && _stream.Peek() <= '7'; k++)
                                    v = v * 8 + (_stream.Read() - '0');
                                bytes.Add((byte)v);
                                continue;
                            }
                            break; // \( \) \\ and unknown escapes: the character itself
                    }
                }
                bytes.Add((byte)c);
            }
            return PDObject.MakeString(bytes.ToArray());
        }

        private PDObject ReadHexString()
        {
            var bytes = new List<byte>();
            int high = -1;
            while (true)
            {
                int c = _stream.Read();
                if (c == -1 || c == '>') break;
                // Whitespace and any other non-hex bytes inside the brackets are skipped.
                if (!IsHex(c)) continue;
                if (high < 0) high = HexValue(c);
                else { bytes.Add((byte)(high * 16 + HexValue(c))); high = -1; }
            }
            // An odd final digit is padded with zero, so <ABC> gives the bytes AB C0.
            if (high >= 0) bytes.Add((byte)(high * 16));
            return PDObject.MakeString(bytes.ToArray());
        }

        /// <summary>
        /// Skips the binary data of an inline image, which follows the ID operator and ends
        /// before an EI keyword that stands on its own.
        /// </summary>
        internal void SkipInlineImageData()
        {
            // One whitespace byte after ID belongs to the operator, not to the image data.
            if (IsWhite(_stream.Peek())) _stream.Read();
            while (_stream.Peek() != -1)
            {
                // EI counts only when followed by whitespace, a delimiter or end of data and
                // preceded by whitespace, so those two letters inside image bytes usually do not
                // end the scan; the stream is left on the E so the next token is EI.
                if (_stream.Peek() == 'E' && _stream.PeekAt(1) == 'I'
                    && (_stream.PeekAt(2) == -1 || IsWhite(_stream.PeekAt(2)) || IsDelimiter(_stream.PeekAt(2)))
                    && (_stream.Position == 0 || IsWhite(_stream.PeekAt(-1))))
                    return;
                _stream.Read();
            }
        }

        private static bool IsHex(int c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        private static int HexValue(int c)
        {
            // Assumes c already passed IsHex; any other input gives a meaningless value.
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            return c - 'A' + 10;
        }
    }
}
