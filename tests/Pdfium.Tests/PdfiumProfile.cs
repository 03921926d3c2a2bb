using System.Collections.Generic;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// Profiles for 056's PDFIUM actions: a loop over PDF files whose init rule (INIT) is
    /// "PDF loading with loop" (pdfium), which takes each file from the mod param "pdf"; the
    /// loop ends with the cleanup rule (END), which closes the file and saves in-place edits.
    /// </summary>
    public static class PdfiumProfile
    {
        public const string InitializeLoop = "{B8F39579-E9F4-4E3C-B1F3-8E8589014981}";
        public const string Cleanup = "{98AD5882-BFB4-4B55-AD79-C2B4C47942E1}";

        public static EngineContainer RunPdfium(IEnumerable<string> files, params string[] rules)
        {
            var engine = StartWithProfile(Profile("<loop guid=\"L1\" id=\"1.1\" name=\"PDFs\" foreach=\"pdf=" + string.Join("|", files) + "\" initrule=\"INIT\">" +
                EngineTestHost.Rule("INIT", InitializeLoop).Replace("<rule ", "<rule loopinit=\"true\" ") +
                string.Join("", rules) + EngineTestHost.Rule("END", Cleanup, "pdf", "") + "</loop>"));
            engine.RunProfile();
            return engine;
        }
    }
}
