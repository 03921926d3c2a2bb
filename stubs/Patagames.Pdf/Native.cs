// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the calls into native pdfium (libpdfium.so from bblanchon.PDFium.Linux).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Patagames.Pdf
{
    /// <summary>
    /// P/Invoke declarations of the pdfium functions the stand-in uses. "unsigned long" is 64 bits on
    /// the 64-bit Linux targets (x64, arm64), hence ulong.
    /// </summary>
    internal static class Native
    {
        private const string Lib = "pdfium";

        [DllImport(Lib)] internal static extern void FPDF_InitLibrary();
        [DllImport(Lib)] internal static extern ulong FPDF_GetLastError();
        [DllImport(Lib)] internal static extern IntPtr FPDF_LoadDocument(byte[] utf8Path, byte[] password);
        [DllImport(Lib)] internal static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport(Lib)] internal static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport(Lib)] internal static extern int FPDF_GetFileVersion(IntPtr document, out int fileVersion);
        [DllImport(Lib)] internal static extern ulong FPDF_GetDocPermissions(IntPtr document);
        [DllImport(Lib)] internal static extern int FPDF_GetFormType(IntPtr document);
        [DllImport(Lib)] internal static extern int FPDF_SaveAsCopy(IntPtr document, ref FileWrite fileWrite, ulong flags);

        [DllImport(Lib)] internal static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);
        [DllImport(Lib)] internal static extern void FPDF_ClosePage(IntPtr page);
        [DllImport(Lib)] internal static extern float FPDF_GetPageWidthF(IntPtr page);
        [DllImport(Lib)] internal static extern float FPDF_GetPageHeightF(IntPtr page);
        [DllImport(Lib)] internal static extern int FPDFPage_GetRotation(IntPtr page);
        [DllImport(Lib)] internal static extern int FPDFPage_GetMediaBox(IntPtr page, out float left, out float bottom, out float right, out float top);
        [DllImport(Lib)] internal static extern int FPDFPage_GenerateContent(IntPtr page);

        [DllImport(Lib)] internal static extern IntPtr FPDFText_LoadPage(IntPtr page);
        [DllImport(Lib)] internal static extern void FPDFText_ClosePage(IntPtr textPage);
        [DllImport(Lib)] internal static extern int FPDFText_CountChars(IntPtr textPage);
        [DllImport(Lib)] internal static extern int FPDFText_GetText(IntPtr textPage, int startIndex, int count, [Out] ushort[] result);
        [DllImport(Lib)] internal static extern int FPDFText_GetBoundedText(IntPtr textPage, double left, double top, double right, double bottom, [Out] ushort[] buffer, int bufferLength);
        [DllImport(Lib)] internal static extern IntPtr FPDFText_FindStart(IntPtr textPage, byte[] utf16z, ulong flags, int startIndex);
        [DllImport(Lib)] internal static extern int FPDFText_FindNext(IntPtr handle);
        [DllImport(Lib)] internal static extern int FPDFText_GetSchResultIndex(IntPtr handle);
        [DllImport(Lib)] internal static extern int FPDFText_GetSchCount(IntPtr handle);
        [DllImport(Lib)] internal static extern void FPDFText_FindClose(IntPtr handle);
        [DllImport(Lib)] internal static extern int FPDFText_CountRects(IntPtr textPage, int startIndex, int count);
        [DllImport(Lib)] internal static extern int FPDFText_GetRect(IntPtr textPage, int rectIndex, out double left, out double top, out double right, out double bottom);

        [DllImport(Lib)] internal static extern int FPDFPage_CountObjects(IntPtr page);
        [DllImport(Lib)] internal static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);
        [DllImport(Lib)] internal static extern int FPDFPageObj_GetType(IntPtr pageObject);
        [DllImport(Lib)] internal static extern int FPDFPageObj_GetBounds(IntPtr pageObject, out float left, out float bottom, out float right, out float top);
        [DllImport(Lib)] internal static extern int FPDFPageObj_GetFillColor(IntPtr pageObject, out uint r, out uint g, out uint b, out uint a);
        [DllImport(Lib)] internal static extern int FPDFPageObj_SetFillColor(IntPtr pageObject, uint r, uint g, uint b, uint a);
        [DllImport(Lib)] internal static extern int FPDFPageObj_GetMatrix(IntPtr pageObject, out Matrix matrix);
        [DllImport(Lib)] internal static extern ulong FPDFTextObj_GetText(IntPtr textObject, IntPtr textPage, byte[] buffer, ulong length);
        [DllImport(Lib)] internal static extern int FPDFTextObj_GetFontSize(IntPtr textObject, out float size);

        [DllImport(Lib)] internal static extern int FPDFPage_GetAnnotCount(IntPtr page);
        [DllImport(Lib)] internal static extern IntPtr FPDFPage_GetAnnot(IntPtr page, int index);
        [DllImport(Lib)] internal static extern void FPDFPage_CloseAnnot(IntPtr annot);
        [DllImport(Lib)] internal static extern int FPDFAnnot_GetSubtype(IntPtr annot);
        [DllImport(Lib)] internal static extern int FPDFAnnot_GetRect(IntPtr annot, out FS_RECTF rect);
        [DllImport(Lib)] internal static extern ulong FPDFAnnot_GetFormFieldName(IntPtr form, IntPtr annot, byte[] buffer, ulong length);
        [DllImport(Lib)] internal static extern ulong FPDFAnnot_GetFormFieldValue(IntPtr form, IntPtr annot, byte[] buffer, ulong length);

        [DllImport(Lib)] internal static extern IntPtr FPDFDOC_InitFormFillEnvironment(IntPtr document, IntPtr formInfo);
        [DllImport(Lib)] internal static extern void FPDFDOC_ExitFormFillEnvironment(IntPtr form);

        [DllImport(Lib)] internal static extern int FPDFDoc_GetAttachmentCount(IntPtr document);
        [DllImport(Lib)] internal static extern IntPtr FPDFDoc_GetAttachment(IntPtr document, int index);
        [DllImport(Lib)] internal static extern int FPDFDoc_DeleteAttachment(IntPtr document, int index);
        [DllImport(Lib)] internal static extern ulong FPDFAttachment_GetName(IntPtr attachment, byte[] buffer, ulong length);

        [DllImport(Lib)] internal static extern ulong FPDF_CountNamedDests(IntPtr document);
        [DllImport(Lib)] internal static extern IntPtr FPDF_GetNamedDest(IntPtr document, int index, byte[] buffer, ref long bufferLength);
        [DllImport(Lib)] internal static extern int FPDFDest_GetDestPageIndex(IntPtr document, IntPtr dest);
        [DllImport(Lib)] internal static extern ulong FPDFDest_GetView(IntPtr dest, out ulong numParams, [Out] float[] param);

        internal const int ERR_FILE = 2, ERR_FORMAT = 3, ERR_PASSWORD = 4, ERR_SECURITY = 5;
        internal const int PAGEOBJ_TEXT = 1;
        internal const int ANNOT_LINK = 2, ANNOT_WIDGET = 20;
        internal const ulong SAVE_REMOVE_SECURITY = 3;

        [StructLayout(LayoutKind.Sequential)]
        internal struct Matrix { public float a, b, c, d, e, f; }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int WriteBlock(IntPtr self, IntPtr data, ulong size);

        [StructLayout(LayoutKind.Sequential)]
        internal struct FileWrite { public int version; public IntPtr writeBlock; }

        internal static byte[] Utf8Z(string s) { return s == null ? null : Encoding.UTF8.GetBytes(s + "\0"); }

        internal static byte[] Utf16Z(string s) { return Encoding.Unicode.GetBytes((s ?? "") + "\0"); }

        /// <summary>UTF-16LE bytes with a terminating zero, as pdfium fills its FPDF_WCHAR buffers.</summary>
        internal static string FromUtf16(byte[] buffer, ulong byteCount)
        {
            int n = (int)Math.Min((ulong)buffer.Length, byteCount);
            string s = Encoding.Unicode.GetString(buffer, 0, n - n % 2);
            int z = s.IndexOf('\0');
            return z >= 0 ? s.Substring(0, z) : s;
        }

        /// <summary>Calls a pdfium "fill this UTF-16 buffer" function twice: once for the size, once for the text.</summary>
        internal static string ReadWide(Func<byte[], ulong, ulong> call)
        {
            ulong size = call(null, 0);
            if (size <= 2) return "";
            byte[] buffer = new byte[size];
            return FromUtf16(buffer, call(buffer, size));
        }
    }
}
