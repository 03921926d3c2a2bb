using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Enterprise.Tests
{
    /// <summary>
    /// A small US eCTD 4.0 application folder: sequence 1 defines a document, a study keyword, a
    /// context of use (with the study and a species keyword) and the promotional contact;
    /// sequence 2 adds a document and a context of use replacing the first one.
    /// </summary>
    public class RpsApplication
    {
        public const string SenderCodeSystem = "1.2.3.4.5.6.1";
        public const string SpeciesCodeSystem = "2.16.840.1.113883.3.989.2.2.1.7.1";

        public string Folder { get; }
        public string Number { get; }
        public string ApplicationRoot { get; } = Guid.NewGuid().ToString();
        public string SubmissionRoot { get; } = Guid.NewGuid().ToString();
        public string[] SubmissionUnitIds { get; }

        public RpsApplication(string number = null, string[] submissionUnitIds = null, int sequences = 2, string wrongChecksumOf = null)
        {
            Number = number ?? new Random().Next(100000, 999999).ToString();
            SubmissionUnitIds = submissionUnitIds ?? new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
            Folder = Path.Combine(EngineTestHost.NewTempFolder("rps"), "nda" + Number);

            var cover = Document("doc-1", "Cover letter", "m1/cover.txt", "cover letter", wrongChecksumOf);
            var study = KeywordDefinition("STUDY1", "study1_$Study One");
            Sequence(1, cover.Xml, study, ContextOfUse("cou-1", "doc-1", ""), Contact(), cover.File);
            if (sequences < 2)
                return;
            var report = Document("doc-2", "Study report", "m1/report.txt", "study report", wrongChecksumOf);
            Sequence(2, report.Xml, KeywordDefinition("STUDY2", "study2_$Study Two"),
                ContextOfUse("cou-2", "doc-2", "<replacementOf><relatedContextOfUse><id root=\"cou-1\"/></relatedContextOfUse></replacementOf>"), "", report.File);
        }

        public string SubmissionUnitPath(int sequence) => Path.Combine(Folder, sequence.ToString(), "submissionunit.xml");

        private void Sequence(int sequence, string documents, string keywords, string contextOfUse, string contacts, (string Path, string Content) file)
        {
            var folder = Path.Combine(Folder, sequence.ToString());
            Directory.CreateDirectory(Path.Combine(folder, "m1"));
            File.WriteAllText(Path.Combine(folder, file.Path), file.Content);
            var xml =
                "<PORP_IN000001UV xmlns=\"urn:hl7-org:v3\"><controlActProcess><subject><submissionUnit>" +
                "<id root=\"" + SubmissionUnitIds[sequence - 1] + "\"/><code code=\"us_submission_unit_type_1\"/>" + contextOfUse +
                "<componentOf1><sequenceNumber value=\"" + sequence + "\"/><submission><id><item root=\"" + SubmissionRoot + "\"/></id><code code=\"us_submission_type_1\"/>" +
                "<componentOf><application><id><item root=\"" + ApplicationRoot + "\" extension=\"" + Number + "\"/></id>" +
                "<code code=\"us_application_type_1\" codeSystem=\"2.16.840.1.113883.3.989.5.1.2.2.1.1.1\"/>" + documents + keywords + contacts +
                "</application></componentOf></submission></componentOf1></submissionUnit></subject></controlActProcess></PORP_IN000001UV>";
            File.WriteAllText(Path.Combine(folder, "submissionunit.xml"), xml);
            File.WriteAllText(Path.Combine(folder, "sha256.txt"), Sha256(xml));
        }

        private static (string Xml, (string, string) File) Document(string id, string title, string href, string content, string wrongChecksumOf) =>
            ("<component><document><id root=\"" + id + "\"/><title value=\"" + title + "\"/><text language=\"en\"><reference value=\"" + href + "\"/>" +
             "<integrityCheck>" + Sha256(id == wrongChecksumOf ? content + "!" : content) + "</integrityCheck></text></document></component>", (href, content));

        private static string KeywordDefinition(string code, string displayName) =>
            "<referencedBy><keywordDefinition><code code=\"ich_keyword_type_8\" codeSystem=\"2.16.840.1.113883.3.989.2.2.1.9.1\"/><statusCode code=\"active\"/>" +
            "<value><item code=\"" + code + "\" codeSystem=\"" + SenderCodeSystem + "\"><displayName value=\"" + displayName + "\"/></item></value></keywordDefinition></referencedBy>";

        private static string ContextOfUse(string id, string document, string replaces) =>
            "<component><priorityNumber value=\"1\"/><contextOfUse><id root=\"" + id + "\"/><code code=\"ich_4.2.1.1\" codeSystem=\"2.16.840.1.113883.3.989.2.2.1.1.1\"/>" +
            "<statusCode code=\"active\"/><derivedFrom><documentReference><id root=\"" + document + "\"/></documentReference></derivedFrom>" +
            "<referencedBy><keyword><code code=\"STUDY1\" codeSystem=\"" + SenderCodeSystem + "\"/></keyword></referencedBy>" +
            "<referencedBy><keyword><code code=\"ich_species_1\" codeSystem=\"" + SpeciesCodeSystem + "\"/></keyword></referencedBy>" + replaces + "</contextOfUse></component>";

        private static string Contact() =>
            "<holder><applicant><sponsorOrganization><contactParty><id root=\"contact-1\"/><code code=\"us_submission_contact_type_4\"/><statusCode code=\"active\"/>" +
            "<contactPerson><name><part type=\"GIV\" value=\"Ann\"/><part type=\"FAM\" value=\"Lee\"/></name>" +
            "<telecom><item value=\"tel:+1-555-0100\" use=\"WP\" capabilities=\"voice\"/></telecom>" +
            "<asAgent><representedOrganization><name><part value=\"Example Pharma\"/></name></representedOrganization></asAgent></contactPerson>" +
            "</contactParty></sponsorOrganization></applicant></holder>";

        private static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
