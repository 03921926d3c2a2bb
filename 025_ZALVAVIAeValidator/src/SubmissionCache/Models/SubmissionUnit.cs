/*
 * Builds a cached model of one regulatory submission unit from files on disk and decides when that
 * model must be rebuilt. The file-path constructor takes one of two routes. US units whose path
 * does not end in submissionunit.xml go through LoadLegacy, which reads the index,
 * m1/us/us-regional.xml and every stf-*.xml file below the folder. All other units are read from a
 * single XML file through XPath queries that use the "any" namespace prefix. Both routes store the
 * text of a checksum file found beside Path, which IsCacheRefreshNeeded later compares with the
 * file on disk; a second constructor merges a cached unit with a newer one, and SetId afterwards
 * pushes the unit's Id into every child list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Holds the header values of one submission unit plus its documents, keywords, contexts of
    /// use, contacts and leafs. Region-dependent members read the enum set through Region, and the
    /// legacy test and checksum lookup read Path, so both must be set before those members are
    /// used.
    /// </summary>
    public class SubmissionUnit
    {
        public long Id { get; set; }
        /// <summary>
        /// Backing store for Path. Every value is stored lower-cased, so the checksum lookup
        /// compares candidate paths against this lower-cased form; a null assignment stays null.
        /// </summary>
        private string _lowerPath { get; set; }
        public string Path
        {
            get => _lowerPath;
            set => _lowerPath = value?.ToLower();
        }
        public string SchemaVersion { get; set; }
        /// <summary>
        /// String view of the region enum. The setter uses Enum.TryParse, which matches member
        /// names case-sensitively or accepts a numeric value. Any string it cannot parse, including
        /// null, sets the enum to its default value. The getter returns the member name, so reading
        /// Region back gives the parsed form rather than the text that was assigned.
        /// </summary>
        public string Region
        {
            get => _regionEnum.ToString();
            set => _regionEnum = Enum.TryParse(value, out SubmissionRegion region) ? region : default;
        }
        /// <summary>
        /// Every region-dependent branch tests this enum, never the Region string:
        /// GetApplicationIdentifier, IsECtd3CheckNeeded, the region switch in the XML constructor
        /// and the id check in IsCacheRefreshNeeded.
        /// </summary>
        private SubmissionRegion _regionEnum { get; set; }
        public string ApplicationIdRoot { get; set; }
        public string ApplicationCode { get; set; }
        public string ApplicationCodeSystem { get; set; }
        public string ApplicationIdExtension { get; set; }
        public string SubmissionIdRoot { get; set; }
        public string SubmissionIdExtension { get; set; }
        public string SubmissionCode { get; set; }
        public string SequenceNumber { get; set; }
        public string SubmissionUnitCode { get; set; }
        public string SubmissionUnitIdRoot { get; set; }
        /// <summary>
        /// The source depends on the format. In XML units it is true when at least one
        /// component/document exists under the application. Legacy 3.3 units read it from the
        /// application-containing-files attribute, and legacy 2.01 units always set it.
        /// </summary>
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Raw text of the checksum file found beside Path when the unit was read. It is null when
        /// no file was found or when the unit came from the merge constructor, and in either case
        /// IsCacheRefreshNeeded reports true.
        /// </summary>
        public string Checksum { get; set; }
        /// <summary>
        /// Child lists start empty, so the merge constructor and SetId can enumerate them on a unit
        /// built by the parameterless constructor.
        /// </summary>
        public IList<Document> Documents { get; set; } = new List<Document>();
        public IList<Keyword> Keywords { get; set; } = new List<Keyword>();
        public IList<ContextOfUse> ContextOfUses { get; set; } = new List<ContextOfUse>();
        public IList<Contact> Contacts { get; set; } = new List<Contact>();
        public IList<Leaf> Leafs { get; set; } = new List<Leaf>();

        /// <summary>
        /// Keyword type shared by two methods: ReadLeafNodes reads it from a form-type attribute,
        /// and GetSectionCode adds it with a fixed type for known form sections.
        /// </summary>
        private const string US_FORM_TYPE = "us-form-type";

        /// <summary>
        /// Picks the identifier by region: US returns ApplicationIdExtension, JP returns
        /// SubmissionIdExtension, and any other enum value returns the literal "unknown".
        /// </summary>
        public string GetApplicationIdentifier()
        {
            return _regionEnum switch
            {
                SubmissionRegion.US => ApplicationIdExtension,
                SubmissionRegion.JP => SubmissionIdExtension,
                _ => "unknown"
            };
        }

        /// <summary>
        /// Leaves every property at its default and every child list empty.
        /// </summary>
        public SubmissionUnit()
        { }
        /// <summary>
        /// Merges a cached unit (oldView) with a newer one. For each header string the new value
        /// wins unless it is null, in which case the old value is kept. Id, Region and IsPrimary
        /// always come from the new unit. Checksum is cleared, so the merged unit reports a refresh
        /// until a checksum is stored again. The child lists start as shallow copies of the old
        /// lists: the old unit's lists are left unchanged, but the element objects in them are
        /// shared.
        /// </summary>
        public SubmissionUnit(SubmissionUnit oldView, SubmissionUnit newSubmissionUnit)
        {
            Id = newSubmissionUnit.Id;
            Path = newSubmissionUnit.Path ?? oldView.Path;
            SchemaVersion = newSubmissionUnit.SchemaVersion ?? oldView.SchemaVersion;
            Region = newSubmissionUnit.Region;
            ApplicationIdRoot = newSubmissionUnit.ApplicationIdRoot ?? oldView.ApplicationIdRoot;
            ApplicationCode = newSubmissionUnit.ApplicationCode ?? oldView.ApplicationCode;
            ApplicationCodeSystem = newSubmissionUnit.ApplicationCodeSystem ?? oldView.ApplicationCodeSystem;
            ApplicationIdExtension = newSubmissionUnit.ApplicationIdExtension ?? oldView.ApplicationIdExtension;
            SubmissionIdRoot = newSubmissionUnit.SubmissionIdRoot ?? oldView.SubmissionIdRoot;
            SubmissionIdExtension = newSubmissionUnit.SubmissionIdExtension ?? oldView.SubmissionIdExtension;
            SubmissionCode = newSubmissionUnit.SubmissionCode ?? oldView.SubmissionCode;
            SequenceNumber = newSubmissionUnit.SequenceNumber ?? oldView.SequenceNumber;
            SubmissionUnitCode = newSubmissionUnit.SubmissionUnitCode ?? oldView.SubmissionUnitCode;
            SubmissionUnitIdRoot = newSubmissionUnit.SubmissionUnitIdRoot ?? oldView.SubmissionUnitIdRoot;
            IsPrimary = newSubmissionUnit.IsPrimary;
            // With Checksum null, IsCacheRefreshNeeded short-circuits to true without touching the
            // file system.
            Checksum = null;

            Documents = new List<Document>(oldView.Documents);
            Keywords = new List<Keyword>(oldView.Keywords);
            ContextOfUses = new List<ContextOfUse>(oldView.ContextOfUses);
            Contacts = new List<Contact>(oldView.Contacts);
            Leafs = new List<Leaf>(oldView.Leafs);
            
            // Documents are matched on IdRoot. An unmatched new document is added as the same
            // object. A matched one is removed and replaced by a fresh object that takes each new
            // field unless it is null, so merged entries move to the end of the list and lose
            // their update flags. Because null equals null here, a new document without an IdRoot
            // matches the first old document without one.
            foreach (var newDocument in newSubmissionUnit.Documents)
            {
                var oldDocument = Documents.FirstOrDefault(document => document.IdRoot == newDocument.IdRoot);
                if(oldDocument == null)
                    Documents.Add(newDocument);
                else
                {
                    Documents.Remove(oldDocument);
                    Documents.Add(new Document
                    {
                        IdRoot = newDocument.IdRoot ?? oldDocument.IdRoot,
                        SubmissionUnitIdFk = newDocument.SubmissionUnitIdFk,
                        DocumentTitle = newDocument.DocumentTitle ?? oldDocument.DocumentTitle,
                        DocumentTextLanguage = newDocument.DocumentTextLanguage ?? oldDocument.DocumentTextLanguage,
                        DocumentTextReferenceValue = newDocument.DocumentTextReferenceValue  ?? oldDocument.DocumentTextReferenceValue,
                        DocumentTextDescriptionValue = newDocument.DocumentTextDescriptionValue ?? oldDocument.DocumentTextDescriptionValue,
                        IsTextUpdate = false,
                        IsTitleUpdate = false
                    });
                }
            }

            // Keywords are matched on the pair ValueCode and ValueCodeSystem. Unlike the other
            // lists, the merged keyword keeps the old SubmissionUnitIdFk, which SetId overwrites
            // later anyway. Example: old keyword (A, S) with display name X and new keyword (A, S)
            // with a null display name give one keyword (A, S) that shows X and has IsUpdate
            // false.
            foreach (var newKeyword in newSubmissionUnit.Keywords)
            {
                var oldKeyword = Keywords.FirstOrDefault(keyword => keyword.ValueCode == newKeyword.ValueCode && keyword.ValueCodeSystem == newKeyword.ValueCodeSystem);
                if(oldKeyword == null)
                    Keywords.Add(newKeyword);
                else
                {
                    Keywords.Remove(oldKeyword);
                    Keywords.Add(new Keyword
                    {
                        SubmissionUnitIdFk = oldKeyword.SubmissionUnitIdFk,
                        Code = newKeyword.Code ?? oldKeyword.Code,
                        CodeSystem = newKeyword.CodeSystem ?? oldKeyword.CodeSystem,
                        ValueCode = newKeyword.ValueCode ?? oldKeyword.ValueCode,
                        ValueCodeSystem = newKeyword.ValueCodeSystem ?? oldKeyword.ValueCodeSystem,
                        ValueDisplayNameValue = newKeyword.ValueDisplayNameValue ?? oldKeyword.ValueDisplayNameValue,
                        StatusCode = newKeyword.StatusCode ?? oldKeyword.StatusCode,
                        IsUpdate = false
                    });
                }
            }

            // Contacts are matched on IdRoot alone. The merged contact keeps the old
            // ContactPersonXml only when the new one is null.
            foreach (var newContact in newSubmissionUnit.Contacts)
            {
                var oldContact = Contacts.FirstOrDefault(contact => contact.IdRoot == newContact.IdRoot);
                if (oldContact == null)
                    Contacts.Add(newContact);
                else
                {
                    Contacts.Remove(oldContact);
                    Contacts.Add(new Contact
                    {
                        SubmissionUnitIdFk = newContact.SubmissionUnitIdFk,
                        IdRoot = newContact.IdRoot ?? oldContact.IdRoot,
                        Code = newContact.Code ?? oldContact.Code,
                        StatusCode = newContact.StatusCode ?? oldContact.StatusCode,
                        ContactPersonXml = newContact.ContactPersonXml ?? oldContact.ContactPersonXml
                    });
                }
            }

            // Contexts of use are matched on IdRoot together with IdExtension. A matched context
            // takes its scalar fields new-over-old. Its nested lists start as copies of the old
            // ones and then take in only new entries that are not already present.
            foreach (var newContextOfUse in newSubmissionUnit.ContextOfUses)
            {
                ContextOfUse oldContextOfUSe = ContextOfUses.FirstOrDefault(context => context.IdRoot == newContextOfUse.IdRoot && context.IdExtension == newContextOfUse.IdExtension);
                if (oldContextOfUSe == null)
                    ContextOfUses.Add(newContextOfUse);
                else
                {
                    ContextOfUses.Remove(oldContextOfUSe);

                    ContextOfUse contextToEdit = new()
                    {
                        SubmissionUnitIdFk = newContextOfUse.SubmissionUnitIdFk,
                        IdRoot = newContextOfUse.IdRoot ?? oldContextOfUSe.IdRoot,
                        IdExtension = newContextOfUse.IdExtension ?? oldContextOfUSe.IdExtension,
                        Code = newContextOfUse.Code ?? oldContextOfUSe.Code,
                        StatusCode = newContextOfUse.StatusCode ?? oldContextOfUSe.StatusCode,
                        DocumentReferenceIdRoot = newContextOfUse.DocumentReferenceIdRoot ?? oldContextOfUSe.DocumentReferenceIdRoot,
                        DocumentReferenceIdExtension = newContextOfUse.DocumentReferenceIdExtension ?? oldContextOfUSe.DocumentReferenceIdExtension,
                        PriorityNumber = newContextOfUse.PriorityNumber ?? oldContextOfUSe.PriorityNumber,
                        IsUpdate = false,
                        Keywords = new List<ContextOfUseKeyword>(oldContextOfUSe.Keywords),
                        Replaces = new List<ContextOfUseReplace>(oldContextOfUSe.Replaces)
                    };
                    // A keyword reference is added only if no existing one has the same CodeSystem
                    // and Code, so repeated references are not duplicated.
                    foreach (ContextOfUseKeyword newKeywordReference in newContextOfUse.Keywords)
                    {
                        if (!contextToEdit.Keywords.Any(reference => reference.CodeSystem == newKeywordReference.CodeSystem && reference.Code == newKeywordReference.Code))
                            contextToEdit.Keywords.Add(newKeywordReference);
                    }
                    // A replacement is added only when no existing replacement shares its
                    // ReplaceIdRoot; ReplaceIdExtension plays no part in the check.
                    foreach (var newContextOfUseReplace in newContextOfUse.Replaces)
                    {
                        if (contextToEdit.Replaces.All(replace => replace.ReplaceIdRoot != newContextOfUseReplace.ReplaceIdRoot))
                            contextToEdit.Replaces.Add(newContextOfUseReplace);
                    }
                    
                    ContextOfUses.Add(contextToEdit);
                }
            }

            // Leafs are appended without any matching, so a leaf present in both units appears
            // twice in the merged list.
            foreach (var leaf in newSubmissionUnit.Leafs)
            {
                Leafs.Add(leaf);
            }
        }

        /// <summary>
        /// Generate a SubmissionUnit-Instance out of a folder.
        /// </summary>
        /// <param name="region">us or jp</param>
        /// <param name="applicationNumber"></param>
        /// <param name="applicationType"></param>
        /// <param name="applicationRootId"></param>
        /// <param name="submissionRootId"></param>
        /// <param name="legacySubmissionRootId"></param>
        /// <param name="submissionUnitPath"></param>
        public SubmissionUnit(string region, string applicationNumber, string applicationType, string applicationRootId, string submissionRootId,
            string legacySubmissionRootId, string submissionUnitPath)
        {
            // The path passes through IO.RemoveLongPathPrefix before it is stored. Path keeps a
            // lower-cased copy, while the loaders below receive this local value in its original
            // case.
            submissionUnitPath = IO.RemoveLongPathPrefix(submissionUnitPath);
            // Region and Path must both be set here, before the branch: IsECtd3CheckNeeded reads
            // the region, and IsLegacy and GetChecksumFromFileSystem read Path.
            Region = region;
            Path = submissionUnitPath;

            // Only US units whose file name is not submissionunit.xml take the legacy route. A JP
            // unit with any other file name still goes on to the XML reader below.
            if (IsECtd3CheckNeeded() && IsLegacy())
            {
                LoadLegacy(applicationNumber, applicationType, applicationRootId, legacySubmissionRootId, submissionUnitPath);
                return;
            }

            // Read XML.
            // Find submisisonUnit
            var document = LoadXmlAndNamespaceManager(submissionUnitPath, out var namespaceManager);
            // The "any" prefix in this query and in every later one resolves through the namespace
            // manager filled by XmlHelper.SetNamespaces. A file without this
            // root-to-submissionUnit chain stops here with an exception.
            var submissionUnit = document.SelectSingleNode("any:PORP_IN000001UV/any:controlActProcess/any:subject/any:submissionUnit", namespaceManager) as XmlElement;
            if (submissionUnit == null)
            {
                throw new Exception("No submissionUnit found.");
            }

            // Calculate Checksum
            Checksum = GetChecksumFromFileSystem(Array.Empty<string>(), out _);

            // Read SubmissionUnitrelated values from submissionUnit
            SchemaVersion = "4.0";
            // The submission unit code and id root are read from the submissionUnit element
            // itself; a missing attribute leaves the property null.
            SubmissionUnitCode = submissionUnit.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
            SubmissionUnitIdRoot = submissionUnit.SelectSingleNode("any:id/@root", namespaceManager)?.Value;

            // Identify correct submission and read infos from it
            XmlNode submissionNode = null;
            // The submission that matches the caller's application is chosen per region. Any
            // region that is neither US nor JP throws, and the message names the region argument
            // as it was given.
            switch (_regionEnum)
            {
                case SubmissionRegion.US:
                    // When a submission root id is given, the first query requires that root id
                    // plus the application number and type. Only if this query finds a submission
                    // is SubmissionIdRoot taken from the argument.
                    if(!string.IsNullOrEmpty(submissionRootId))
                    {
                        submissionNode = submissionUnit.SelectSingleNode(
                            $"any:componentOf1/any:submission" +
                            $"[any:id/any:item/@root = '{submissionRootId}' and any:componentOf/any:application/any:id/any:item/@extension = '{applicationNumber}' and any:componentOf/any:application/any:code/@code = '{applicationType}']", namespaceManager);
                        if(submissionNode != null)
                            SubmissionIdRoot = submissionRootId;
                    }

                    // Fallback when the root id is missing or unmatched: the first submission with
                    // that application number and type, whatever its own id.
                    if(submissionNode == null)
                        submissionNode = submissionUnit.SelectSingleNode(
                            $"any:componentOf1/any:submission" +
                            $"[any:componentOf/any:application/any:id/any:item/@extension = '{applicationNumber}' and any:componentOf/any:application/any:code/@code = '{applicationType}']", namespaceManager);
                    if (submissionNode == null)
                        throw new ArgumentException($"No submission for application '{applicationNumber}' and type '{applicationType}' found in '{submissionUnitPath}'.", nameof(applicationNumber));
                    
                    // The ??= assignment fills SubmissionIdRoot only when the first query did not.
                    // It takes the root of the id item that has no extension attribute.
                    SubmissionIdRoot ??= submissionNode.SelectSingleNode("any:id/any:item[not(@extension)]/@root", namespaceManager)?.Value;
                    break;
                // JP submissions are matched on the application root id and the type, not on the
                // application number. The submission root is read from the first id item.
                case SubmissionRegion.JP:
                    submissionNode = submissionUnit.SelectSingleNode(
                        $"any:componentOf1/any:submission" +
                        $"[any:componentOf/any:application/any:id/any:item/@root = '{applicationRootId}' and any:componentOf/any:application/any:code/@code = '{applicationType}']", namespaceManager);
                    if (submissionNode == null)
                        throw new ArgumentException($"No submission for application root id '{applicationRootId}' and type '{applicationType}' found in '{submissionUnitPath}'.", nameof(applicationRootId));

                    SubmissionIdRoot = submissionNode.SelectSingleNode("any:id/any:item/@root", namespaceManager)?.Value;
                    break;
                default:
                    throw new ArgumentException($"Unknown submission region '{region}'.", nameof(region));
            }

            // Read Submission-only values
            
            SubmissionIdExtension = submissionNode.SelectSingleNode("any:id/any:item/@extension", namespaceManager)?.Value;
            SubmissionCode = submissionNode.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
            // The sequence number sits on the parent of the chosen submission element, hence the
            // ".." step.
            SequenceNumber = submissionNode.SelectSingleNode("../any:sequenceNumber/@value", namespaceManager)?.Value;

            // Read Application-only values
            var applicationNode = submissionNode.SelectSingleNode("any:componentOf/any:application", namespaceManager) as XmlElement;
            if (applicationNode != null)
            {
                // ApplicationIdRoot comes from the constructor argument, not from the XML, and is
                // set only when an id item exists. GetAttribute returns an empty string, not null,
                // when the extension attribute is absent.
                var applicationIdNode = applicationNode.SelectSingleNode("any:id/any:item", namespaceManager) as XmlElement;
                if (applicationIdNode != null)
                {
                    ApplicationIdRoot = applicationRootId;
                    ApplicationIdExtension = applicationIdNode.GetAttribute("extension");
                }

                ApplicationCode = applicationNode.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
                ApplicationCodeSystem = applicationNode.SelectSingleNode("any:code/@codeSystem", namespaceManager)?.Value;
                // Example: an application element with two component/document children gives a
                // count of 2, so IsPrimary is true; with none, it stays false.
                IsPrimary = (applicationNode.SelectNodes("any:component/any:document", namespaceManager)?.Count ?? 0) > 0;

                // Keyword definitions are read only when an application element exists; otherwise
                // Keywords keeps its empty initial list.
                Keywords = ReadKeyWordDefinitions(applicationNode, namespaceManager);
            }


            // Read lower level things
            Documents = ReadDocuments(document, namespaceManager);
            // Contacts come from every contactParty in the whole file, not only from the chosen
            // submission. The documents read on the line above are likewise collected under the
            // application of every submission in the file.
            Contacts = ReadContacts(document, namespaceManager);
            // Contexts of use are filtered by SubmissionIdRoot, so this call must stay after the
            // region switch that sets it.
            ContextOfUses = ReadContextOfUses(document, namespaceManager, SubmissionIdRoot);
        }

        /// <summary>
        /// Loads the file and builds a namespace manager bound to the document's name table. The
        /// caller must use that manager for every query that uses the "any" prefix.
        /// </summary>
        private static XmlDocument LoadXmlAndNamespaceManager(string submissionUnitPath, out XmlNamespaceManager namespaceManager)
        {
            var document = new XmlDocument();
            document.Load(submissionUnitPath);
            namespaceManager = new XmlNamespaceManager(document.NameTable);
            XmlHelper.SetNamespaces(namespaceManager, document);
            return document;
        }

        /// <summary>
        /// Reads the contacts of any submission unit file given by path; it neither reads nor
        /// changes the state of this instance.
        /// </summary>
        public Contact[] ReadContacts(string submissionUnitPath)
        {
            var document = LoadXmlAndNamespaceManager(submissionUnitPath, out var namespaceManager);

            return ReadContacts(document, namespaceManager).ToArray();
        }

        /// <summary>
        /// Fills the unit from the legacy layout. The admin section of m1/us/us-regional.xml, in
        /// the index's folder, supplies the header values. Leafs are gathered from the regional
        /// file and from the index, then given extra keywords from the stf-*.xml study files.
        /// indexPath is the same file that Path holds, in its original case.
        /// </summary>
        private void LoadLegacy(string applicationNumber, string applicationType, string applicationRootId, string legacySubmissionRootId, string indexPath)
        {
            // Find sequence
            string submissionUnitPath = System.IO.Path.GetDirectoryName(indexPath);
            // GetDirectoryName returns null for a root path or a null input, leaving no folder to
            // look in.
            if (submissionUnitPath == null) throw new Exception("Could not locate *regional.xml");

            var legacyDocumentPath = System.IO.Path.Combine(submissionUnitPath, "m1", "us", "us-regional.xml");
            var legacyDocument = new XmlDocument();
            legacyDocument.Load(legacyDocumentPath);
            // The admin element must be a direct child of the root element.
            var legacyAdmin = legacyDocument.SelectSingleNode("*/admin") as XmlElement;
            if (legacyAdmin == null) throw new Exception("No admin section found.");

            // Calculate Checksum
            Checksum = GetChecksumFromFileSystem(Array.Empty<string>(), out _);

            // If a legacy submission id is given, it is matched together with the application number and type first
            string sameApplicationString = $".//application-number/text() = '{applicationNumber}'";
            // Example: "us_application_type_1" becomes "fdaat1", the form that the
            // application-type attribute is compared against.
            string typeString = applicationType.Replace("us_application_type_", "fdaat");
            string applicationTypeString = $"application-information/application-number/@application-type = '{typeString}'";

            // When a legacy submission root id is given, the application must also match that
            // submission id. If the id is missing or this query finds nothing, the lookup falls
            // back to application number and type only.
            var legacyApplication = (!string.IsNullOrEmpty(legacySubmissionRootId)
                                        ? legacyAdmin.SelectSingleNode($"application-set/application[submission-information/submission-id/text() = '{legacySubmissionRootId}' and {sameApplicationString} and {applicationTypeString}]") as XmlElement
                                        : null)
                ?? legacyAdmin.SelectSingleNode($"application-set/application[{sameApplicationString} and {applicationTypeString}]") as XmlElement;

            // When neither query matches the 3.3 layout, the 2.01 layout is tried, with the
            // caller's type mapped to a test on the application-type attribute. Type 5 accepts
            // either of two attribute values. An applicationType outside the five keys throws
            // KeyNotFoundException at the dictionary lookup.
            if (legacyApplication == null)
            {
                // Fallback is for 2.01
                string sequenceType = "@application-type";
                Dictionary<string, string> typeMappingDictionary = new()
                {
                    {"us_application_type_1", $"{sequenceType}='nda'"},
                    {"us_application_type_2", $"{sequenceType}='anda'"},
                    {"us_application_type_3", $"{sequenceType}='bla'"},
                    {"us_application_type_4", $"{sequenceType}='ind'"},
                    {"us_application_type_5", $"({sequenceType}='dmf' or {sequenceType}='master-file')"},
                };
                legacyApplication = legacyAdmin.SelectSingleNode($"application-information[.{sameApplicationString} and {typeMappingDictionary[applicationType]}]") as XmlElement;
                if (legacyApplication != null)
                {
                    // In the 2.01 layout the application number comes from the product description
                    // in the admin section. The submission root falls back to the sequence number
                    // when no related sequence number exists.
                    SchemaVersion = "2.01";
                    IsPrimary = true;
                    ApplicationIdExtension = legacyAdmin.SelectSingleNode($"product-description/application-number")?.InnerText;
                    SequenceNumber = legacyApplication.SelectSingleNode("submission/sequence-number")?.InnerText;
                    SubmissionIdRoot = legacyApplication.SelectSingleNode("submission/related-sequence-number")?.InnerText ?? SequenceNumber;
                    SubmissionCode = legacyApplication.SelectSingleNode("submission/@submission-type")?.Value;
                }
            }
            else
            {
                SchemaVersion = "3.3";
                // Convert.ToBoolean accepts "true" or "false" in any case. The attribute must hold
                // one of these values, since an empty or other value throws FormatException.
                IsPrimary = Convert.ToBoolean(legacyApplication.GetAttribute("application-containing-files"));
                ApplicationIdExtension = legacyApplication.SelectSingleNode("application-information/application-number")?.InnerText;
                SequenceNumber = legacyApplication.SelectSingleNode("submission-information/sequence-number")?.InnerText;
                // SubmissionIdRoot falls back to the sequence number when the application has no
                // submission-id.
                SubmissionIdRoot = legacyApplication.SelectSingleNode("submission-information/submission-id")?.InnerText ?? SequenceNumber;
                // Example: submission type "fdast2" becomes "us_submission_type_2". The sub-type
                // on the next line is rewritten in the same way from "fdasst" to
                // "us_submission_unit_type_".
                SubmissionCode = legacyApplication.SelectSingleNode("submission-information/submission-id/@submission-type")?.Value?.Replace("fdast", "us_submission_type_");
                SubmissionUnitCode = legacyApplication.SelectSingleNode("submission-information/sequence-number/@submission-sub-type")?.Value?.Replace("fdasst", "us_submission_unit_type_");
            }

            // Reached only when both the 3.3 and the 2.01 lookups found nothing.
            if (legacyApplication == null)
                throw new ArgumentException($"No submission for application '{applicationNumber}' and type '{applicationType}' found in '{legacyDocumentPath}'.", nameof(applicationNumber));

            // Legacy units have no submission unit id root and no submission id extension, so both
            // are cleared explicitly.
            SubmissionUnitIdRoot = null;
            SubmissionIdExtension = null;

            ApplicationCode = applicationType;
            ApplicationIdRoot = applicationRootId;

            // Hrefs in us-regional.xml are relative to its own folder, hence the "m1/us/" prefix.
            // Leafs of this application's sequence and leafs outside any submission-information
            // are read separately.
            var leafsFromLegacySequence = ReadLeafNodes(legacyApplication.SelectNodes(".//leaf"), "m1/us/");
            var leafsFromRegionApplicationWide = ReadLeafNodes(legacyDocument.SelectNodes("//leaf[not(ancestor::submission-information)]"), "m1/us/");

            var sourceIndex = new XmlDocument();
            sourceIndex.Load(indexPath);

            // Index leafs outside the administrative module section keep their hrefs as written,
            // relative to the index folder.
            var specialFilesOfApplication = ReadLeafNodes(sourceIndex.SelectNodes($"//leaf[not(ancestor::m1-administrative-information-and-prescribing-information)]"));

            // The three leaf sets are combined into one dictionary keyed by leaf ID. The stf loop
            // below uses it to find the leaf that each study report refers to.
            leafsFromRegionApplicationWide = leafsFromRegionApplicationWide.Union(leafsFromLegacySequence).Union(specialFilesOfApplication).ToDictionary(pair => pair.Key, pair => pair.Value);
            // Controlled-vocabulary tables are loaded from the configuration folder, and each maps
            // a description to a code. A missing folder or file yields an empty table, and the
            // lookups below then leave that keyword type empty.
            var cvPath = System.IO.Path.Combine(Config.ConfigPath.ToString(), "DTD", "ectd-4.0", "cv", "ich", "eCTD v4.0");
            var routeOfAdministration = GetOldToNewValueMappingDictionary(cvPath, "M8 CL6 ich-route-of-administration.gc_v*.xml");
            var speciesOfAdministration = GetOldToNewValueMappingDictionary(cvPath, "M8 CL7 ich-species-for-non-clinical-study.gc_v*.xml");
            var durationOfAdministration = GetOldToNewValueMappingDictionary(cvPath, "M8 CL4 ich-duration.gc_v*.xml");
            var typeOfControl = GetOldToNewValueMappingDictionary(cvPath, "M8 CL10 ich-type-of-control.gc_v*.xml");
            var ichDocumentType = GetOldToNewValueMappingDictionary(cvPath, "M8 CL3 ich-document.gc_v*.xml");

            // Every stf-*.xml file anywhere below the sequence folder is read, not only the files
            // the index refers to.
            foreach (var file in Directory.GetFiles(submissionUnitPath, "stf-*.xml", SearchOption.AllDirectories))
            {
                var stfDocument = new XmlDocument();
                stfDocument.Load(file);
                XmlNode studyIdentifierNode;
                string studyOrDocIdCredentialNumber;
                string studyTitle;
                var dtdVersion = stfDocument.DocumentElement.GetAttribute("dtd-version");
                // Files with dtd-version 2.0 identify the study by document-identifier/doc-id; any
                // other version uses study-identifier/study-id. The id is lower-cased in both
                // cases.
                if (dtdVersion == "2.0")
                {
                    studyIdentifierNode = stfDocument.SelectSingleNode("*/document-identifier");
                    studyOrDocIdCredentialNumber = studyIdentifierNode.SelectSingleNode("doc-id")?.InnerText.ToLower();
                    studyTitle = studyIdentifierNode.SelectSingleNode("title")?.InnerText;
                }
                else
                {
                    studyIdentifierNode = stfDocument.SelectSingleNode("*/study-identifier");
                    studyOrDocIdCredentialNumber = studyIdentifierNode.SelectSingleNode("study-id")?.InnerText.ToLower();
                    studyTitle = studyIdentifierNode.SelectSingleNode("title")?.InnerText;
                }

                // Hyphens in the category text are replaced by spaces before the lookup, because
                // the tables are keyed by description. A missing category or an unknown text
                // leaves the out value null.
                speciesOfAdministration.TryGetValue(studyIdentifierNode.SelectSingleNode("category[@name='species']")?.InnerText.Replace("-", " ") ?? "", out string species);
                routeOfAdministration.TryGetValue(studyIdentifierNode.SelectSingleNode("category[@name='route-of-admin']")?.InnerText.Replace("-", " ") ?? "", out string rota);
                durationOfAdministration.TryGetValue(studyIdentifierNode.SelectSingleNode("category[@name='duration']")?.InnerText.Replace("-", " ") ?? "", out string doa);
                typeOfControl.TryGetValue(studyIdentifierNode.SelectSingleNode("category[@name='type-of-control']")?.InnerText.Replace("-", " ") ?? "", out string type);

                // The ich_keyword_type_8 value is never null, since string concatenation treats
                // null as empty: with no id and no title it is "_$". Each of the other four
                // keywords survives the filter only when its table lookup succeeded.
                var applicationLevelStfKeywords = new List<LeafKeyword> {
                    new () { KeywordType = "ich_keyword_type_8", Value = studyOrDocIdCredentialNumber + "_$" + studyTitle },
                    new () { KeywordType = "ich-species-for-non-clinical-study", Type = species },
                    new () { KeywordType = "ich-route-of-administration-for-non-clinical-study", Type = rota },
                    new () { KeywordType = "ich-duration", Type = doa },
                    new () { KeywordType = "ich-type-of-control", Type = type }
                }.Where(keyword => keyword.Type != null || keyword.Value != null).ToList();

                // Each doc-content names one leaf. In version 2.0 it uses a leaf-id property.
                // Otherwise it uses the part after the first '#' of its xlink:href, so that href
                // must contain a '#'.
                foreach (XmlElement studyReportNode in stfDocument.SelectNodes("//doc-content"))
                {
                    string leafId;
                    if (dtdVersion == "2.0")
                        leafId = studyReportNode.SelectSingleNode("property[@name='leaf-id']")?.InnerText;
                    else
                        leafId = studyReportNode.GetAttribute("xlink:href").Split('#')[1];

                    // Study reports that point at a leaf not among the collected leafs are
                    // ignored.
                    if (!leafsFromRegionApplicationWide.TryGetValue(leafId, out Leaf leafFromOtherFiles))
                        continue;

                    // Find stfType
                    var stfFileType = studyReportNode.SelectSingleNode("file-tag/@name")?.Value switch {
                        "pre-clinical-study-report" => "preclinical study report",
                        "inter-laboratory-standardisation-methods-quality-assurance" => "inter-laboratory standardisation methods quality assurance",
                        var value => value?.Replace("-", " ")
                    } ?? "";
                    ichDocumentType.TryGetValue(stfFileType, out var stfType);

                    var stfKeywords = new List<LeafKeyword> {
                        new () { KeywordType = "ich-document", Type = stfType },
                        new () { KeywordType = "ich_keyword_type_10", Value = studyReportNode.SelectSingleNode("property[@name='site-identifier']")?.InnerText }
                    }.Where(keyword => keyword.Value != null || keyword.Type != null).ToList();

                    // Keywords are added to the leaf object held in the dictionary, which is the
                    // same object that ends up in Leafs. A leaf named by several doc-content
                    // entries receives the study-level keywords once per entry.
                    applicationLevelStfKeywords.ForEach(keyword => leafFromOtherFiles.Keywords.Add(keyword));
                    stfKeywords.ForEach(keyword => leafFromOtherFiles.Keywords.Add(keyword));
                }
            }

            // Leafs becomes the values of the combined dictionary, including the stf keywords
            // added above.
            Leafs = leafsFromRegionApplicationWide.Values.ToList();
        }

        /// <summary>
        /// Builds a description-to-code table from the highest-numbered file that matches the
        /// pattern. Example: with files ending "gc_v2.xml" and "gc_v3.xml" in the folder, maxValue
        /// becomes 3, and replacing the "*" in the pattern selects the "gc_v3.xml" file. An empty
        /// table comes back when the folder, the file or the rows are missing.
        /// </summary>
        private static Dictionary<string, string> GetOldToNewValueMappingDictionary(string cvPath, string searchPattern)
        {
            var valueList = new Dictionary<string, string>();
            if (!Directory.Exists(cvPath)) return valueList;

            int? maxValue = null;
            foreach (var file in Directory.GetFiles(cvPath, searchPattern))
            {
                // The number is the run of digits directly before ".xml". Names without one fail
                // TryParse and are skipped, and because the comparison starts from 0, a version 0
                // is never chosen.
                if (int.TryParse(System.Text.RegularExpressions.Regex.Match(file, @"\d+(?=\.xml)").ToString(), out int selectedValue))
                {
                    if (selectedValue > (maxValue ?? 0))
                        maxValue = selectedValue;
                }
            }

            // If no version was parsed, the "*" becomes "unknown", and the existence check then
            // looks for a file with that name.
            string cvFilePath = System.IO.Path.Combine(cvPath, searchPattern.Replace("*", maxValue?.ToString() ?? "unknown"));
            if (!File.Exists(cvFilePath)) return valueList;

            var cvDocument = new XmlDocument();
            cvDocument.Load(cvFilePath);
            var cvNodes = cvDocument.SelectNodes("//Row");
            if (cvNodes == null) return valueList;

            // Rows without a description are skipped, while the code may be null. Dictionary.Add
            // throws if two rows share a description.
            foreach (XmlElement node in cvNodes)
            {
                string description = node.SelectSingleNode("Value[@ColumnRef='description']/SimpleValue")?.InnerText;
                if (!string.IsNullOrEmpty(description))
                {
                    valueList.Add(
                        description,
                        node.SelectSingleNode("Value[@ColumnRef='code']/SimpleValue")?.InnerText);
                }
            }

            return valueList;
        }

        /// <summary>
        /// Turns leaf elements into Leaf objects keyed by their ID attribute. The section comes
        /// from the parent element's name, or from the grandparent's when the parent is a
        /// node-extension. Leafs whose section name starts with neither "m" nor "form" are skipped.
        /// A later leaf with the same ID replaces an earlier one.
        /// </summary>
        private static Dictionary<string, Leaf> ReadLeafNodes(XmlNodeList leafNodes, string documentPathPrefix = "")
        {
            var leafs = new Dictionary<string, Leaf>();

            if (leafNodes == null)
                return leafs;

            foreach (XmlElement leafNode in leafNodes)
            {
                string nodeName = leafNode.ParentNode?.Name;
                if (nodeName == "node-extension")
                    nodeName = leafNode.ParentNode?.ParentNode?.Name;
                if (nodeName == null)
                    continue;
                if (!nodeName.StartsWith("m") && !nodeName.StartsWith("form"))
                    continue;

                string extensionTitles = null;
                // The titles of all node-extension ancestors are joined with "|" and stored as the
                // ich_keyword_type_11 value. A missing title contributes an empty string between
                // the separators.
                XmlNodeList nodeExtensions = leafNode.SelectNodes("ancestor::node-extension/.");
                if (nodeExtensions is {Count: > 0})
                {
                    var titles = new List<string>();
                    titles.AddRange(nodeExtensions.Cast<XmlElement>().Select(nodeExtension => nodeExtension.SelectSingleNode("title")?.InnerText));
                    extensionTitles = string.Join("|", titles);
                }

                // Each keyword reads its attribute from an ancestor element. Promotional and
                // form-type values are rewritten from their short prefixes to the longer code
                // prefixes. Keywords with neither a Value nor a Type are dropped.
                var keywords = new List<LeafKeyword>
                {
                    new () { KeywordType = "ich_keyword_type_1", Value = leafNode.SelectSingleNode("ancestor::*/@indication")?.Value },
                    new () { KeywordType = "ich_keyword_type_2", Value = leafNode.SelectSingleNode("ancestor::*/@substance")?.Value },
                    new () { KeywordType = "ich_keyword_type_3", Value = leafNode.SelectSingleNode("ancestor::*/@manufacturer")?.Value },
                    new () { KeywordType = "ich_keyword_type_4", Value = leafNode.SelectSingleNode("ancestor::*/@product-name")?.Value },
                    new () { KeywordType = "ich_keyword_type_5", Value = leafNode.SelectSingleNode("ancestor::*/@dosageform")?.Value },
                    new () { KeywordType = "ich_keyword_type_6", Value = leafNode.SelectSingleNode("ancestor::*/@excipient")?.Value },
                    new () { KeywordType = "ich_keyword_type_11", Value = extensionTitles },
                    new () { KeywordType = "us_keyword_definition_type_1", Value = leafNode.SelectSingleNode("ancestor::*/@material-id")?.Value },
                    new () { KeywordType = "us_keyword_definition_type_2", Value = leafNode.SelectSingleNode("ancestor::*/@issue-date")?.Value },
                    new () { KeywordType = "us-promotional-material-type", Type = leafNode.SelectSingleNode("ancestor::*/@promotional-material-type")?.Value?.Replace("fdapmt", "us_promo_material_type_") },
                    new () { KeywordType = "us-promotional-material-audience-type", Type = leafNode.SelectSingleNode("ancestor::*/@promotional-material-audience-type")?.Value?.Replace("fdapmat", "us_promo_material_audience_type_") },
                    new () { KeywordType = "us-promotional-document-type", Type = leafNode.SelectSingleNode("ancestor::*/@promotional-material-doc-type")?.Value?.Replace("fdapmdt", "us_promo_document_type_") },
                    new () { KeywordType = US_FORM_TYPE, Type = leafNode.SelectSingleNode("ancestor::*/@form-type")?.Value?.Replace("fdaft", "us_form_type_") }
                }.Where(keyword => keyword.Value != null || keyword.Type != null).ToList();

                // GetSectionCode may add a form-type keyword to this same list, so it must run
                // before the list is stored on the leaf.
                var sectionCode = GetSectionCode(nodeName, ref keywords);
                var operation = leafNode.GetAttribute("operation");
                // The delete check ignores case, while the Operation property keeps the attribute
                // as written. A deleted leaf gets no DocumentPath, so the prefix applies only to
                // leafs that point to a file.
                var isDelete = operation.Equals("delete", StringComparison.InvariantCultureIgnoreCase);

                var leaf = new Leaf
                {
                    LeafId = leafNode.GetAttribute("ID"),
                    Section = sectionCode,
                    LeafTitle = leafNode.SelectSingleNode("title")?.InnerText,
                    DocumentPath = isDelete ?  null : documentPathPrefix + leafNode.GetAttribute("xlink:href"),
                    Operation = leafNode.GetAttribute("operation"),
                    ModifiedFile = leafNode.GetAttribute("modified-file"),
                    Keywords = keywords
                };

                leafs[leaf.LeafId] = leaf;
            }

            return leafs;
        }

        /// <summary>
        /// Maps a section element name to a section code. Fixed names are matched first, and the
        /// form sections also add a form-type keyword to the list. For any other name the code is
        /// derived: character 1 gives the module, with module 1 mapped to "us_1" and every other
        /// module to "ich_" plus that character.
        /// </summary>
        private static string GetSectionCode(string sectionName, ref List<LeafKeyword> leafKeywords)
        {
            string sectionCode = string.Empty;

            switch (sectionName)
            {
                case "form":
                    sectionCode = "us_1.1";
                    break;

                // Handle us forms
                case "m1-1-1-fda-form-1571":
                    sectionCode = "us_1.1";
                    leafKeywords.Add(new LeafKeyword { KeywordType = US_FORM_TYPE, Type = "us_form_type_1" });
                    break;
                case "m1-1-2-fda-form-356h":
                    sectionCode = "us_1.1";
                    leafKeywords.Add(new LeafKeyword { KeywordType = US_FORM_TYPE, Type = "us_form_type_2" });
                    break;
                case "m1-1-3-fda-form-3397":
                    sectionCode = "us_1.1";
                    leafKeywords.Add(new LeafKeyword { KeywordType = US_FORM_TYPE, Type = "us_form_type_3" });
                    break;
                case "m1-1-4-fda-form-2252":
                    sectionCode = "us_1.1";
                    leafKeywords.Add(new LeafKeyword { KeywordType = US_FORM_TYPE, Type = "us_form_type_4" });
                    break;
                case "m1-1-5-fda-form-2253":
                    sectionCode = "us_1.1";
                    leafKeywords.Add(new LeafKeyword { KeywordType = US_FORM_TYPE, Type = "us_form_type_5" });
                    break;
                case "m1-1-6-fda-form-2567":
                    sectionCode = "us_1.1";
                    leafKeywords.Add(new LeafKeyword { KeywordType = US_FORM_TYPE, Type = "us_form_type_6" });
                    break;

                case "m1-16-risk-management-plans":
                    sectionCode = "us_1.16.1";
                    break;

                case "m2-3-introduction":
                    sectionCode = "ich_2.3.i";
                    break;
                case "m2-3-a-appendices":
                    sectionCode = "ich_2.3.a.1";
                    break;
                case "m3-2-s-1-general-information":
                case "m3-2-s-1-1-nomenclature":
                case "m3-2-s-1-2-structure":
                case "m3-2-s-1-3-general-properties":
                    sectionCode = "ich_3.2.s.1";
                    break;

                default:
                    // Example: "m3-2-p-4-control" gives "ich_3". After "m3-" is dropped, the
                    // segments 2, p and 4 are appended, since each is numeric or one character
                    // long, and "control" stops the loop, giving "ich_3.2.p.4". Likewise,
                    // "m1-14-labeling" gives "us_1.14".
                    var firstSectionChar = sectionName[1];
                    if (firstSectionChar == '1')
                    {
                        sectionCode += "us_1";
                    }
                    else
                    {
                        sectionCode += $"ich_{firstSectionChar}";
                    }
                    sectionName = sectionName.Substring(3);

                    var segments = sectionName.Split('-');
                    for (int i = 0; i < segments.Length; i++)
                    {
                        var segment = segments[i];
                        if (segment.Length != 1
                            && !segment.All(char.IsNumber))
                            break;

                        sectionCode += $".{segment}";
                    }
                    break;
            }

            return sectionCode;
        }

        /// <summary>
        /// Collects every document element under the application of any submission in the file.
        /// Each update flag is true when the title or text element carries updateMode 'R'.
        /// </summary>
        private static IList<Document> ReadDocuments(XmlDocument document, XmlNamespaceManager namespaceManager)
        {
            List<Document> documents = new();

            var documentNodes = document.SelectNodes("//any:submissionUnit/any:componentOf1/any:submission/any:componentOf/any:application/any:component/any:document", namespaceManager);
            if (documentNodes == null)
                return documents;

            foreach (XmlElement documentNode in documentNodes)
            {
                var newDocument = new Document
                {
                    IdRoot = documentNode.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    DocumentTitle = documentNode.SelectSingleNode("any:title/@value", namespaceManager)?.Value,
                    DocumentTextReferenceValue = documentNode.SelectSingleNode("any:text/any:reference/@value", namespaceManager)?.Value,
                    DocumentTextDescriptionValue = documentNode.SelectSingleNode("any:text/any:description/@value", namespaceManager)?.Value,
                    DocumentTextLanguage = documentNode.SelectSingleNode("any:text/@language", namespaceManager)?.Value,
                    IsTitleUpdate = documentNode.SelectSingleNode("any:title[@updateMode='R']", namespaceManager) != null,
                    IsTextUpdate = documentNode.SelectSingleNode("any:text[@updateMode='R']", namespaceManager) != null
                };

                documents.Add(newDocument);
            }

            return documents;
        }

        /// <summary>
        /// Reads the keyword definitions referenced by the given application element. IsUpdate is
        /// true if any descendant of a definition carries updateMode 'R'.
        /// </summary>
        private static IList<Keyword> ReadKeyWordDefinitions(XmlElement applicationElement, XmlNamespaceManager namespaceManager)
        {
            var keywords = new List<Keyword>();
            var keywordDefinitionNodes = applicationElement.SelectNodes("any:referencedBy/any:keywordDefinition", namespaceManager);
            if (keywordDefinitionNodes == null)
                return keywords;

            foreach (XmlElement keywordDefinitionNode in keywordDefinitionNodes)
            {
                var keyWord = new Keyword
                {
                    Code = keywordDefinitionNode.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    CodeSystem = keywordDefinitionNode.SelectSingleNode("any:code/@codeSystem", namespaceManager)?.Value,
                    StatusCode = keywordDefinitionNode.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    ValueCode = keywordDefinitionNode.SelectSingleNode("any:value/any:item/@code", namespaceManager)?.Value,
                    ValueCodeSystem = keywordDefinitionNode.SelectSingleNode("any:value/any:item/@codeSystem", namespaceManager)?.Value,
                    ValueDisplayNameValue = keywordDefinitionNode.SelectSingleNode("any:value/any:item/any:displayName/@value", namespaceManager)?.Value,
                    IsUpdate = keywordDefinitionNode.SelectSingleNode("descendant::*[@updateMode='R']", namespaceManager) != null
                };
                keywords.Add(keyWord);
            }

            return keywords;
        }

        /// <summary>
        /// Reads every contactParty element in the file. The contactPerson element is kept whole as
        /// its outer XML text rather than split into fields.
        /// </summary>
        private static IList<Contact> ReadContacts(XmlDocument document, XmlNamespaceManager namespaceManager)
        {
            var contacts = new List<Contact>();
            var contactPartyNodes = document.SelectNodes("//any:contactParty", namespaceManager);
            if (contactPartyNodes == null)
                return contacts;

            foreach (XmlElement contactPartyNode in contactPartyNodes)
            {
                var contact = new Contact
                {
                    IdRoot = contactPartyNode.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    Code = contactPartyNode.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    StatusCode = contactPartyNode.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    ContactPersonXml = contactPartyNode.SelectSingleNode("any:contactPerson", namespaceManager)?.OuterXml
                };
                contacts.Add(contact);
            }

            return contacts;
        }

        /// <summary>
        /// Reads every contextOfUse in the file, including those of other submissions. A context is
        /// skipped when it has a subjectOf with negationInd 'true' whose submission reference id
        /// root equals submissionIdRoot.
        /// </summary>
        private static IList<ContextOfUse> ReadContextOfUses(XmlDocument document, XmlNamespaceManager namespaceManager, string submissionIdRoot)
        {
            var contextOfUses = new List<ContextOfUse>();
            var contextOfUseNodes = document.SelectNodes("//any:contextOfUse", namespaceManager);
            if (contextOfUseNodes == null)
                return contextOfUses;

            foreach (XmlElement contextOfUseNode in contextOfUseNodes)
            {
                // Remove relatedSubmissionReference-Node, that points to a submissionId which is not this one
                if (contextOfUseNode.SelectSingleNode($"any:subjectOf[@negationInd='true']/any:submissionReference/any:id/any:item[@root='{submissionIdRoot}']", namespaceManager) != null)
                    continue;

                // The priority number and its update flag sit on the parent element, hence the
                // ".." step.
                var contextOfUse = new ContextOfUse
                {
                    IdRoot = contextOfUseNode.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    IdExtension = contextOfUseNode.SelectSingleNode("any:id/@extension", namespaceManager)?.Value,
                    Code = contextOfUseNode.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    StatusCode = contextOfUseNode.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    DocumentReferenceIdRoot = contextOfUseNode.SelectSingleNode("any:derivedFrom/any:documentReference/any:id/@root", namespaceManager)?.Value,
                    DocumentReferenceIdExtension = contextOfUseNode.SelectSingleNode("any:derivedFrom/any:documentReference/any:id/@extension", namespaceManager)?.Value,
                    PriorityNumber = contextOfUseNode.SelectSingleNode("../any:priorityNumber/@value", namespaceManager)?.Value,
                    IsUpdate = contextOfUseNode.SelectSingleNode("../any:priorityNumber[@updateMode='R']", namespaceManager) != null,
                    Keywords = new List<ContextOfUseKeyword>(),
                    Replaces = new List<ContextOfUseReplace>()
                };
                // Keyword references keep their code and code system as attribute strings;
                // GetAttribute gives an empty string for a missing attribute.
                var keywordNodes = contextOfUseNode.SelectNodes("any:referencedBy/any:keyword/any:code", namespaceManager);
                if (keywordNodes != null)
                {
                    foreach (XmlElement keywordNode in keywordNodes)
                    {
                        contextOfUse.Keywords.Add(
                            new ContextOfUseKeyword
                            {
                                Code = keywordNode.GetAttribute("code"),
                                CodeSystem = keywordNode.GetAttribute("codeSystem")
                            });
                    }
                }

                // Replacements without an id root are skipped; a missing extension is kept as
                // null.
                var replacementOfsNodes = contextOfUseNode.SelectNodes("any:replacementOf/any:relatedContextOfUse", namespaceManager);
                if (replacementOfsNodes != null)
                {
                    foreach (XmlElement replacementOfNode in replacementOfsNodes)
                    {
                        string replaceIdRoot = replacementOfNode.SelectSingleNode("any:id/@root", namespaceManager)?.Value;
                        if (replaceIdRoot != null)
                            contextOfUse.Replaces.Add(new ContextOfUseReplace
                            {
                                ReplaceIdRoot = replaceIdRoot,
                                ReplaceIdExtension = replacementOfNode.SelectSingleNode("any:id/@extension", namespaceManager)?.Value
                            });
                    }
                }

                contextOfUses.Add(contextOfUse);
            }

            return contextOfUses;
        }

        /// <summary>
        /// Sets Id and writes it as the foreign key on every child in all five lists. It reaches
        /// only the children present at the time of the call, so items added afterwards keep their
        /// old key.
        /// </summary>
        public void SetId(long id)
        {
            Id = id;
            foreach (var document in Documents)
                document.SubmissionUnitIdFk = id;
            foreach (var keyword in Keywords)
                keyword.SubmissionUnitIdFk = id;
            foreach (var contextOfUse in ContextOfUses)
                contextOfUse.SubmissionUnitIdFk = id;
            foreach (var contact in Contacts)
                contact.SubmissionUnitIdFk = id;
            foreach (var leaf in Leafs)
                leaf.SubmissionUnitIdFk = id;
        }

        /// <summary>
        /// Finds the checksum file for the unit. The given alternative paths and Path are gathered
        /// into a set, which drops exact duplicates, and each candidate's folder is checked for a
        /// checksum file. The first file found ends the search, and its full text is the checksum.
        /// newPath is set only when that candidate is not Path, and null comes back when no file
        /// exists.
        /// </summary>
        private string GetChecksumFromFileSystem(IEnumerable<string> fullAlternativePathsToCheck, out string newPath)
        {
            string checksum = null;
            newPath = null;
            foreach (var alternativePath in fullAlternativePathsToCheck.Append(Path).ToHashSet())
            {
                // Any error for one candidate, such as an unreadable file, is swallowed, and the
                // next candidate is tried.
                try
                {
                    var alternativeFolder = System.IO.Path.GetDirectoryName(alternativePath);
                    if (string.IsNullOrEmpty(alternativeFolder))
                        continue;
                    // The file name depends on whether Path itself is legacy, not on the
                    // candidate: index-md5.txt beside legacy indexes, sha256.txt otherwise.
                    string checksumFile = System.IO.Path.Combine(alternativeFolder, IsLegacy() ? "index-md5.txt" : "sha256.txt");
                    if (!System.IO.File.Exists(checksumFile))
                        continue;
                    checksum = System.IO.File.ReadAllText(checksumFile);
                    if (alternativePath != Path)
                        newPath = alternativePath;
                    break;
                }
                catch
                {
                    // ignored
                }
            }

            return checksum;
        }

        /// <summary>
        /// Returns true when the stored checksum is null or differs from the current file. For US
        /// units it also returns true when a non-null submission id argument differs from
        /// SubmissionIdRoot, ignoring case; null arguments take no part in this check.
        /// </summary>
        public bool IsCacheRefreshNeeded(string submissionRootId , string legacySubmissionRootId, string[] fullAlternativePathsToCheck, out string newPath)
        {
            newPath = null;
            bool submissionIdChanged = _regionEnum == SubmissionRegion.US &&
                                (submissionRootId?.Equals(SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) == false ||
                                 legacySubmissionRootId?.Equals(SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) == false);

            // Example: with Checksum null, the ?. operator skips the whole call, so newPath stays
            // null and the result is !(false), which is true. Otherwise the checksum comparison is
            // ordinal and exact, so any trailing whitespace in the file counts.
            return !(Checksum?.Equals(GetChecksumFromFileSystem(fullAlternativePathsToCheck, out newPath)) ?? false) || submissionIdChanged;
        }

        /// <summary>
        /// Legacy means the file name is anything other than submissionunit.xml, compared ignoring
        /// case; Path must already be set.
        /// </summary>
        private bool IsLegacy()
        {
            return !Path.EndsWith("submissionunit.xml", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The legacy route is considered only for US units; JP units never take it.
        /// </summary>
        public bool IsECtd3CheckNeeded()
        {
            return _regionEnum == SubmissionRegion.US;
        }
    }
}
