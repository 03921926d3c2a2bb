/*
 * Builds a one-page PDF with a single AcroForm text field, and an FDA regional XML that lists that
 * PDF as form 356h of NDA 123456. It then runs two form-field rules. R1 reads the existing field
 * into variables. R2 asks for a field the form lacks and must report it.
 */
using System.IO;
using PdfSharp.Pdf;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.TestPdf;

namespace Enterprise.Tests
{
    /// <summary>014's FDA form checks: values read from the AcroForm fields of the form PDF the regional XML names.</summary>
    public class FdaFormTests
    {
        private const string GetFormFieldValue = "{C40CD94C-8F42-4EF6-8FBF-CF13E1127B20}";

        [Fact]
        public void FieldValueIsReadFromApplicationFormAndMissingFieldReported()
        {
            var folder = NewTempFolder("fda");
            // The PDF goes beside us-regional.xml, so the leaf's relative href "356h.pdf" resolves
            // to it.
            Directory.CreateDirectory(Path.Combine(folder, "m1", "us"));
            Write(Path.Combine(folder, "m1", "us"), "356h.pdf", 1, doc =>
            {
                // The field is a widget annotation of type /Tx, named by /T, holding the value /V
                // "123456" inside a 190 by 20 rectangle.
                var field = Dict(doc, true, "/Type", "/Annot", "/Subtype", "/Widget", "/FT", "/Tx", "/T", "db_nda_bla_nmbr", "/V", "123456", "/Rect", Array(doc, 10, 10, 200, 30));
                doc.Pages[0].Annotations.Elements.Add(field);
                // The catalog's /AcroForm lists the field by indirect reference in /Fields, which
                // is where form fields are looked up.
                doc.Internals.Catalog.Elements["/AcroForm"] = Dict(doc, false, "/Fields", Array(doc, field.Reference));
            });
            var regional = Path.Combine(folder, "m1", "us", "us-regional.xml");
            // The application-number 123456 and the form-type "356h" are what R1 and R2 match with
            // app_number and form_name.
            File.WriteAllText(regional,
                "<fda-regional xmlns:xlink=\"http://www.w3.org/1999/xlink\"><admin><application-set><application>" +
                "<application-information><application-number application-type=\"nda\">123456</application-number></application-information>" +
                "<submission-information><form form-type=\"356h\"><leaf operation=\"new\" xlink:href=\"356h.pdf\"/></form></submission-information>" +
                "</application></application-set></admin></fda-regional>");

            var engine = StartWithProfile(Profile(
                Rule("R1", GetFormFieldValue, "xml_file", regional, "app_number", "123456", "form_name", "356h", "field_name", "db_nda_bla_nmbr",
                    "save_result_to", "r_appno", "save_form_type_to", "r_form_type", "save_form_file_to", "", "save_error_to", "", "save_success_to", "", "report_error", "true") +
                Rule("R2", GetFormFieldValue, "xml_file", regional, "app_number", "123456", "form_name", "356h", "field_name", "db_ind_id",
                    "save_result_to", "", "save_form_type_to", "", "save_form_file_to", "", "save_error_to", "", "save_success_to", "r_ind_ok", "report_error", "true")));
            engine.RunProfile();

            Assert.Equal("123456", engine.RuntimeData.Get<string>("r_appno"));
            // The form type is saved as "acroform" for a PDF whose fields live in an AcroForm.
            Assert.Equal("acroform", engine.RuntimeData.Get<string>("r_form_type"));
            // R1 reads its field without any finding.
            Assert.Empty(engine.Report().Findings("R1"));
            // The missing field db_ind_id sets R2's success variable to "false". It also gives
            // exactly one finding, whose text holds the key
            // i18n_txt_rpt_pdf_form_could_not_get_appno.
            Assert.Equal("false", engine.RuntimeData.Get<string>("r_ind_ok"));
            Assert.Contains("i18n_txt_rpt_pdf_form_could_not_get_appno", Assert.Single(engine.Report().Findings("R2")).Text);
        }
    }
}
