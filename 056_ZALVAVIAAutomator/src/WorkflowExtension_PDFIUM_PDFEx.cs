/*
 * PDFEx carries an open document from either Pdfium or YAPP together with state flags. Its Close
 * either just disposes the Pdfium document or, when changes are pending, saves it beside the
 * original and swaps the files. Disposal runs on a pool thread under a timeout. The file also
 * holds a small cache pair, a destination record, link and font descriptors, and extension methods
 * that follow indirect PDF objects and look up slash-separated dictionary paths.
 */
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net;
using System;
using System.Collections.Generic;
using Patagames.Pdf;
using ZALVAVIA.Automator.Globals;
using System.IO;
using System.ComponentModel.Composition;
using Patagames.Pdf.Enums;
using Zalvavia.YAPP;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    public class PDFEx
    {
        /// <summary>
        /// GetPageCount prefers PdfiumDoc. Close handles PdfiumDoc and YappDoc independently, so
        /// both can be set.
        /// </summary>
        public PdfDocument PdfiumDoc;
        public PDIDocument YappDoc;
        public bool IsUserPasswordSet = false;
        public bool IsSecurityException = false;
        /// <summary>
        /// When true, Close saves through Update instead of only disposing.
        /// </summary>
        public bool IsSaveRequired = false;
        public PdfForms Forms;

        /// <summary>
        /// Returns -1 when no document is loaded.
        /// </summary>
        public int GetPageCount()
        {
            if (PdfiumDoc != null) return PdfiumDoc.Pages.Count;
            else if (YappDoc != null) return YappDoc.PageCount;
            else return -1;
        }

        /// <summary>
        /// The base path for the "_$changed$" and "$org$" side files that Update uses.
        /// </summary>
        public string File = null;
        public Dictionary<string, int> NamedDestinations = new Dictionary<string, int>();
        public bool IsNamedDestinationIssueWithPDFIUM = false;

        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PDF>);
        private static ILog Logger
        {
            get
            {
                return LoggerLazy.Value;
            }
        }

        /// <summary>
        /// With pending changes, the document is saved and swapped in for the original file;
        /// otherwise it is just disposed. A "pdfex" entry is removed only when a Pdfium document
        /// was open. Errors are logged, never thrown; false tells that pending changes were not
        /// written or that closing failed.
        /// </summary>
        public bool Close(Dictionary<string, ActionParam> modParams = null)
        {
            // Stays true unless Update fails or an exception is caught.
            bool closed = true;
            try
            {
                if (PdfiumDoc != null)
                {

                    if (IsSaveRequired)
                    {
                        closed = Update();
                    }
                    else
                    {
                        DisposeThis();
                    }

                    // The "pdfex" entry is removed only inside the Pdfium branch.
                    if (modParams != null &&
                        modParams.ContainsKey("pdfex"))
                    {
                        modParams.Remove("pdfex");
                    }
                }

                // The YAPP document is closed whether or not a Pdfium document was open.
                if (YappDoc != null)
                {
                    YappDoc.Close();
                    Logger.Info("Closed YAPP: " + File);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error closing document: " + File, ex);
                closed = false;
            }


            return closed;
        }

        private void DisposeThis()
        {

            // Holds the worker thread only while Dispose is running. A non-null value after the
            // wait means Dispose did not finish in time.
            System.Threading.Thread killMePlease = null;
            System.Threading.AutoResetEvent _waitHandle = new System.Threading.AutoResetEvent(false);

            System.Threading.WaitCallback starter = new System.Threading.WaitCallback(delegate (object oo)
            {
                // store the thread, so that we are able to kill it, if it hangs upon closing the PDF
                killMePlease = System.Threading.Thread.CurrentThread;
                PdfiumDoc.Dispose();
                Logger.Info("Closed PDFIUM: " + File);

                killMePlease = null;
                _waitHandle.Set();
            });

            System.Threading.ThreadPool.QueueUserWorkItem(starter);

            // Waits at most 7 seconds. A hung Dispose leads to Abort, and any exception from Abort
            // is swallowed.
            _waitHandle.WaitOne(TimeSpan.FromMilliseconds(7000));
            if (killMePlease != null)
            {
                Logger.Error("Timeout in Close/Dispose: " + File);

                try
                {
                    killMePlease.Abort();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stamps Producer and a PDF-format ModificationDate, then saves a full rewrite to File +
        /// "_$changed$". It then disposes the document, forces a collection, and swaps the files in
        /// up to five tries one second apart. Returns true only once the swap completed; a failed
        /// save leaves no side file, so the loop exits false at once.
        /// </summary>
        private bool Update()
        {
            try
            {
                PdfiumDoc.Producer = "ZALVAVIA eValidator";
                TimeSpan ts = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                // Example: an offset of +2:00 gives "+02'00", and -5:30 gives "-05'30" because
                // both parts are taken as absolute values. A zero offset becomes "Z" on the next
                // line.
                string offset = (ts < TimeSpan.Zero ? "-" : "+") + Math.Abs(ts.Hours).ToString("00") + "'" + Math.Abs(ts.Minutes).ToString("00");
                if (ts.Equals(TimeSpan.Zero)) offset = "Z";
                PdfiumDoc.ModificationDate = "D:" + DateTime.Now.ToString("yyyyMMddHHmmss") + offset;
                PdfiumDoc.Save(File + "_$changed$", SaveFlags.NoIncremental | SaveFlags.ObjectStream | SaveFlags.RemoveUnusedObjects, 0);
            }
            catch (Exception ex)
            {
                Logger.Error("Error when saving modified PDF: " + File);
                Logger.Error(ex);
            }
            DisposeThis();
            GC.Collect();

            bool success = false;
            int errors = 0;
            while (!success && errors < 5)
            {
                try
                {
                    if (System.IO.File.Exists(File + "_$changed$"))
                    {
                        // The original is moved aside first; on a failed second move it is moved
                        // back before the next try.
                        System.IO.File.Move(File, File + "$org$");
                        System.IO.File.Move(File + "_$changed$", File);
                        System.IO.File.Delete(File + "$org$");
                        success = true;
                    }
                    else
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error when renaming modified PDF: " + File);
                    Logger.Error(ex);
                    try
                    {
                        if (!System.IO.File.Exists(File) && System.IO.File.Exists(File + "$org$"))
                            System.IO.File.Move(File + "$org$", File);
                    }
                    catch (Exception restoreEx)
                    {
                        Logger.Error(restoreEx);
                    }
                    errors++;
                    System.Threading.Thread.Sleep(1000);
                }
            }
            return success;
        }
    }


    /// <summary>
    /// A document kept open in the Pdfium cache, with the file it was loaded from.
    /// </summary>
    class PDFExCache
    {
        public string file;
        public PDFEx pex;

        public PDFExCache(string f, PDFEx p)
        {
            file = f;
            pex = p;
        }
    }

    public class XDestination
    {
        public int DestPage;
        public string DestType;
        public float DestZoom;

        public XDestination() { }

        public XDestination(int page, string type, float zoom)
        {
            this.DestPage = page;
            this.DestType = type;
            this.DestZoom = zoom;
        }
    }

    public static class WorkflowExtension_pdfium_Extender
    {
        /// <summary>
        /// Follows indirect references until a direct object is reached, disposing each indirect
        /// wrapper along the way. An indirect argument is therefore disposed, and only the returned
        /// value should be used.
        /// </summary>
        public static PdfTypeBase Resolve(this PdfTypeBase o)
        {
            while (o is PdfTypeIndirect)
            {
                PdfTypeBase dispose = (o as PdfTypeIndirect).Direct.Resolve();
                o.Dispose();
                o = dispose;
            }
            return o;
        }

        /// <summary>
        /// Walks a slash-separated key path one level per call. Example: "A/B" looks up "A",
        /// resolves it, requires a dictionary, then looks up "B" with an empty remainder and
        /// returns true. It returns false on a missing key or when a non-dictionary still has path
        /// left; oo then holds the last value reached.
        /// </summary>
        public static bool TryGetValueEx(this PdfTypeDictionary o, string path, out PdfTypeBase oo)
        {
            string p = path.Split('/')[0];
            if (!o.TryGetValue(p, out oo)) return false;
            else
            {
                oo = Resolve(oo);

                if (path.Length >= p.Length + 1)
                    path = path.Substring(p.Length + 1);
                else path = "";

                if (!oo.Is<PdfTypeDictionary>() && path.Length > 0) return false;
                else if (path.Length == 0) return true;

                return TryGetValueEx(oo as PdfTypeDictionary, path, out oo);
            }
        }
    }

    /// <summary>
    /// Single-bit values, so a link can carry several flags. Example: idoc | broken is 384.
    /// </summary>
    [Flags]
    public enum LinkType
    {
        notset = 0,
        unknown = 1,
        iseq = 2,
        iapp = 4,
        xapp = 8,
        extwww = 16,
        extother = 32,
        inactive = 64,
        idoc = 128,
        broken = 256,
        multiaction = 512,
        noinheritzoom = 1024,
        rooted = 2048,
        destproblem = 4096,
        corrupt = 8192,
        newwindow = 16384,
        media = 32768
    }

    public class FontInfo
    {
        public string Name { get; internal set; }
        public bool IsEmbedded { get; internal set; }
        public bool IsSubset { get; internal set; }
        /// <summary>
        /// Computed from Name on each read through BaseFont.IsBuiltInFont.
        /// </summary>
        public bool IsStandard { get { return BaseFont.IsBuiltInFont(Name); } }
        public int Page { get; internal set; }

        /// <summary>
        /// Flags that are false leave empty slots, so an embedded subset font prints as "Name
        /// subset embedded" with a double space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}",
                Name, IsStandard ? "standard" : "", IsSubset ? "subset" : "", IsEmbedded ? "embedded" : "");
        }
    }
}
