// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): enumerations.
using System;

namespace Patagames.Pdf.Enums
{
    /// <summary>How PdfDocument.Save writes the file.</summary>
    [Flags]
    public enum SaveFlags
    {
        /// <summary>The whole file is written anew (this stand-in always writes the whole file).</summary>
        NoIncremental = 2,
        /// <summary>Asked for compressed object streams; neither pdfium nor PDFsharp writes them, so objects go into a classic cross-reference table.</summary>
        ObjectStream = 4,
        /// <summary>Only objects reachable from the trailer are written.</summary>
        RemoveUnusedObjects = 8,
    }

    /// <summary>The view of an explicit destination (the name after the page in the destination array).</summary>
    public enum DestinationTypes
    {
        Unknown = 0,
        XYZ = 1,
        Fit = 2,
        FitH = 3,
        FitV = 4,
        FitR = 5,
        FitB = 6,
        FitBH = 7,
        FitBV = 8,
    }

    /// <summary>Search options of PdfText.Find (pdfium's FPDF_MATCHCASE etc.); None is a plain search.</summary>
    [Flags]
    public enum FindFlags
    {
        None = 0,
    }
}
