// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the document, opened by native pdfium, with its object level in PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf.Net
{
    /// <summary>
    /// A PDF document. Pages, text, page objects, annotations, forms, attachments, named
    /// destinations, permissions and version come from native pdfium; Root, Trailer, Info and the
    /// dictionaries behind pages, bookmarks and links come from the PDFsharp object model, which
    /// is read on first use and is what Save writes.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private static readonly Dictionary<IntPtr, WeakReference> Open = new Dictionary<IntPtr, WeakReference>();

        private IntPtr _handle;
        private readonly string _path;
        private CosModel _cos;
        private PdfPageCollection _pages;
        private PdfForms _forms;
        private PdfDestinationCollections _namedDestinations;
        internal readonly HashSet<int> RegeneratedPages = new HashSet<int>();

        private PdfDocument(IntPtr handle, string path)
        {
            _handle = handle;
            _path = path;
        }

        /// <summary>Opens a file with FPDF_LoadDocument; forms, when given, get pdfium's form environment for this document.</summary>
        public static PdfDocument Load(string path, PdfForms forms)
        {
            PdfCommon.EnsureInitialized();
            // pdfium opens the file itself, past Mono's mapping of Windows paths: backslashes become slashes
            IntPtr handle = Native.FPDF_LoadDocument(Native.Utf8Z(Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path), null);
            if (handle == IntPtr.Zero)
            {
                ulong error = Native.FPDF_GetLastError();
                switch ((int)error)
                {
                    case Native.ERR_PASSWORD: throw new InvalidPasswordException("The document needs a password: " + path);
                    case Native.ERR_SECURITY: throw new UnsupportedSecuritySchemeException("Unsupported security scheme: " + path);
                    case Native.ERR_FILE: throw new FileNotFoundException("pdfium could not open the file", path);
                    default: throw new InvalidDataException("pdfium could not load the document (error " + error + "): " + path);
                }
            }
            PdfDocument document = new PdfDocument(handle, path);
            lock (Open) Open[handle] = new WeakReference(document);
            if (forms != null)
            {
                document._forms = forms;
                forms.Attach(document);
            }
            return document;
        }

        internal static PdfDocument FromHandle(IntPtr handle)
        {
            lock (Open)
            {
                WeakReference reference;
                return Open.TryGetValue(handle, out reference) ? reference.Target as PdfDocument : null;
            }
        }

        internal IntPtr Ptr
        {
            get
            {
                if (_handle == IntPtr.Zero) throw new ObjectDisposedException("PdfDocument");
                return _handle;
            }
        }

        /// <summary>The object model, read by PDFsharp on first use.</summary>
        internal CosModel Cos
        {
            get
            {
                if (_cos == null) _cos = new CosModel(File.ReadAllBytes(_path));
                return _cos;
            }
        }

        /// <summary>The pdfium document handle.</summary>
        public IntPtr Handle
        {
            get { return _handle; }
        }

        public PdfPageCollection Pages
        {
            get { return _pages ?? (_pages = new PdfPageCollection(this)); }
        }

        public PdfTypeDictionary Root
        {
            get { return new PdfTypeDictionary(Cos.Root); }
        }

        public PdfTypeDictionary Trailer
        {
            get { return new PdfTypeDictionary(Cos.Trailer); }
        }

        /// <summary>The Info dictionary; a document without one gets an empty one.</summary>
        public PdfTypeDictionary Info
        {
            get { return new PdfTypeDictionary(Cos.Info(true)); }
        }

        /// <summary>The top-level outline items.</summary>
        public PdfBookmarkCollections Bookmarks
        {
            get { return new PdfBookmarkCollections(this, Cos.Root == null ? null : CosModel.Resolve(Cos.Root.Elements["/Outlines"]) as Sharp.PdfDictionary); }
        }

        public PdfDestinationCollections NamedDestinations
        {
            get { return _namedDestinations ?? (_namedDestinations = new PdfDestinationCollections(this)); }
        }

        public PdfAttachmentCollection Attachments
        {
            get { return new PdfAttachmentCollection(this); }
        }

        /// <summary>The permission bits of the security handler (FPDF_GetDocPermissions); all set without encryption.</summary>
        public uint Permission
        {
            get { return (uint)Native.FPDF_GetDocPermissions(Ptr); }
        }

        /// <summary>The file version as pdfium reports it, e.g. 17 for 1.7.</summary>
        public int Version
        {
            get
            {
                int version;
                return Native.FPDF_GetFileVersion(Ptr, out version) != 0 ? version : 0;
            }
        }

        public string Title { get { return GetInfo("Title"); } set { SetInfo("Title", value); } }
        public string Author { get { return GetInfo("Author"); } set { SetInfo("Author", value); } }
        public string Subject { get { return GetInfo("Subject"); } set { SetInfo("Subject", value); } }
        public string Keywords { get { return GetInfo("Keywords"); } set { SetInfo("Keywords", value); } }
        public string Creator { get { return GetInfo("Creator"); } set { SetInfo("Creator", value); } }
        public string Producer { get { return GetInfo("Producer"); } set { SetInfo("Producer", value); } }
        /// <summary>The date text as stored, e.g. "D:20240101120000+01'00".</summary>
        public string CreationDate { get { return GetInfo("CreationDate"); } set { SetInfo("CreationDate", value); } }
        /// <summary>The ModDate entry as stored.</summary>
        public string ModificationDate { get { return GetInfo("ModDate"); } set { SetInfo("ModDate", value); } }

        /// <summary>An Info entry as text, "" when there is none.</summary>
        private string GetInfo(string key)
        {
            Sharp.PdfDictionary info = Cos.Info(false);
            if (info == null || !info.Elements.ContainsKey("/" + key)) return "";
            return TextString.Of(CosModel.Resolve(info.Elements["/" + key])) ?? "";
        }

        private void SetInfo(string key, string value)
        {
            Info.SetAt(key, PdfTypeString.Create(value ?? "", false, false));
        }

        /// <summary>
        /// Writes the document to path. Content that pdfium regenerated (PdfPage.GenerateContent) is
        /// first taken over from a save of pdfium's copy into the object model; the object model
        /// is then written whole (see SaveFlags). version 0 keeps the file's version, e.g. 17 writes
        /// a 1.7 header.
        /// </summary>
        public void Save(string path, SaveFlags flags, int version)
        {
            if (RegeneratedPages.Count > 0)
            {
                Cos.ApplyUpdate(SaveNative(Native.SAVE_REMOVE_SECURITY), RegeneratedPages);
                RegeneratedPages.Clear();
            }
            Cos.Write(path, flags, version);
        }

        private byte[] SaveNative(ulong flags)
        {
            MemoryStream output = new MemoryStream();
            Native.WriteBlock write = (self, data, size) =>
            {
                byte[] block = new byte[size];
                Marshal.Copy(data, block, 0, (int)size);
                output.Write(block, 0, block.Length);
                return 1;
            };
            Native.FileWrite fileWrite = new Native.FileWrite { version = 1, writeBlock = Marshal.GetFunctionPointerForDelegate(write) };
            int ok = Native.FPDF_SaveAsCopy(Ptr, ref fileWrite, flags);
            GC.KeepAlive(write);
            if (ok == 0) throw new IOException("pdfium could not save the document: " + _path);
            return output.ToArray();
        }

        public void Dispose()
        {
            if (_handle == IntPtr.Zero) return;
            if (_pages != null) _pages.CloseAll();
            if (_forms != null) _forms.Detach();
            lock (Open) Open.Remove(_handle);
            Native.FPDF_CloseDocument(_handle);
            _handle = IntPtr.Zero;
            _cos = null;
        }
    }

    /// <summary>The pages by index; the same PdfPage object is handed out for an index, loaded again after Dispose.</summary>
    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        private readonly PdfDocument _document;
        private readonly Dictionary<int, PdfPage> _pages = new Dictionary<int, PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            _document = document;
        }

        public int Count
        {
            get { return Native.FPDF_GetPageCount(_document.Ptr); }
        }

        public PdfPage this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException("index");
                PdfPage page;
                if (!_pages.TryGetValue(index, out page))
                {
                    page = new PdfPage(_document, index);
                    _pages[index] = page;
                }
                return page;
            }
        }

        internal void CloseAll()
        {
            foreach (PdfPage page in _pages.Values) page.Dispose();
            _pages.Clear();
        }

        public IEnumerator<PdfPage> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
