using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// Kinds of PDF objects a <see cref="PDObject"/> can hold. Cmd, Error, EOF and None only come
    /// from the content stream parser or stand for "no object".
    /// </summary>
    internal enum PDObjectType
    {
        Bool, Int, Real, String, Name, Null, Array, Dict, Stream, Ref, Cmd, Error, EOF, None
    }

    /// <summary>
    /// Reference to an indirect object (object number and generation).
    /// </summary>
    public class PDRef
    {
        public int Num { get; private set; }
        public int Gen { get; private set; }

        public PDRef(int num, int gen)
        {
            Num = num;
            Gen = gen;
        }

        public override string ToString()
        {
            return Num + " " + Gen + " R";
        }
    }

    /// <summary>
    /// One PDF object: a number, string, name, array, dictionary, stream, reference, or a
    /// content stream operator (Cmd). Objects read from a document keep the document, so that
    /// dictionaries and arrays can resolve the references they hold.
    /// </summary>
    public class PDObject
    {
        internal PDObjectType Type;
        internal bool BoolValue;
        internal int IntValue;
        internal double RealValue;
        internal byte[] StringValue;
        internal string NameValue;      // name, or the operator of a Cmd
        internal PDArray ArrayValue;
        internal PDDictionary DictValue;
        internal PDStream StreamValue;
        internal PDRef RefValue;

        /// <summary>
        /// The reference this object was read through, or null for direct objects and for
        /// objects that do not come from the document's cross-reference table.
        /// </summary>
        public PDRef Source { get; internal set; }

        internal PDObject(PDObjectType type)
        {
            Type = type;
        }

        internal static readonly PDObject NullObject = new PDObject(PDObjectType.Null);
        internal static readonly PDObject NoneObject = new PDObject(PDObjectType.None);
        internal static readonly PDObject EOFObject = new PDObject(PDObjectType.EOF);

        internal static PDObject MakeBool(bool b) { return new PDObject(PDObjectType.Bool) { BoolValue = b }; }
        internal static PDObject MakeInt(int i) { return new PDObject(PDObjectType.Int) { IntValue = i }; }
        internal static PDObject MakeReal(double d) { return new PDObject(PDObjectType.Real) { RealValue = d }; }
        internal static PDObject MakeString(byte[] s) { return new PDObject(PDObjectType.String) { StringValue = s }; }
        internal static PDObject MakeName(string n) { return new PDObject(PDObjectType.Name) { NameValue = n }; }
        internal static PDObject MakeCmd(string c) { return new PDObject(PDObjectType.Cmd) { NameValue = c }; }
        internal static PDObject MakeError() { return new PDObject(PDObjectType.Error); }
        internal static PDObject MakeRef(int num, int gen) { return new PDObject(PDObjectType.Ref) { RefValue = new PDRef(num, gen) }; }
        internal static PDObject MakeArray(PDArray a) { return new PDObject(PDObjectType.Array) { ArrayValue = a }; }
        internal static PDObject MakeDict(PDDictionary d) { return new PDObject(PDObjectType.Dict) { DictValue = d }; }
        internal static PDObject MakeStream(PDStream s) { return new PDObject(PDObjectType.Stream) { StreamValue = s }; }

        #region type tests

        public bool IsInt() { return Type == PDObjectType.Int; }
        public bool IsNum() { return Type == PDObjectType.Int || Type == PDObjectType.Real; }
        public bool IsString() { return Type == PDObjectType.String; }
        public bool IsName() { return Type == PDObjectType.Name; }
        public bool IsName(string name) { return Type == PDObjectType.Name && NameValue == name; }
        public bool IsNull() { return Type == PDObjectType.Null; }
        public bool IsArray() { return Type == PDObjectType.Array; }
        /// <summary>True for an array of exactly <paramref name="length"/> elements.</summary>
        public bool IsArray(int length) { return Type == PDObjectType.Array && ArrayValue.Length == length; }
        public bool IsDict() { return Type == PDObjectType.Dict; }
        public bool IsStream() { return Type == PDObjectType.Stream; }
        public bool IsRef() { return Type == PDObjectType.Ref; }
        internal bool IsCmd() { return Type == PDObjectType.Cmd; }
        public bool IsCmd(string cmd) { return Type == PDObjectType.Cmd && NameValue == cmd; }
        public bool IsEOF() { return Type == PDObjectType.EOF; }
        public bool IsNone() { return Type == PDObjectType.None; }

        /// <summary>
        /// True when this is a dictionary (or a stream's dictionary) whose /Type is the name
        /// <paramref name="type"/>.
        /// </summary>
        public bool DictIs(string type)
        {
            PDDictionary d = GetDict();
            return d != null && d.Lookup("Type").IsName(type);
        }

        #endregion

        #region values

        public bool GetBool()
        {
            Expect(PDObjectType.Bool);
            return BoolValue;
        }

        public int GetInt()
        {
            Expect(PDObjectType.Int);
            return IntValue;
        }

        public float GetNum()
        {
            if (Type == PDObjectType.Int) return IntValue;
            Expect(PDObjectType.Real);
            return (float)RealValue;
        }

        internal double GetDouble()
        {
            if (Type == PDObjectType.Int) return IntValue;
            Expect(PDObjectType.Real);
            return RealValue;
        }

        /// <summary>The name, or null when this is not a name.</summary>
        public string GetName()
        {
            return Type == PDObjectType.Name ? NameValue : null;
        }

        /// <summary>
        /// The keyword of an operator. Names are keywords too, so a name gives its text; any other
        /// object gives null.
        /// </summary>
        public string GetCmd()
        {
            return (Type == PDObjectType.Cmd || Type == PDObjectType.Name) ? NameValue : null;
        }

        /// <summary>The string's bytes, one character per byte, or null when this is not a string.</summary>
        public string GetString()
        {
            return Type == PDObjectType.String ? Latin1(StringValue) : null;
        }

        /// <summary>
        /// A PDF text string decoded: UTF-16BE or UTF-8 when it starts with the byte order mark,
        /// PDFDocEncoding otherwise. Throws when this is not a string.
        /// </summary>
        public string GetUnicodeString()
        {
            Expect(PDObjectType.String);
            return DecodeTextString(StringValue);
        }

        /// <summary>The dictionary, a stream's dictionary, or null.</summary>
        public PDDictionary GetDict()
        {
            if (Type == PDObjectType.Dict) return DictValue;
            if (Type == PDObjectType.Stream) return StreamValue.Dict;
            return null;
        }

        public PDArray GetArray()
        {
            return Type == PDObjectType.Array ? ArrayValue : null;
        }

        public PDStream GetStream()
        {
            return Type == PDObjectType.Stream ? StreamValue : null;
        }

        public PDRef GetRef()
        {
            return Type == PDObjectType.Ref ? RefValue : null;
        }

        private void Expect(PDObjectType t)
        {
            if (Type != t)
                throw new InvalidOperationException("PDF object is " + Type + ", not " + t);
        }

        #endregion

        /// <summary>
        /// The indirect objects this object needs: every object reached from it through
        /// references, each once, itself excluded. The walk does not leave the page it starts on:
        /// /Parent and /P back links are not followed and other page tree nodes are not entered.
        /// </summary>
        public PDObject[] GetDepending()
        {
            var result = new List<PDObject>();
            var seen = new HashSet<string>();
            if (Source != null) seen.Add(Source.Num + "/" + Source.Gen);
            var todo = new Stack<PDObject>();
            todo.Push(this);
            bool first = true;
            while (todo.Count > 0)
            {
                PDObject o = todo.Pop();
                PDDictionary d = o.GetDict();
                if (d != null)
                {
                    if (!first && (d.Lookup("Type").IsName("Page") || d.Lookup("Type").IsName("Pages")))
                        continue;
                    var keys = new List<string>(d.Keys);
                    for (int i = keys.Count - 1; i >= 0; i--)
                    {
                        if (keys[i] == "Parent" || keys[i] == "P") continue;
                        Follow(d.LookupNF(keys[i]), d.Document, seen, result, todo);
                    }
                }
                else if (o.Type == PDObjectType.Array)
                {
                    for (int i = o.ArrayValue.Length - 1; i >= 0; i--)
                        Follow(o.ArrayValue.GetNF(i), o.ArrayValue.Document, seen, result, todo);
                }
                first = false;
            }
            return result.ToArray();
        }

        private static void Follow(PDObject child, PDIDocument doc, HashSet<string> seen, List<PDObject> result, Stack<PDObject> todo)
        {
            if (child.Type == PDObjectType.Ref)
            {
                if (doc == null || !seen.Add(child.RefValue.Num + "/" + child.RefValue.Gen)) return;
                PDObject target = doc.Resolve(child.RefValue.Num, child.RefValue.Gen);
                if (target.IsNull()) return;
                PDDictionary d = target.GetDict();
                if (d != null && (d.Lookup("Type").IsName("Page") || d.Lookup("Type").IsName("Pages"))) return;
                result.Add(target);
                todo.Push(target);
            }
            else if (child.Type == PDObjectType.Array || child.Type == PDObjectType.Dict)
            {
                todo.Push(child);
            }
        }

        #region text

        /// <summary>
        /// Simple objects give their value (a name without the slash, a string as text); arrays,
        /// dictionaries and streams give their PDF syntax.
        /// </summary>
        public override string ToString()
        {
            switch (Type)
            {
                case PDObjectType.Name: return NameValue;
                case PDObjectType.Cmd: return NameValue;
                case PDObjectType.String: return DecodeTextString(StringValue);
                case PDObjectType.Null: return "null";
                case PDObjectType.None: return "none";
                case PDObjectType.EOF: return "EOF";
                case PDObjectType.Error: return "error";
                default:
                    var sb = new StringBuilder();
                    WriteSyntax(sb);
                    return sb.ToString();
            }
        }

        internal void WriteSyntax(StringBuilder sb)
        {
            switch (Type)
            {
                case PDObjectType.Bool: sb.Append(BoolValue ? "true" : "false"); break;
                case PDObjectType.Int: sb.Append(IntValue.ToString(CultureInfo.InvariantCulture)); break;
                case PDObjectType.Real: sb.Append(RealValue.ToString("0.######", CultureInfo.InvariantCulture)); break;
                case PDObjectType.Name: sb.Append('/').Append(NameValue); break;
                case PDObjectType.Cmd: sb.Append(NameValue); break;
                case PDObjectType.Null: sb.Append("null"); break;
                case PDObjectType.Ref: sb.Append(RefValue.ToString()); break;
                case PDObjectType.String:
                    sb.Append('(');
                    foreach (char c in DecodeTextString(StringValue))
                    {
                        if (c == '(' || c == ')' || c == '\\') sb.Append('\\');
                        sb.Append(c);
                    }
                    sb.Append(')');
                    break;
                case PDObjectType.Array:
                    sb.Append('[');
                    for (int i = 0; i < ArrayValue.Length; i++)
                    {
                        if (i > 0) sb.Append(' ');
                        ArrayValue.GetNF(i).WriteSyntax(sb);
                    }
                    sb.Append(']');
                    break;
                case PDObjectType.Dict:
                    DictValue.WriteSyntax(sb);
                    break;
                case PDObjectType.Stream:
                    StreamValue.Dict.WriteSyntax(sb);
                    sb.Append(" stream");
                    break;
                default:
                    sb.Append(ToString());
                    break;
            }
        }

        internal static string Latin1(byte[] b)
        {
            var chars = new char[b.Length];
            for (int i = 0; i < b.Length; i++) chars[i] = (char)b[i];
            return new string(chars);
        }

        internal static string DecodeTextString(byte[] b)
        {
            if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2);
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
                return Encoding.UTF8.GetString(b, 3, b.Length - 3);
            var chars = new char[b.Length];
            for (int i = 0; i < b.Length; i++) chars[i] = PdfDocEncodingChar(b[i]);
            return new string(chars);
        }

        // PDFDocEncoding differs from Latin-1 in 0x18-0x1F and 0x80-0x9F (and 0xAD, undefined).
        private static readonly char[] PdfDoc18 = { '\u02D8', '\u02C7', '\u02C6', '\u02D9', '\u02DD', '\u02DB', '\u02DA', '\u02DC' };
        private static readonly char[] PdfDoc80 =
        {
            '\u2022', '\u2020', '\u2021', '\u2026', '\u2014', '\u2013', '\u0192', '\u2044',
            '\u2039', '\u203A', '\u2212', '\u2030', '\u201E', '\u201C', '\u201D', '\u2018',
            '\u2019', '\u201A', '\u2122', '\uFB01', '\uFB02', '\u0141', '\u0152', '\u0160',
            '\u0178', '\u017D', '\u0131', '\u0142', '\u0153', '\u0161', '\u017E', '\uFFFD'
        };

        private static char PdfDocEncodingChar(byte b)
        {
            if (b >= 0x18 && b <= 0x1F) return PdfDoc18[b - 0x18];
            if (b >= 0x80 && b <= 0x9F) return PdfDoc80[b - 0x80];
            if (b == 0xA0) return '\u20AC';
            return (char)b;
        }

        #endregion
    }
}
