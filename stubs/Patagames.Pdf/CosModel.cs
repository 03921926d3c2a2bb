// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the object level of an open document, held by PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf.Net
{
    /// <summary>
    /// The file read by PDFsharp in Import mode, which keeps the object numbers of the file. Edits
    /// go into this model; Write serialises it object by object, so nothing is renumbered or added
    /// (PDFsharp's own Save would renumber, stamp Producer/Creator and add XMP metadata).
    /// </summary>
    internal sealed class CosModel
    {
        private static readonly PropertyInfo TrailerProperty = typeof(Sharp.PdfDocument).GetProperty("Trailer", BindingFlags.NonPublic | BindingFlags.Instance);

        internal readonly Sharp.PdfDocument Doc;
        internal readonly Sharp.PdfDictionary Trailer;
        private List<Sharp.PdfDictionary> _pages;
        private Dictionary<object, int> _pageIndex;

        internal CosModel(byte[] file)
        {
            Doc = Read(file);
            Trailer = (Sharp.PdfDictionary)TrailerProperty.GetValue(Doc);
            KeepUnencryptedStreams(file);
        }

        /// <summary>
        /// PDFsharp decrypted the strings and streams of an encrypted file on reading, but reads
        /// streams stored without encryption as pdfium does not: it leaves a /Crypt filter (already
        /// applied) to the stream filters, which do not know it, and decrypts the metadata streams of
        /// a file with /EncryptMetadata false, whose data is stored as it is. So /Crypt leaves the
        /// filters, and such metadata is taken from a read of the file as stored (its trailers'
        /// /Encrypt renamed, which keeps every offset).
        /// </summary>
        private void KeepUnencryptedStreams(byte[] file)
        {
            Sharp.PdfDictionary encrypt = Resolve(Trailer.Elements["/Encrypt"]) as Sharp.PdfDictionary;
            if (encrypt == null) return;
            bool plainMetadata = Resolve(encrypt.Elements["/EncryptMetadata"]) is Sharp.PdfBoolean flag && !flag.Value;
            Sharp.PdfDocument stored = null;
            foreach (Sharp.PdfDictionary dict in Doc.Internals.GetAllObjects().OfType<Sharp.PdfDictionary>().Where(d => d.Stream != null && d.Reference != null))
            {
                Sharp.PdfItem filter = Resolve(dict.Elements["/Filter"]);
                if (filter is Sharp.PdfName name ? name.Value == "/Crypt" : filter is Sharp.PdfArray filters && filters.Elements.Count > 0 && Resolve(filters.Elements[0]) is Sharp.PdfName first && first.Value == "/Crypt")
                {
                    // Crypt is the first filter of an array (ISO 32000-1, 7.4.10)
                    if (filter is Sharp.PdfArray array && array.Elements.Count > 1)
                    {
                        array.Elements.RemoveAt(0);
                        if (Resolve(dict.Elements["/DecodeParms"]) is Sharp.PdfArray parms && parms.Elements.Count > 0) parms.Elements.RemoveAt(0);
                    }
                    else
                    {
                        dict.Elements.Remove("/Filter");
                        dict.Elements.Remove("/DecodeParms");
                    }
                }
                else if (plainMetadata && dict.Elements.GetName("/Type") == "/Metadata")
                {
                    if (stored == null)
                    {
                        Encoding latin1 = Encoding.GetEncoding(28591);
                        string text = Regex.Replace(latin1.GetString(file), @"/Encrypt(?=\s+[0-9]+\s+[0-9]+\s+R)", "/Encrypx");
                        stored = PdfReader.Open(new MemoryStream(latin1.GetBytes(text)), PdfDocumentOpenMode.Import);
                    }
                    Sharp.PdfDictionary asStored = stored.Internals.GetObject(dict.Reference.ObjectID) as Sharp.PdfDictionary;
                    if (asStored != null && asStored.Stream != null) dict.Stream.Value = asStored.Stream.Value;
                }
            }
        }

        /// <summary>Reads a file; one PDFsharp cannot read as it is is read with a rebuilt cross-reference table.</summary>
        private static Sharp.PdfDocument Read(byte[] file)
        {
            try
            {
                return PdfReader.Open(new MemoryStream(file), PdfDocumentOpenMode.Import);
            }
            catch (Exception unreadable)
            {
                try
                {
                    return PdfReader.Open(new MemoryStream(RebuildCrossReference(file)), PdfDocumentOpenMode.Import);
                }
                catch (Exception)
                {
                    throw new InvalidDataException("PDFsharp could not read the objects of the document", unreadable);
                }
            }
        }

        /// <summary>
        /// The file with a cross-reference table rebuilt from the "n g obj" headers found in it (the
        /// last one of a number counts) and the last trailer (without one, /Root is the last
        /// catalog found), appended as a new section. For files PDFsharp cannot read as they are,
        /// e.g. with wrong offsets; objects inside object streams are not found this way.
        /// </summary>
        internal static byte[] RebuildCrossReference(byte[] file)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string text = latin1.GetString(file);
            SortedDictionary<int, KeyValuePair<int, int>> found = new SortedDictionary<int, KeyValuePair<int, int>>();
            foreach (Match m in Regex.Matches(text, @"(?<![0-9])([0-9]{1,9})\s+([0-9]{1,5})\s+obj\b"))
                found[int.Parse(m.Groups[1].Value)] = new KeyValuePair<int, int>(m.Index, int.Parse(m.Groups[2].Value));
            if (found.Count == 0) throw new InvalidDataException("No objects found");

            string entries = null;
            int trailer = text.LastIndexOf("trailer", StringComparison.Ordinal);
            int start = trailer < 0 ? -1 : text.IndexOf("<<", trailer, StringComparison.Ordinal);
            if (start >= 0)
            {
                int depth = 0;
                for (int i = start; i + 1 < text.Length; i++)
                {
                    if (text[i] == '<' && text[i + 1] == '<') { depth++; i++; }
                    else if (text[i] == '>' && text[i + 1] == '>' && --depth == 0) { entries = text.Substring(start + 2, i - start - 2); break; }
                }
            }
            if (entries == null)
            {
                foreach (KeyValuePair<int, KeyValuePair<int, int>> obj in found.Reverse())
                {
                    int end = text.IndexOf("endobj", obj.Value.Key, StringComparison.Ordinal);
                    if (end > 0 && Regex.IsMatch(text.Substring(obj.Value.Key, end - obj.Value.Key), @"/Type\s*/Catalog\b"))
                    {
                        entries = "/Root " + obj.Key + " " + obj.Value.Value + " R";
                        break;
                    }
                }
                if (entries == null) throw new InvalidDataException("No trailer and no catalog found");
            }
            entries = Regex.Replace(entries, @"/(Size|Prev|XRefStm)\s+[0-9]+", "");
            entries = Regex.Replace(entries, @"/[A-Za-z]+\s+([0-9]+)\s+[0-9]+\s+R", m => found.ContainsKey(int.Parse(m.Groups[1].Value)) ? m.Value : "");

            int max = found.Keys.Last();
            StringBuilder section = new StringBuilder("\nxref\n0 ").Append(max + 1).Append('\n');
            section.Append("0000000000 65535 f \n");
            for (int n = 1; n <= max; n++)
            {
                KeyValuePair<int, int> obj;
                if (found.TryGetValue(n, out obj)) section.AppendFormat("{0:D10} {1:D5} n \n", obj.Key, obj.Value);
                else section.Append("0000000000 00001 f \n");
            }
            section.Append("trailer\n<< /Size ").Append(max + 1).Append(' ').Append(entries).Append(" >>\nstartxref\n").Append(file.Length + 1).Append("\n%%EOF\n");
            byte[] appended = latin1.GetBytes(section.ToString());
            byte[] repaired = new byte[file.Length + appended.Length];
            Buffer.BlockCopy(file, 0, repaired, 0, file.Length);
            Buffer.BlockCopy(appended, 0, repaired, file.Length, appended.Length);
            return repaired;
        }

        internal static Sharp.PdfItem Resolve(Sharp.PdfItem item)
        {
            return item is PdfReference reference ? reference.Value : item;
        }

        internal Sharp.PdfObject GetObject(int objectNumber)
        {
            return objectNumber > 0 ? Doc.Internals.GetObject(new Sharp.PdfObjectID(objectNumber)) : null;
        }

        internal Sharp.PdfDictionary Root
        {
            get { return Resolve(Trailer.Elements["/Root"]) as Sharp.PdfDictionary; }
        }

        /// <summary>The Info dictionary; with create, a missing one is added to the trailer.</summary>
        internal Sharp.PdfDictionary Info(bool create)
        {
            Sharp.PdfDictionary info = Resolve(Trailer.Elements["/Info"]) as Sharp.PdfDictionary;
            if (info == null && create)
            {
                info = new Sharp.PdfDictionary(Doc);
                Doc.Internals.AddObject(info);
                Trailer.Elements["/Info"] = info.Reference;
            }
            return info;
        }

        /// <summary>The page dictionaries in page order: the leaves of the page tree, each node visited once.</summary>
        internal List<Sharp.PdfDictionary> Pages
        {
            get
            {
                if (_pages == null)
                {
                    List<Sharp.PdfDictionary> pages = new List<Sharp.PdfDictionary>();
                    HashSet<object> seen = new HashSet<object>(ReferenceComparer.Instance);
                    Stack<Sharp.PdfDictionary> todo = new Stack<Sharp.PdfDictionary>();
                    Sharp.PdfDictionary top = Root == null ? null : Resolve(Root.Elements["/Pages"]) as Sharp.PdfDictionary;
                    if (top != null) todo.Push(top);
                    while (todo.Count > 0)
                    {
                        Sharp.PdfDictionary node = todo.Pop();
                        if (!seen.Add(node)) continue;
                        if (Resolve(node.Elements["/Kids"]) is Sharp.PdfArray kids)
                        {
                            for (int i = kids.Elements.Count - 1; i >= 0; i--)
                                if (Resolve(kids.Elements[i]) is Sharp.PdfDictionary kid) todo.Push(kid);
                        }
                        else if (node.Elements.GetName("/Type") != "/Pages")
                        {
                            pages.Add(node);
                        }
                    }
                    _pageIndex = new Dictionary<object, int>(ReferenceComparer.Instance);
                    for (int i = 0; i < pages.Count; i++)
                        if (!_pageIndex.ContainsKey(pages[i])) _pageIndex.Add(pages[i], i);
                    _pages = pages;
                }
                return _pages;
            }
        }

        /// <summary>The MediaBox of a page, taken over from the page tree when the page has none; null when none is found.</summary>
        internal Sharp.PdfArray InheritedMediaBox(int pageIndex)
        {
            HashSet<object> seen = new HashSet<object>(ReferenceComparer.Instance);
            for (Sharp.PdfDictionary node = Pages[pageIndex]; node != null && seen.Add(node); node = Resolve(node.Elements["/Parent"]) as Sharp.PdfDictionary)
                if (Resolve(node.Elements["/MediaBox"]) is Sharp.PdfArray box && box.Elements.Count == 4) return box;
            return null;
        }

        /// <summary>The index of the page the item is (or refers to); a number is taken as a page index; else -1.</summary>
        internal int PageIndexOf(Sharp.PdfItem item)
        {
            item = Resolve(item);
            if (item is Sharp.PdfInteger number) return number.Value;
            if (item == null || Pages == null) return -1;
            int index;
            return _pageIndex.TryGetValue(item, out index) ? index : -1;
        }

        /// <summary>
        /// Looks a name up in the Dests name tree of the Names dictionary, then in the Dests
        /// dictionary of the catalog (both read once; the first entry of a name counts). Gives the
        /// destination array; a value of the form &lt;&lt;/D [...]&gt;&gt; gives its D array, whose
        /// parent is then that dictionary, else the parent is the node that lists the name.
        /// </summary>
        internal Sharp.PdfArray FindNamedDestination(string name)
        {
            if (name == null) return null;
            if (_namedDestinations == null) _namedDestinations = ReadNamedDestinations();
            KeyValuePair<Sharp.PdfItem, Sharp.PdfItem> entry;
            if (!_namedDestinations.TryGetValue(name, out entry)) return null;
            Sharp.PdfItem value = Resolve(entry.Key);
            Sharp.PdfItem holder = entry.Value;
            if (value is Sharp.PdfDictionary withD)
            {
                holder = withD;
                value = Resolve(withD.Elements["/D"]);
            }
            Sharp.PdfArray array = value as Sharp.PdfArray;
            if (array != null) Handles.SetParent(array, holder);
            return array;
        }

        private Dictionary<string, KeyValuePair<Sharp.PdfItem, Sharp.PdfItem>> _namedDestinations;

        /// <summary>Name, value and the dictionary that lists it, for every named destination.</summary>
        private Dictionary<string, KeyValuePair<Sharp.PdfItem, Sharp.PdfItem>> ReadNamedDestinations()
        {
            Dictionary<string, KeyValuePair<Sharp.PdfItem, Sharp.PdfItem>> found = new Dictionary<string, KeyValuePair<Sharp.PdfItem, Sharp.PdfItem>>();
            Sharp.PdfDictionary root = Root;
            if (root == null) return found;
            if (Resolve(root.Elements["/Names"]) is Sharp.PdfDictionary names && Resolve(names.Elements["/Dests"]) is Sharp.PdfDictionary tree)
            {
                HashSet<object> seen = new HashSet<object>(ReferenceComparer.Instance);
                Stack<Sharp.PdfDictionary> todo = new Stack<Sharp.PdfDictionary>();
                todo.Push(tree);
                while (todo.Count > 0)
                {
                    Sharp.PdfDictionary node = todo.Pop();
                    if (!seen.Add(node)) continue;
                    if (Resolve(node.Elements["/Names"]) is Sharp.PdfArray pairs)
                    {
                        for (int i = 0; i + 1 < pairs.Elements.Count; i += 2)
                        {
                            string key = TextString.Of(Resolve(pairs.Elements[i]));
                            if (key != null && !found.ContainsKey(key)) found.Add(key, new KeyValuePair<Sharp.PdfItem, Sharp.PdfItem>(pairs.Elements[i + 1], node));
                        }
                    }
                    if (Resolve(node.Elements["/Kids"]) is Sharp.PdfArray kids)
                        for (int i = kids.Elements.Count - 1; i >= 0; i--)
                            if (Resolve(kids.Elements[i]) is Sharp.PdfDictionary kid) todo.Push(kid);
                }
            }
            if (Resolve(root.Elements["/Dests"]) is Sharp.PdfDictionary dests)
                foreach (string key in dests.Elements.Keys.ToList())
                    if (!found.ContainsKey(key.TrimStart('/'))) found.Add(key.TrimStart('/'), new KeyValuePair<Sharp.PdfItem, Sharp.PdfItem>(dests.Elements[key], dests));
            return found;
        }

        /// <summary>
        /// Takes over the page content pdfium regenerated (PdfPage.GenerateContent): saved is
        /// pdfium's full save of its copy without encryption, which keeps the object numbers. Of
        /// each regenerated page only Contents and Resources are taken, so edits made here to the
        /// page stay. Everything they reach is copied from pdfium's version into the object of the
        /// same number (or a new object), except streams reached through Resources (fonts, images,
        /// forms), which pdfium leaves as they are and which stay this model's own.
        /// </summary>
        internal void ApplyUpdate(byte[] saved, IEnumerable<int> pageIndexes)
        {
            Update update = new Update
            {
                Source = Read(saved),
                Existing = new HashSet<int>(Doc.Internals.GetAllObjects().Where(o => o.Reference != null).Select(o => o.Reference.ObjectNumber)),
            };
            foreach (int index in pageIndexes)
            {
                Sharp.PdfDictionary page = Pages[index];
                if (page.Reference == null) continue;
                Sharp.PdfDictionary from = update.Source.Internals.GetObject(page.Reference.ObjectID) as Sharp.PdfDictionary;
                if (from == null) continue;
                if (from.Elements.ContainsKey("/Contents")) page.Elements["/Contents"] = Import(from.Elements["/Contents"], true, update);
                if (from.Elements.ContainsKey("/Resources")) page.Elements["/Resources"] = Import(from.Elements["/Resources"], false, update);
            }
        }

        private sealed class Update
        {
            internal Sharp.PdfDocument Source;
            internal HashSet<int> Existing;
            internal readonly HashSet<int> Copied = new HashSet<int>();
            internal readonly Dictionary<int, Sharp.PdfItem> Added = new Dictionary<int, Sharp.PdfItem>();
        }

        private Sharp.PdfItem Import(Sharp.PdfItem item, bool content, Update update)
        {
            if (item is PdfReference reference)
            {
                int number = reference.ObjectNumber;
                Sharp.PdfObject target = reference.Value;
                if (update.Existing.Contains(number))
                {
                    Sharp.PdfObject own = GetObject(number);
                    bool stream = target is Sharp.PdfDictionary dict && dict.Stream != null;
                    if ((content || !stream) && target != null && own.GetType() == target.GetType() && update.Copied.Add(number))
                    {
                        if (own is Sharp.PdfDictionary ownDict) ownDict.Elements.Clear();
                        if (own is Sharp.PdfArray ownArray) ownArray.Elements.Clear();
                        Fill(own, target, content, update);
                    }
                    return own.Reference;
                }
                Sharp.PdfItem copy;
                if (!update.Added.TryGetValue(number, out copy))
                {
                    if (target is Sharp.PdfDictionary || target is Sharp.PdfArray)
                    {
                        Sharp.PdfObject shell = target is Sharp.PdfDictionary ? (Sharp.PdfObject)new Sharp.PdfDictionary(Doc) : new Sharp.PdfArray(Doc);
                        Doc.Internals.AddObject(shell);
                        copy = shell.Reference;
                        update.Added[number] = copy;
                        Fill(shell, target, content, update);
                    }
                    else
                    {
                        copy = target == null ? (Sharp.PdfItem)Sharp.PdfNull.Value : target.Clone();
                        update.Added[number] = copy;
                    }
                }
                return copy;
            }
            if (item is Sharp.PdfDictionary || item is Sharp.PdfArray)
            {
                Sharp.PdfObject shell = item is Sharp.PdfDictionary ? (Sharp.PdfObject)new Sharp.PdfDictionary(Doc) : new Sharp.PdfArray(Doc);
                Fill(shell, (Sharp.PdfObject)item, content, update);
                return shell;
            }
            return item.Clone();
        }

        private void Fill(Sharp.PdfObject to, Sharp.PdfObject from, bool content, Update update)
        {
            if (to is Sharp.PdfDictionary toDict)
            {
                Sharp.PdfDictionary fromDict = (Sharp.PdfDictionary)from;
                foreach (string key in fromDict.Elements.Keys.ToList())
                    toDict.Elements[key] = Import(fromDict.Elements[key], content, update);
                if (fromDict.Stream != null)
                {
                    if (toDict.Stream == null) toDict.CreateStream(fromDict.Stream.Value);
                    else toDict.Stream.Value = fromDict.Stream.Value;
                    toDict.Elements["/Length"] = new Sharp.PdfInteger(fromDict.Stream.Value.Length);
                }
            }
            else
            {
                foreach (Sharp.PdfItem element in ((Sharp.PdfArray)from).Elements)
                    ((Sharp.PdfArray)to).Elements.Add(Import(element, content, update));
            }
        }

        /// <summary>
        /// Writes the model as a new file: header, the indirect objects in number order (with
        /// RemoveUnusedObjects only those reachable from the trailer), cross-reference table and
        /// trailer. PDFsharp decrypted the file on reading, so it is written without encryption and
        /// the trailer loses /Encrypt.
        /// </summary>
        internal void Write(string path, SaveFlags flags, int version)
        {
            Sharp.PdfDictionary trailer = new Sharp.PdfDictionary(Doc);
            string[] dropped = { "/Size", "/Prev", "/XRefStm", "/Encrypt", "/Type", "/W", "/Index", "/Filter", "/DecodeParms", "/Length", "/DL" };
            foreach (string key in Trailer.Elements.Keys.ToList())
                if (!dropped.Contains(key)) trailer.Elements[key] = Trailer.Elements[key];

            List<Sharp.PdfObject> objects;
            if ((flags & SaveFlags.RemoveUnusedObjects) == SaveFlags.RemoveUnusedObjects)
                objects = Reachable(trailer);
            else
            {
                Sharp.PdfItem encrypt = Resolve(Trailer.Elements["/Encrypt"]);
                objects = Doc.Internals.GetAllObjects().Where(o => o.Reference != null && !ReferenceEquals(o, encrypt)).ToList();
            }
            objects.Sort((x, y) => x.Reference.ObjectNumber.CompareTo(y.Reference.ObjectNumber));

            int max = objects.Count == 0 ? 0 : objects[objects.Count - 1].Reference.ObjectNumber;
            trailer.Elements["/Size"] = new Sharp.PdfInteger(max + 1);
            if (version <= 0) version = Doc.Version;

            using (MemoryStream output = new MemoryStream())
            {
                Encoding latin1 = Encoding.GetEncoding(28591);
                byte[] header = latin1.GetBytes("%PDF-" + (version / 10) + "." + (version % 10) + "\n%\u00e2\u00e3\u00cf\u00d3\n");
                output.Write(header, 0, header.Length);

                Dictionary<int, long> offsets = new Dictionary<int, long>();
                Dictionary<int, int> generations = new Dictionary<int, int>();
                foreach (Sharp.PdfObject obj in objects)
                {
                    int number = obj.Reference.ObjectNumber;
                    if (offsets.ContainsKey(number)) continue;
                    offsets[number] = output.Position;
                    generations[number] = obj.Reference.GenerationNumber;
                    Doc.Internals.WriteObject(output, obj);
                }

                long xref = output.Position;
                StringBuilder table = new StringBuilder();
                table.Append("xref\n0 ").Append(max + 1).Append('\n');
                List<int> free = Enumerable.Range(1, max).Where(n => !offsets.ContainsKey(n)).ToList();
                table.AppendFormat("{0:D10} 65535 f \n", free.Count > 0 ? free[0] : 0);
                for (int n = 1, f = 0; n <= max; n++)
                {
                    if (offsets.ContainsKey(n)) table.AppendFormat("{0:D10} {1:D5} n \n", offsets[n], generations[n]);
                    else table.AppendFormat("{0:D10} 00001 f \n", ++f < free.Count ? free[f] : 0);
                }
                table.Append("trailer\n");
                byte[] bytes = latin1.GetBytes(table.ToString());
                output.Write(bytes, 0, bytes.Length);
                Doc.Internals.WriteObject(output, trailer);
                bytes = latin1.GetBytes("\nstartxref\n" + xref + "\n%%EOF\n");
                output.Write(bytes, 0, bytes.Length);
                File.WriteAllBytes(path, output.ToArray());
            }
        }

        private static List<Sharp.PdfObject> Reachable(Sharp.PdfDictionary trailer)
        {
            HashSet<object> seen = new HashSet<object>(ReferenceComparer.Instance);
            List<Sharp.PdfObject> found = new List<Sharp.PdfObject>();
            Stack<Sharp.PdfItem> todo = new Stack<Sharp.PdfItem>();
            todo.Push(trailer);
            while (todo.Count > 0)
            {
                Sharp.PdfItem item = todo.Pop();
                if (item is PdfReference reference)
                {
                    Sharp.PdfObject target = reference.Value;
                    if (target == null || !seen.Add(target)) continue;
                    found.Add(target);
                    item = target;
                }
                if (item is Sharp.PdfDictionary dict)
                    foreach (Sharp.PdfItem value in dict.Elements.Values) todo.Push(value);
                else if (item is Sharp.PdfArray array)
                    foreach (Sharp.PdfItem value in array.Elements) todo.Push(value);
            }
            return found;
        }

        /// <summary>Compares objects by identity.</summary>
        internal sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
