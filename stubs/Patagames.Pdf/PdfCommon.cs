// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): library start-up.
namespace Patagames.Pdf.Net
{
    /// <summary>
    /// Starts native pdfium once per process. The licence key of the SDK is accepted as the calling
    /// code passes it; native pdfium needs none, so no key is checked.
    /// </summary>
    public static class PdfCommon
    {
        private static readonly object Sync = new object();
        private static bool _initialized;

        public static bool IsInitialize
        {
            get { return _initialized; }
        }

        /// <summary>Calls FPDF_InitLibrary. libraryPath and fontsPath are not used: the native library lies next to this assembly and pdfium uses its own font lookup.</summary>
        public static void Initialize(string licenseKey, string libraryPath, string fontsPath)
        {
            lock (Sync)
            {
                if (_initialized) return;
                Native.FPDF_InitLibrary();
                _initialized = true;
            }
        }

        internal static void EnsureInitialized()
        {
            if (!_initialized) Initialize(null, null, null);
        }
    }
}
