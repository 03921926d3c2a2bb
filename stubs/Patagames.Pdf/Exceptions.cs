// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): load errors reported by pdfium.
using System;

namespace Patagames.Pdf.Net.Exceptions
{
    /// <summary>pdfium reported FPDF_ERR_PASSWORD: the document needs a password to open.</summary>
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

    /// <summary>pdfium reported FPDF_ERR_SECURITY: the security handler of the document is not supported.</summary>
    public class UnsupportedSecuritySchemeException : Exception
    {
        public UnsupportedSecuritySchemeException(string message) : base(message) { }
    }
}
