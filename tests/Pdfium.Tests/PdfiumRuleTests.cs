/*
 * Runs pdfium actions through RunPdfium's loop profile on PDFs written by TestPdf and TestPdfs,
 * and checks what a profile sees. The tests cover a hyperlink search that is given every declared
 * parameter and yields findings and a count variable, the XMP read from two encrypted files, and
 * the success variable after annotations are removed. PdfRule from PdfProfile supplies the "pdf"
 * and ignore-list parameters, and RunPdfium closes the loop with its cleanup rule.
 */
using System;
using System.IO;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Security;
using Xunit;
using static Enterprise.Tests.PdfProfile;
using static Enterprise.Tests.PdfiumProfile;
using static Enterprise.Tests.TestPdf;
using static Enterprise.Tests.TestPdfs;

namespace Enterprise.Tests
{
    /// <summary>
    /// 056's PDFIUM actions as a profile writer uses them: a rule from an action's declared
    /// parameters, an encrypted PDF's XMP, the success variable of an in-place edit.
    /// </summary>
    public class PdfiumRuleTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test writes into a new
        /// folder.
        /// </summary>
        private readonly string _folder = EngineTestHost.NewTempFolder("pdfium-rules");

        [Fact]
        public void FindHyperlinksRunsFromItsDeclaredParameters()
        {
            var linked = Hyperlinked(_folder);

            var engine = RunPdfium(new[] { linked },
                PdfRule("R1", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", "type_list", "extwww", "threshold", "", "weblink_pattern", "", "show_ignored", "false",
                    "invalid_link_syntax", "", "save_count_to", "r_links", "destination_pattern", "", "save_matching_count_to", "", "hide_findings", "false",
                    "save_result_to", "", "save_error_to", "", "save_success_to", "", "process_multi_actions", "false"));

            // type_list extwww leaves only the web link as a finding. The finding text is an empty
            // first column, the file path, the counter 000001 and the URL.
            Assert.Equal(new[] { " | " + linked + " | 000001 | https://example.org/" }, engine.Findings("R1"));
            // linked.pdf holds four links: one web link, two file links and one link inside the
            // document.
            Assert.Equal("4", engine.Var("r_links"));
        }

        [Fact]
        public void XmpOfAnEncryptedPdfReadsAsXml()
        {
            // metadata left unencrypted (/EncryptMetadata false): behind a /Crypt filter, and as stored without one
            var crypt = Write(_folder, "crypt.pdf", 1, Encrypted(h => h.SetEncryptionToV4UsingAES(false)));
            // plain.pdf is RC4-encrypted; the next lines strip the /Crypt filter entry from its
            // metadata stream.
            var plain = Write(_folder, "plain.pdf", 1, Encrypted(h => h.SetEncryptionToV4UsingRC4(false)));
            // Code page 28591 is ISO-8859-1, which maps each byte to one char and back. Every byte
            // other than the replaced text therefore comes back unchanged.
            var latin1 = Encoding.GetEncoding(28591);
            var identity = "/Filter/Crypt/DecodeParms<</Type/CryptFilterDecodeParms/Name/Identity>>";
            // The entry is overwritten with the same number of spaces, so the file length and
            // every byte offset after it (the xref table's included) stay as they were.
            File.WriteAllBytes(plain, latin1.GetBytes(latin1.GetString(File.ReadAllBytes(plain)).Replace(identity, new string(' ', identity.Length))));

            // [mod_param:#index] gives each loop pass its own variable: r_xmp_0 for crypt.pdf and
            // r_xmp_1 for plain.pdf, in the order of the file list.
            var engine = RunPdfium(new[] { crypt, plain }, PdfRule("R1", "{2E101423-CABE-41DE-BE13-1820BB122A8A}", "save_value_to", "r_xmp_[mod_param:#index]"));

            Assert.All(new[] { engine.Var("r_xmp_0"), engine.Var("r_xmp_1") }, xmp => Assert.Contains("<x:xmpmeta", xmp));
        }

        /// <summary>
        /// Returns an edit callback for TestPdf.Write. It sets an owner password, then hands the
        /// document's standard security handler to the given setup.
        /// </summary>
        private static Action<PdfDocument> Encrypted(Action<PdfStandardSecurityHandler> encryption) => doc =>
        {
            doc.SecuritySettings.OwnerPassword = "owner";
            encryption(doc.SecurityHandler);
        };

        [Fact]
        public void RemoveAnnotationsReportsSuccess()
        {
            var annotated = Annotated(_folder);

            // annotation_types "Text" selects the text note in annotated.pdf. save_success_to
            // writes the outcome into r_removed, which is read after the loop's cleanup rule has
            // run.
            var engine = RunPdfium(new[] { annotated }, PdfRule("R1", "{FF08D609-480E-4D05-9F66-02B815CF18E4}", "annotation_types", "Text", "save_success_to", "r_removed"));

            Assert.Equal("true", engine.Var("r_removed"));
        }
    }
}
