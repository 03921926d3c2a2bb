using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Tokens;
using Zalvavia.YAPP.Streams;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// An opened PDF document: its object tree (through <see cref="Navigator"/>), pages, document
    /// information and protection. Objects are read with PdfPig's object parser; a document that
    /// needs a user password opens as not <see cref="Valid"/> with only its protection known.
    /// </summary>
    public class PDIDocument
    {
        private readonly object _sync = new object();
        private PdfDocument _pig;
        private byte[] _header;
        private readonly Dictionary<string, PDObject> _objects = new Dictionary<string, PDObject>();
        private List<PageNode> _pages;
        private Dictionary<string, int> _pageIndexByRef;
        private PDIPage[] _pageCache;
        private PDObject _catalog, _trailer, _encrypt;
        private bool? _ownerPasswordSet;

        /// <summary>Path of the file.</summary>
        public string Filename { get; private set; }

        /// <summary>False when the document could not be read, e.g. because it needs a user password.</summary>
        public bool Valid { get; private set; }

        /// <summary>True when the trailer has an /Encrypt dictionary.</summary>
        public bool Encrypted { get; private set; }

        /// <summary>True when the document cannot be opened without a password.</summary>
        public bool IsUserPasswordSet { get; private set; }

        public PDNavigator Navigator { get; private set; }

        private PDIDocument(string filename)
        {
            Filename = filename;
            Navigator = new PDNavigator(this);
        }

        /// <summary>Opens <paramref name="filename"/> from disk, without repairing a damaged file.</summary>
        public static PDIDocument Load(string filename)
        {
            return Load(filename, false, false);
        }

        /// <summary>
        /// Opens a PDF file. With <paramref name="inMemory"/> the whole file is read first and no
        /// file handle stays open; otherwise the file stays open until <see cref="Close"/>. With
        /// <paramref name="repair"/> a damaged cross-reference table or object syntax is worked
        /// around instead of failing the load. Throws when the file cannot be read as a PDF; a
        /// document that needs a user password is returned with Valid false.
        /// </summary>
        public static PDIDocument Load(string filename, bool inMemory, bool repair)
        {
            var doc = new PDIDocument(filename);
            var options = new ParsingOptions { UseLenientParsing = repair, SkipMissingFonts = true };
            byte[] bytes = null;
            try
            {
                if (inMemory)
                {
                    bytes = File.ReadAllBytes(filename);
                    doc._pig = PdfDocument.Open(bytes, options);
                }
                else
                {
                    doc._pig = PdfDocument.Open(filename, options);
                }
            }
            catch (PdfDocumentEncryptedException)
            {
                doc.Encrypted = true;
                doc.IsUserPasswordSet = true;
                doc.Valid = false;
                doc._encrypt = ReadEncryptDictionaryRaw(bytes ?? File.ReadAllBytes(filename));
                doc._pages = new List<PageNode>();
                doc._pageIndexByRef = new Dictionary<string, int>();
                doc._pageCache = new PDIPage[0];
                return doc;
            }

            try
            {
                doc.ReadStructure();
                doc.Valid = true;
            }
            catch
            {
                doc.Close();
                throw;
            }
            return doc;
        }

        /// <summary>Releases the file and the parsed objects.</summary>
        public void Close()
        {
            lock (_sync)
            {
                if (_pig != null)
                {
                    _pig.Dispose();
                    _pig = null;
                }
                _objects.Clear();
            }
        }

        private void ReadStructure()
        {
            var trailer = _pig.Structure.Trailer;
            var t = new PDDictionary(this);
            t.Set("Size", PDObject.MakeInt(trailer.Size));
            t.Set("Root", PDObject.MakeRef((int)trailer.Root.ObjectNumber, trailer.Root.Generation));
            if (trailer.Info != null) t.Set("Info", Convert(trailer.Info));
            if (trailer.EncryptionToken != null) t.Set("Encrypt", Convert(trailer.EncryptionToken));
            if (trailer.Identifier != null && trailer.Identifier.Count > 0)
            {
                var ids = new PDArray(this);
                foreach (var id in trailer.Identifier) ids.Add(Convert(id));
                t.Set("ID", PDObject.MakeArray(ids));
            }
            if (trailer.PreviousCrossReferenceOffset.HasValue)
                t.Set("Prev", PDObject.MakeInt((int)trailer.PreviousCrossReferenceOffset.Value));
            _trailer = PDObject.MakeDict(t);

            _catalog = t.Lookup("Root");
            if (!_catalog.IsDict())
                throw new InvalidDataException("The document catalog is missing or not a dictionary");

            _encrypt = t.Lookup("Encrypt");
            Encrypted = !_encrypt.IsNull();

            ReadPageTree();
        }

        #region objects

        internal PDObject Catalog { get { return _catalog ?? PDObject.NullObject; } }

        internal PDObject Trailer { get { return _trailer ?? PDObject.NullObject; } }

        /// <summary>The indirect object num/gen, or the null object when it does not exist.</summary>
        internal PDObject Resolve(int num, int gen)
        {
            string key = num + "/" + gen;
            lock (_sync)
            {
                PDObject o;
                if (_objects.TryGetValue(key, out o)) return o;
                if (_pig == null) return PDObject.NullObject;
                o = PDObject.NullObject;
                try
                {
                    // An object missing from the cross-reference table is the null object.
                    var reference = new IndirectReference(num, gen);
                    if (!_pig.Structure.CrossReferenceTable.ObjectOffsets.ContainsKey(reference))
                    {
                        _objects[key] = o;
                        return o;
                    }
                    ObjectToken token = _pig.Structure.GetObject(reference);
                    if (token != null && token.Data != null)
                    {
                        o = Convert(token.Data);
                        if (!o.IsNull())
                        {
                            if (o.IsRef() || o.IsCmd()) o = PDObject.NullObject;
                            else o.Source = new PDRef(num, gen);
                        }
                    }
                }
                catch
                {
                    o = PDObject.NullObject;
                }
                _objects[key] = o;
                return o;
            }
        }

        private PDObject Convert(IToken token)
        {
            switch (token)
            {
                case null:
                    return PDObject.NullObject;
                case ObjectToken ot:
                    return Convert(ot.Data);
                case NumericToken n:
                    if (!n.HasDecimalPlaces && n.Double >= int.MinValue && n.Double <= int.MaxValue)
                        return PDObject.MakeInt((int)n.Long);
                    return PDObject.MakeReal(n.Double);
                case BooleanToken b:
                    return PDObject.MakeBool(b.Data);
                case NullToken _:
                    return PDObject.NullObject;
                case NameToken name:
                    return PDObject.MakeName(name.Data);
                case StringToken s:
                    if (s.EncodedWith == StringToken.Encoding.Utf16BE || s.EncodedWith == StringToken.Encoding.Utf16)
                    {
                        var b16 = new List<byte> { 0xFE, 0xFF };
                        b16.AddRange(Encoding.BigEndianUnicode.GetBytes(s.Data));
                        return PDObject.MakeString(b16.ToArray());
                    }
                    return PDObject.MakeString(s.GetBytes());
                case HexToken h:
                    return PDObject.MakeString(h.Bytes.ToArray());
                case IndirectReferenceToken r:
                    return PDObject.MakeRef((int)r.Data.ObjectNumber, r.Data.Generation);
                case ArrayToken a:
                    var arr = new PDArray(this);
                    foreach (var item in a.Data) arr.Add(Convert(item));
                    return PDObject.MakeArray(arr);
                case DictionaryToken d:
                    return PDObject.MakeDict(ConvertDict(d));
                case StreamToken st:
                    return PDObject.MakeStream(new PDStream(this, st, ConvertDict(st.StreamDictionary)));
                case OperatorToken op:
                    return PDObject.MakeCmd(op.Data);
                default:
                    return PDObject.NullObject;
            }
        }

        private PDDictionary ConvertDict(DictionaryToken d)
        {
            var dict = new PDDictionary(this);
            foreach (var kv in d.Data) dict.Set(kv.Key, Convert(kv.Value));
            return dict;
        }

        internal byte[] DecodeStream(StreamToken token)
        {
            lock (_sync)
            {
                if (_pig == null) throw new ObjectDisposedException(Filename);
                return token.Decode(_pig.Structure.FilterProvider, _pig.Structure.TokenScanner).ToArray();
            }
        }

        #endregion

        #region pages

        internal class PageNode
        {
            public PDRef Ref;
            public PDDictionary Dict;
        }

        private static readonly string[] InheritedKeys = { "Resources", "MediaBox", "CropBox", "Rotate" };

        private void ReadPageTree()
        {
            _pages = new List<PageNode>();
            _pageIndexByRef = new Dictionary<string, int>();
            var visited = new HashSet<string>();
            PDObject rootRef = _catalog.GetDict().LookupNF("Pages");
            WalkPages(rootRef, new Dictionary<string, PDObject>(), visited, 0);
            _pageCache = new PDIPage[_pages.Count];
        }

        private void WalkPages(PDObject nodeRef, Dictionary<string, PDObject> inherited, HashSet<string> visited, int depth)
        {
            PDRef r = nodeRef.GetRef();
            if (r != null && !visited.Add(r.Num + "/" + r.Gen)) return;
            if (depth > 64) return;
            PDObject node = r != null ? Resolve(r.Num, r.Gen) : nodeRef;
            PDDictionary d = node.GetDict();
            if (d == null) return;

            PDObject kids = d.Lookup("Kids");
            bool isTreeNode = d.Lookup("Type").IsName("Pages") || (!d.Lookup("Type").IsName("Page") && kids.IsArray());
            if (!isTreeNode)
            {
                // A page: its own entries plus the inheritable ones from its ancestors.
                var merged = new PDDictionary(this);
                foreach (string k in d.Keys) merged.Set(k, d.LookupNF(k));
                foreach (string k in InheritedKeys)
                    if (!merged.Contains(k) && inherited.ContainsKey(k)) merged.Set(k, inherited[k]);
                if (r != null) _pageIndexByRef[r.Num + "/" + r.Gen] = _pages.Count;
                _pages.Add(new PageNode { Ref = r, Dict = merged });
                return;
            }

            var inh = new Dictionary<string, PDObject>(inherited);
            foreach (string k in InheritedKeys)
                if (d.Contains(k)) inh[k] = d.LookupNF(k);
            if (!kids.IsArray()) return;
            for (int i = 0; i < kids.GetArray().Length; i++)
                WalkPages(kids.GetArray().GetNF(i), inh, visited, depth + 1);
        }

        /// <summary>Number of pages; 0 when the document could not be read.</summary>
        public int PageCount { get { return _pages == null ? 0 : _pages.Count; } }

        /// <summary>The page with 0-based index <paramref name="index"/>; throws when there is no such page.</summary>
        public PDIPage GetPage(int index)
        {
            if (index < 0 || index >= PageCount)
                throw new ArgumentOutOfRangeException("index", index, "The document has " + PageCount + " page(s)");
            lock (_sync)
            {
                if (_pageCache[index] == null)
                    _pageCache[index] = new PDIPage(this, index, _pages[index].Ref, _pages[index].Dict);
                return _pageCache[index];
            }
        }

        /// <summary>0-based index of the page object num/gen, or -1.</summary>
        internal int PageIndexOf(PDRef r)
        {
            int i;
            return r != null && _pageIndexByRef != null && _pageIndexByRef.TryGetValue(r.Num + "/" + r.Gen, out i) ? i : -1;
        }

        #endregion

        #region outline and destinations

        /// <summary>True when the catalog has an outline with at least one item.</summary>
        public bool HasOutline()
        {
            PDObject outlines = Catalog.IsDict() ? Catalog.GetDict().Lookup("Outlines") : PDObject.NullObject;
            return outlines.IsDict() && outlines.GetDict().Lookup("First").IsDict();
        }

        /// <summary>
        /// 0-based page index of the named destination <paramref name="name"/> (from the catalog's
        /// /Dests dictionary or the /Names /Dests name tree), or -1 when it is not defined or does
        /// not lead to a page of this document.
        /// </summary>
        public int GetPageFromNamedDestination(string name)
        {
            if (name == null) return -1;
            PDObject dest = LookupNamedDestination(name);
            return PageIndexOfDestination(dest);
        }

        /// <summary>The value of a named destination (an array, or a dictionary with /D), or the null object.</summary>
        internal PDObject LookupNamedDestination(string name)
        {
            if (!Catalog.IsDict()) return PDObject.NullObject;
            PDDictionary cat = Catalog.GetDict();
            PDObject dests = cat.Lookup("Dests");
            if (dests.IsDict())
            {
                PDObject d = dests.GetDict().Lookup(name);
                if (!d.IsNull()) return d;
            }
            PDObject names = cat.Lookup("Names");
            if (names.IsDict())
            {
                PDObject tree = names.GetDict().Lookup("Dests");
                PDObject d = FindInNameTree(tree, name, new HashSet<PDDictionary>(), 0);
                if (d != null) return d;
            }
            return PDObject.NullObject;
        }

        private static PDObject FindInNameTree(PDObject node, string name, HashSet<PDDictionary> visited, int depth)
        {
            PDDictionary d = node.GetDict();
            if (d == null || depth > 64 || !visited.Add(d)) return null;
            PDObject names = d.Lookup("Names");
            if (names.IsArray())
            {
                PDArray a = names.GetArray();
                for (int i = 0; i + 1 < a.Length; i += 2)
                {
                    PDObject key = a.Get(i);
                    string k = key.IsString() ? key.GetUnicodeString() : key.GetName();
                    if (k == name || (key.IsString() && key.GetString() == name)) return a.Get(i + 1);
                }
            }
            PDObject kids = d.Lookup("Kids");
            if (kids.IsArray())
            {
                for (int i = 0; i < kids.GetArray().Length; i++)
                {
                    PDObject found = FindInNameTree(kids.GetArray().Get(i), name, visited, depth + 1);
                    if (found != null) return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The explicit destination array of a destination: the array itself, or the /D entry of
        /// a destination dictionary; the null object otherwise.
        /// </summary>
        internal static PDObject ExplicitDestination(PDObject dest)
        {
            if (dest.IsDict()) dest = dest.GetDict().Lookup("D");
            return dest.IsArray() ? dest : PDObject.NullObject;
        }

        /// <summary>0-based page index a destination leads to in this document, or -1.</summary>
        internal int PageIndexOfDestination(PDObject dest)
        {
            PDObject arr = ExplicitDestination(dest);
            if (!arr.IsArray() || arr.GetArray().Length == 0) return -1;
            PDObject page = arr.GetArray().GetNF(0);
            if (page.IsRef()) return PageIndexOf(page.GetRef());
            if (page.IsInt() && page.GetInt() >= 0 && page.GetInt() < PageCount) return page.GetInt();
            return -1;
        }

        #endregion

        #region document information

        private string Info(string key)
        {
            PDObject info = Trailer.IsDict() ? Trailer.GetDict().Lookup("Info") : PDObject.NullObject;
            if (!info.IsDict()) return null;
            PDObject v = info.GetDict().Lookup(key);
            return v.IsString() ? v.GetUnicodeString() : null;
        }

        public string Title { get { return Info("Title"); } }
        public string Author { get { return Info("Author"); } }
        public string Subject { get { return Info("Subject"); } }
        public string Keywords { get { return Info("Keywords"); } }
        public string Creator { get { return Info("Creator"); } }
        public string Producer { get { return Info("Producer"); } }
        /// <summary>The /CreationDate text as stored, e.g. "D:20240131120000+01'00'".</summary>
        public string CreationDate { get { return Info("CreationDate"); } }
        /// <summary>The /ModDate text as stored.</summary>
        public string ModifyDate { get { return Info("ModDate"); } }

        private byte[] Header
        {
            get
            {
                if (_header == null)
                {
                    using (var fs = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var buf = new byte[(int)Math.Min(4096, fs.Length)];
                        int n = 0, r;
                        while (n < buf.Length && (r = fs.Read(buf, n, buf.Length - n)) > 0) n += r;
                        _header = buf;
                    }
                }
                return _header;
            }
        }

        /// <summary>The version from the file header ("%PDF-1.7" gives "1.7").</summary>
        public string Version
        {
            get
            {
                Match m = Regex.Match(PDObject.Latin1(Header), @"%PDF-(\d+\.\d+)");
                if (m.Success) return m.Groups[1].Value;
                if (_pig != null) return _pig.Version.ToString("0.0", CultureInfo.InvariantCulture);
                return null;
            }
        }

        /// <summary>
        /// True when the first object of the file is a linearization dictionary whose /L equals
        /// the file length, i.e. the file is prepared for fast web view and was not updated since.
        /// </summary>
        public bool Linearized
        {
            get
            {
                var parser = new PDParser(new PDLexer(new PDMemStream(Header)));
                PDObject num = parser.getObj(), gen = parser.getObj(), obj = parser.getObj(), dict = parser.getObj();
                if (!num.IsInt() || !gen.IsInt() || !obj.IsCmd("obj") || !dict.IsDict()) return false;
                PDObject lin = dict.GetDict().Lookup("Linearized");
                PDObject len = dict.GetDict().Lookup("L");
                if (!lin.IsNum() || lin.GetNum() <= 0 || !len.IsNum()) return false;
                return (long)len.GetDouble() == new FileInfo(Filename).Length;
            }
        }

        #endregion

        #region protection

        /// <summary>
        /// The permissions of the /P entry of the encryption dictionary; every permission when the
        /// document is not encrypted.
        /// </summary>
        public UserAccessPermissions UserAccessPermissions
        {
            get
            {
                if (!Encrypted) return UserAccessPermissionsHelper.All;
                PDDictionary enc = _encrypt.GetDict();
                if (enc == null) return UserAccessPermissions.UNKNOWN;
                PDObject p = enc.Lookup("P");
                if (!p.IsNum()) return UserAccessPermissions.UNKNOWN;
                int bits = unchecked((int)(long)p.GetDouble());
                PDObject r = enc.Lookup("R");
                return UserAccessPermissionsHelper.FromP(bits, r.IsInt() ? r.GetInt() : 2);
            }
        }

        /// <summary>
        /// True when the document is encrypted and the owner password is not empty. A document
        /// that needs a user password counts as having an owner password.
        /// </summary>
        public bool IsOwnerPasswordSet
        {
            get
            {
                if (!Encrypted) return false;
                if (IsUserPasswordSet) return true;
                if (_ownerPasswordSet == null)
                {
                    // The empty password opens an owner-password-protected document for reading
                    // only; opening it for changes needs the owner password, which is then set.
                    try
                    {
                        using (PdfSharp.Pdf.IO.PdfReader.Open(Filename, "", PdfSharp.Pdf.IO.PdfDocumentOpenMode.ReadOnly, (PdfSharp.Pdf.IO.PdfReaderOptions)null)) { }
                        try
                        {
                            using (PdfSharp.Pdf.IO.PdfReader.Open(Filename, "", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify, (PdfSharp.Pdf.IO.PdfReaderOptions)null)) { }
                            _ownerPasswordSet = false;
                        }
                        catch
                        {
                            _ownerPasswordSet = true;
                        }
                    }
                    catch
                    {
                        // The security handler could not check the empty password; an encrypted
                        // document is taken to have an owner password.
                        _ownerPasswordSet = true;
                    }
                }
                return _ownerPasswordSet.Value;
            }
        }

        /// <summary>
        /// Finds the encryption dictionary of a file that cannot be opened: the /Encrypt entry of
        /// the last trailer (or cross-reference stream) and the object it refers to. Encryption
        /// dictionaries are never compressed or encrypted themselves.
        /// </summary>
        private static PDObject ReadEncryptDictionaryRaw(byte[] file)
        {
            try
            {
                string text = PDObject.Latin1(file);
                int at = text.LastIndexOf("/Encrypt", StringComparison.Ordinal);
                if (at < 0) return PDObject.NullObject;
                int start = at + "/Encrypt".Length;
                var parser = new PDParser(new PDLexer(new PDMemStream(Slice(file, start, 4096))));
                PDObject value = parser.getObj();
                if (value.IsDict()) return value;
                if (!value.IsRef()) return PDObject.NullObject;
                Match m = null;
                foreach (Match candidate in Regex.Matches(text, @"(?<![0-9])" + value.GetRef().Num + @"\s+" + value.GetRef().Gen + @"\s+obj"))
                    m = candidate;
                if (m == null) return PDObject.NullObject;
                parser = new PDParser(new PDLexer(new PDMemStream(Slice(file, m.Index + m.Length, 8192))));
                value = parser.getObj();
                return value.IsDict() ? value : PDObject.NullObject;
            }
            catch
            {
                return PDObject.NullObject;
            }
        }

        private static byte[] Slice(byte[] data, int start, int max)
        {
            int len = Math.Max(0, Math.Min(max, data.Length - start));
            var b = new byte[len];
            Array.Copy(data, start, b, 0, len);
            return b;
        }

        #endregion
    }
}
