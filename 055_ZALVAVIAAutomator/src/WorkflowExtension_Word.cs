/*
 * Implements the Word document actions of a workflow extension: opening a .docx file read-only,
 * stepping through its paragraphs one per call, closing it, and extracting all its text in one
 * pass. Open documents live in a dictionary keyed by the file path, so OpenDocument must run
 * before GetNextParagraph and CloseDocument, and every call must pass the same path string. Each
 * paragraph is returned as an XML string holding its plain text and, optionally, its original XML
 * and a styled markup form. Numbering and table position are added when they can be resolved
 * through style inheritance and the numbering definitions. AutomaticCleanup closes whatever is
 * still open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Text;
using System.Xml.Linq;
using System.IO;
using ZALVAVIA.Automator.Globals;
using Docs = DocumentFormat.OpenXml;
using static ZALVAVIA.Automator.Globals.I18N;
using Misc = ZALVAVIA.Automator.Globals.Misc;

namespace ZALVAVIA.Automator
{
    public class WorkflowExtension_Word
    {
        [Import]
        CompositionContainer _myCC;
        [Import]
        IProfileData _profileData;
        [Import]
        IWorkflowRuntimeData _runtimeData;
        [Import]
        ILicenseData _licenseData;
        Extension _extension;
        public static CompositionContainer _debugCC;
        private const string SUBJECT = "Word documents";
        /// <summary>
        /// Maps each file path, exactly as passed, to its open document, a cursor over all of its
        /// paragraphs in document order, and the in-memory copy it was read from; that copy is
        /// non-null only when the file had to be repaired before it could be opened.
        /// </summary>
        private readonly Dictionary<string, Tuple<WordprocessingDocument, IEnumerator<Paragraph>, MemoryStream>> _openDocuments = new Dictionary<string, Tuple<WordprocessingDocument, IEnumerator<Paragraph>, MemoryStream>>();

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = "Office Documents", Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            // Every action uses _extension, so Initialize has to run after the imports are filled
            // and before any other method.
            _extension = new Extension(_profileData, _runtimeData);
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{B1C3059E-8BD7-417C-97F2-6A55FBA49E51}", Category = "Office Documents", Subject = SUBJECT, Check = "Open Document", Parameters = "save_error_to,save_success_to,report_error,file_path,save_external_references_to", LicKey = "General")]
        public void OpenDocument(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Get the paramater collection for this action.
            int index = _extension.GetActionParamsIndex(activity, modParams);
            // The active implementation's parameters are combined with modParams when each value
            // is resolved below.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;

            // Get the parameters.
            string saveError = _extension.GetParamResolved("save_error_to", actionParams, modParams, false, string.Empty);
            string saveSuccess = _extension.GetParamResolved("save_success_to", actionParams, modParams, false, string.Empty);
            string saveExternalReferencesTo = _extension.GetParamResolved("save_external_references_to", actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(_extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));   // False by default, unless the Process Values option is used.
            string filePath = _extension.GetParamResolved("file_path", actionParams, modParams, false, string.Empty);

            // Initialise success variable.
            if (!string.IsNullOrEmpty(saveSuccess))
            {
                // The success variable is set to true up front and HandleError is given its name,
                // so the variable stays true only if nothing fails.
                _extension.SetVariable(saveSuccess, true);
            }
            // Try and load the file.
            try
            {
                var documentData = OpenDocument(filePath);
                var document = documentData.Item1;
                // The cursor comes from Descendants, so paragraphs inside tables are visited too,
                // in document order. Opening the same path a second time replaces its entry and
                // restarts the cursor.
                _openDocuments[filePath] = Tuple.Create(document, document.MainDocumentPart.Document.Body.Descendants<Paragraph>().GetEnumerator(), documentData.Item2);
                if (!string.IsNullOrEmpty(saveExternalReferencesTo))
                {
                    // URIs of the settings part's external relationships come first, then those of
                    // the main part. Two references "a" and "b" are stored as "a|b".
                    var externalReferences = document.MainDocumentPart.DocumentSettingsPart.ExternalRelationships
                        .Select(reference => reference.Uri)
                        .Concat(document.MainDocumentPart.ExternalRelationships.Select(reference => reference.Uri));
                    _extension.SetVariable(saveExternalReferencesTo, string.Join("|", externalReferences));
                }
            }
            catch (Exception e)
            {
                _extension.HandleError(activity, index, saveSuccess, saveError, reportError, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_load_document", "Unable to load the document \"{0}\".", filePath), e);
            }
        }

        /// <summary>
        /// Returns the opened document and, when the file had to be repaired, the memory stream it
        /// was read from. The caller must keep that stream alive for as long as the document is
        /// open and dispose it afterwards; when no repair was needed it is null.
        /// </summary>
        private Tuple<WordprocessingDocument, MemoryStream> OpenDocument(string filePath)
        {
            try
            {
                // The first attempt opens the file read-only directly from disk, and no stream is
                // returned.
                return new Tuple<WordprocessingDocument, MemoryStream>(WordprocessingDocument.Open(filePath, false), null);
            }
            catch (OpenXmlPackageException e)
            {
                // "A malformed URI was found" in the served SDK, "Invalid Hyperlink: Malformed URI" in older ones.
                if (e.ToString().IndexOf("malformed URI", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The file's bytes are copied into memory so that the repair works on the copy
                    // and the file on disk is left unchanged.
                    var copy = new MemoryStream();
                    using var stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read);
                    stream.CopyTo(copy);
                    copy.Position = 0;
                    // WordUriFixer receives the copy and a delegate that maps every broken URI to
                    // one fixed Uri. The stream is rewound before and after the repair, because
                    // both the repair and the SDK read it from the start.
                    WordUriFixer.FixInvalidUri(copy, brokenUri => new Uri("error://invalid-uri"), true);
                    copy.Position = 0;
                    return new Tuple<WordprocessingDocument, MemoryStream>(WordprocessingDocument.Open(copy, false), copy);
                }
                else
                {
                    // Any other package error is rethrown with its stack intact and reaches the
                    // caller's catch block.
                    throw;
                }
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{B72A79EA-8E23-4336-8E17-A0D4B186D5A3}", Category = "Office Documents", Subject = SUBJECT, Check = "Get next paragraph", Parameters = "save_error_to,save_success_to,report_error,file_path,save_result_to,include_spl_text,include_original_xml", LicKey = "General")]
        public void GetNextParagraph(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Get the paramater collection for this action.
            int index = _extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;

            // Get the parameters.
            string saveError = _extension.GetParamResolved("save_error_to", actionParams, modParams, false, string.Empty);
            string saveSuccess = _extension.GetParamResolved("save_success_to", actionParams, modParams, false, string.Empty);
            // The result variable name is trimmed here, unlike in the other actions, because "_"
            // is appended to it further down to form the child variable name.
            string saveResult = _extension.GetParamResolved("save_result_to", actionParams, modParams, false, string.Empty).Trim();
            bool reportError = Misc.BoolFromString(_extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));   // False by default, unless the Process Values option is used.
            string filePath = _extension.GetParamResolved("file_path", actionParams, modParams, false, string.Empty);
            bool includeSPLText = Misc.BoolFromString(_extension.GetParamResolved("include_spl_text", actionParams, modParams, false, "false"));
            bool includeOriginalXML = Misc.BoolFromString(_extension.GetParamResolved("include_original_xml", actionParams, modParams, false, "false"));

            // Initialise success variable.
            if (!string.IsNullOrEmpty(saveSuccess))
            {
                _extension.SetVariable(saveSuccess, true);
            }

            if (!_openDocuments.ContainsKey(filePath))
            {
                // GetNextParagraph never opens a file itself. The path must match a key stored by
                // OpenDocument exactly.
                _extension.HandleError(activity, index, saveSuccess, saveError, reportError, I18N.AddWrapperWithDefault("i18n_office_error_document_not_loaded", "The document has to be loaded before using this"));
                return;
            }

            // Each call advances the shared cursor by one paragraph, so successive calls with the
            // same path return successive paragraphs. The cursor moves even when no result
            // variable is given.
            bool hasNext = _openDocuments[filePath].Item2.MoveNext();
            if (!hasNext)
            {
                // Running past the last paragraph is passed with reportError fixed at false. A
                // loop can use the success variable as its end condition without an error being
                // reported.
                _extension.HandleError(activity, index, saveSuccess, saveError, false, I18N.AddWrapperWithDefault("i18n_office_error_no_more_paragraphs", "No more paragraphs available."));
                return;
            }

            if (!string.IsNullOrEmpty(saveResult))
            {
                try
                {
                    var paragraph = _openDocuments[filePath].Item2.Current;
                    var resultBuilder = new StringBuilder();
                    // For a paragraph whose runs hold "Hello" and " world", the result starts as
                    // <paragraph><text>Hello world</text></paragraph>. The optional parts below
                    // are appended as further children.
                    AppendParagraphText(paragraph, resultBuilder);
                    var numberingProperties = GetNumberingProperties(paragraph);
                    var result = new XDocument(
                        new XElement("paragraph",
                            new XElement("text", resultBuilder.ToString())));
                    if (result.Root == null)
                        throw new Exception(I18N.L10NEx("i18n_office_error_xml_could_not_be_constructed", "Construction of the return XmlDocument failed!"));
                    if (includeOriginalXML)
                    {
                        result.Root.Add(new XElement("originalXml", XElement.Parse(paragraph.OuterXml)));
                    }
                    if (includeSPLText)
                    {
                        resultBuilder = new StringBuilder();
                        AppendParahraphTextSplFormat(paragraph, resultBuilder);
                        // The styled markup is built as a string and parsed back here. In that
                        // parse, an &#160; inserted by AppendParahraphTextSplFormat becomes a real
                        // non-breaking space character.
                        result.Root.Add(XElement.Parse(resultBuilder.ToString()));
                    }
                    if (numberingProperties != null)
                    {
                        // Numbering inherited from a style is a detached clone, so
                        // GetNumberingStyle finds no Document above it and the level is written as
                        // "unknown". Numbering set directly on the paragraph can be resolved to
                        // its level definition.
                        var numberingStyle = GetNumberingStyle(numberingProperties);
                        result.Root.Add(new XElement("numbering",
                            new XElement("numberingId", ((NonNegativeDecimalNumberType)numberingProperties.NumberingId).Val.ToString()),
                            new XElement("level", numberingStyle == null ? (object)"unknown" : XElement.Parse(numberingStyle.OuterXml))));
                    }
                    var tableInformation = GetTableInformation(paragraph);
                    if (tableInformation != null)
                    {
                        result.Root.Add(new XElement("table",
                            new XElement("column", tableInformation.Item1),
                            new XElement("row", tableInformation.Item2)));
                    }
                    // originalXml and the level element carry the Word namespace. Every element is
                    // renamed to its local name and namespace declarations are dropped, so that
                    // w:p is written as p and the result string has no prefixes.
                    foreach (var element in result.Root.DescendantsAndSelf())
                    {
                        element.Name = element.Name.LocalName;
                        element.ReplaceAttributes(
                            from xattrib in element.Attributes()
                            where !xattrib.IsNamespaceDeclaration
                            select new XAttribute(xattrib.Name.LocalName, xattrib.Value));
                    }
                    _extension.SetVariable(saveResult, saveResult + "_");           // That tells ZALVAVIA that this variable has child values
                    _extension.SetVariable(saveResult + "_", result.ToString());    // That is our actual child value.
                }
                catch (Exception e)
                {
                    _extension.HandleError(activity, index, saveSuccess, saveError, reportError, I18N.AddWrapperWithDefault("i18n_office_error_extracting_data", "Error while extracting result data"), e);
                }
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{92A1A331-B916-4D0B-AC57-268D826CD80B}", Category = "Office Documents", Subject = SUBJECT, Check = "Close Document", Parameters = "save_error_to,save_success_to,report_error,file_path", LicKey = "General")]
        public void CloseDocument(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Get the paramater collection for this action.
            int index = _extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;

            // Get the parameters.
            string saveError = _extension.GetParamResolved("save_error_to", actionParams, modParams, false, string.Empty);
            string saveSuccess = _extension.GetParamResolved("save_success_to", actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(_extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));   // False by default, unless the Process Values option is used.
            string filePath = _extension.GetParamResolved("file_path", actionParams, modParams, false, string.Empty);

            // Initialise success variable.
            if (!string.IsNullOrEmpty(saveSuccess))
            {
                _extension.SetVariable(saveSuccess, true);
            }

            // Try and close the file.
            try
            {
                // Sanity checks.
                if (!_openDocuments.ContainsKey(filePath))
                {
                    _extension.HandleError(activity, index, saveSuccess, saveError, reportError, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", "Unable to close the document \"{0}\"", filePath));
                    return;
                }

                try
                {
                    // The tuple is deconstructed so that the document, its cursor and any repair
                    // stream are all released together.
                    var (wordprocessingDocument, enumerator, stream) = _openDocuments[filePath];
                    wordprocessingDocument.Close();
                    enumerator.Dispose();
                    stream?.Dispose();
                }
                catch (Exception)
                {
                }

                _openDocuments.Remove(filePath);
            }
            catch (Exception e)
            {
                _extension.HandleError(activity, index, saveSuccess, saveError, reportError, I18N.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", "Unable to close the document \"{0}\"", filePath), e);
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{DA17EB47-7A5C-4B3A-940A-F1C44088808F}", Category = "Office Documents", Subject = SUBJECT, Check = "Serialize to Text", Parameters = "save_error_to,save_success_to,report_error,file_path,save_result_to,limit_to_style", LicKey = "General")]
        public void SerializeToText(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = _extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;

            // Get the parameters.
            string saveError = _extension.GetParamResolved("save_error_to", actionParams, modParams, false, string.Empty);
            string saveSuccess = _extension.GetParamResolved("save_success_to", actionParams, modParams, false, string.Empty);
            string saveResult = _extension.GetParamResolved("save_result_to", actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(_extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));   // False by default, unless the Process Values option is used.
            string filePath = _extension.GetParamResolved("file_path", actionParams, modParams, false, string.Empty);
            string limitToStyle = _extension.GetParamResolved("limit_to_style", actionParams, modParams, false, string.Empty);

            // Initialise success variable.
            if (!string.IsNullOrEmpty(saveSuccess))
            {
                _extension.SetVariable(saveSuccess, true);
            }

            var sb = new StringBuilder();
            try
            {
                // SerializeToText opens its own copy of the file and never touches _openDocuments.
                // Both the document and the stream are disposed on exit, and a null stream is
                // allowed by using.
                var documentData = OpenDocument(filePath);
                using (documentData.Item2)
                using (var document = documentData.Item1)
                {
                    // Only the direct children of the body are walked. WalkThroughElement descends
                    // into tables itself.
                    foreach (var element in document.MainDocumentPart.Document.Body.ChildElements)
                    {
                        Func<Paragraph, bool> outputPredicate;
                        if (string.IsNullOrEmpty(limitToStyle))
                        {
                            outputPredicate = paragraph => true;
                        }
                        else
                        {
                            // The style filter compares only the style ID set directly on the
                            // paragraph, with a case-sensitive ordinal match. A paragraph with no
                            // style ID is left out whenever a filter is given.
                            outputPredicate = paragraph => paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.ParagraphStyleId != null && string.Equals(limitToStyle, paragraph.ParagraphProperties.ParagraphStyleId.Val.Value);
                        }
                        // Paragraph texts are appended with nothing between them, so paragraphs
                        // "A" and "B" produce "AB".
                        WalkThroughElement(element, outputPredicate, AppendParagraphText, sb);
                    }
                }
            }
            catch (Exception e)
            {
                _extension.HandleError(activity, index, saveSuccess, saveError, reportError, I18N.AddWrapperWithDefault("i18n_office_error_cannot_extract_text", "Unable to extract the text from the word document."), e);
            }
            // The result is written even after an error, and then holds whatever text was
            // collected before the failure.
            if (!string.IsNullOrEmpty(saveResult))
            {
                _extension.SetVariable(saveResult, sb.ToString());
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C2F16EA0-8ED7-4EAD-A159-A0A580237759}", Category = "Office Documents", Subject = "Word documents", Check = "AutomaticCleanup", Parameters = "", LicKey = "General")]
        public void AutomaticCleanup(bool dummy, string context = null)
        {
            // Cleanup runs only when the context string contains the subject text "Word
            // documents", so calls meant for other subjects leave these documents open.
            if (context == null || !context.Contains(SUBJECT)) return;

            _extension.LoggInfo("WorkflowExtension_Word: AutomaticCleanup");
            try
            {
                foreach (KeyValuePair<string, Tuple<WordprocessingDocument, IEnumerator<Paragraph>, MemoryStream>> fileOpenDoc in _openDocuments)
                {
                    try
                    {
                        (WordprocessingDocument openWordDoc, IEnumerator<Paragraph> enumerator, MemoryStream stream) = fileOpenDoc.Value;
                        openWordDoc.Close();
                        enumerator.Dispose();
                        stream?.Dispose();
                        _extension.LoggInfo("WorkflowExtension_Word: AutomaticCleanup - " + fileOpenDoc.Key);
                    }
                    catch (Exception e)
                    {
                        // A failure on one document is reported without an activity and the loop
                        // moves on, so the remaining documents are still closed.
                        _extension.HandleError(null, 0, null, null, false, "Unable to close the document \"" + fileOpenDoc.Key + "\"", e);
                    }
                }
                // The dictionary is cleared only after every entry has been processed, because
                // removing entries while enumerating it would throw.
                _openDocuments.Clear();
            }
            catch
            {
                // The error handling might crash so we won't
                // leave the operator to clean up our aftermath.
            }
        }

        /// <summary>
        /// Only Run elements that are direct children of the paragraph are read, and within them
        /// only Text elements. Runs nested inside other elements add nothing, and neither do tabs
        /// or breaks.
        /// </summary>
        private void AppendParagraphText(Paragraph paragraph, StringBuilder resultBuilder)
        {
            foreach (var openXmlElement in paragraph.ChildElements
                .OfType<Run>())
            {
                var run = (Run)openXmlElement;
                foreach (var runElement in run.ChildElements
                    .OfType<Text>())
                {
                    resultBuilder.Append(runElement.InnerText);
                }
            }
        }

        /// <summary>
        /// Produces one splText element in which runs that are bold, italic or underlined are
        /// wrapped in content elements. The styleCode lists the styles in the order bold, italics,
        /// underline. A bold run "Hi" followed by a plain " there" gives &lt;splText&gt;&lt;content
        /// styleCode="bold"&gt;Hi&lt;/content&gt; there&lt;/splText&gt;.
        /// </summary>
        private void AppendParahraphTextSplFormat(Paragraph paragraph, StringBuilder resultBuilder)
        {
            var splText = new XElement("splText");
            foreach (var runElement in paragraph.ChildElements.OfType<Run>())
            {
                var addTo = splText;
                if (runElement.RunProperties is { } run)
                {
                    List<string> styles = new List<string>();
                    // Bold counts when it is present with no value or a true value. Italic and
                    // underline count whenever their elements are present, whatever their value.
                    if (run.Bold is { } bold && (bold.Val is null || bold.Val.Value))
                    {
                        styles.Add("bold");
                    }
                    if (run.Italic != null)
                    {
                        styles.Add("italics");
                    }
                    if (run.Underline != null)
                    {
                        styles.Add("underline");
                    }
                    if (styles.Any())
                    {
                        addTo = new XElement("content", new XAttribute("styleCode", string.Join(" ", styles)));
                        splText.Add(addTo);
                    }
                }
                foreach (var openXmlElement in runElement.ChildElements.OfType<Text>())
                {
                    addTo.Add(openXmlElement.InnerText);
                }
            }
            // A single space standing alone between two tags, for example a space-only run between
            // two styled runs, is turned into a &#160; entity.
            resultBuilder.Append(splText.ToString().Replace("> <", ">&#160;<"));
        }

        /// <summary>
        /// Recursively sends every paragraph that passes outputPredicate to the output delegate,
        /// descending from tables into rows and from rows into cells. Property and bookmark
        /// elements are skipped without a log entry, and any other element type is only logged.
        /// </summary>
        private void WalkThroughElement(OpenXmlElement element, Func<Paragraph, bool> outputPredicate, Action<Paragraph, StringBuilder> output, StringBuilder resultBuilder)
        {
            // Those are all elements just describing the document.
            if (element is TableProperties || element is TableCellProperties || element is ParagraphProperties || element is SectionProperties || element is BookmarkStart || element is BookmarkEnd)
            {
                return;
            }
            else if (element is Paragraph)
            {
                var paragraph = (Paragraph)element;
                if (outputPredicate(paragraph))
                {
                    output(paragraph, resultBuilder);
                }
                // The looked-up style is not used by this method.
                GetStyleFromParagraph(paragraph);
            }
            else if (element is Table)
            {
                // Walk through the children.
                var table = (Table)element;
                foreach (var tableRow in table.ChildElements.OfType<TableRow>())
                {
                    WalkThroughElement(tableRow, outputPredicate, output, resultBuilder);
                }
            }
            else if (element is TableRow)
            {
                var tableRow = (TableRow)element;
                foreach (var tableCell in tableRow.ChildElements)
                {
                    WalkThroughElement(tableCell, outputPredicate, output, resultBuilder);
                }
            }
            else if (element is TableCell)
            {
                var tableCell = (TableCell)element;
                foreach (var child in tableCell.ChildElements)
                {
                    WalkThroughElement(child, outputPredicate, output, resultBuilder);
                }
            }
            else
            {
                _extension.LoggInfo($"DEBUG: Unknonwn Element type: {element.GetType()}");
            }
        }

        /// <summary>
        /// Resolves the paragraph's directly assigned style ID to the matching paragraph-type style
        /// in the style definitions, or returns null when the paragraph has no style ID or is not
        /// attached under a Document.
        /// </summary>
        private static Style GetStyleFromParagraph(Paragraph paragraph)
        {
            // Sanity check
            if (paragraph.ParagraphProperties == null || paragraph.ParagraphProperties.ParagraphStyleId == null)
            {
                return null;
            }

            // Get the id of the style.
            // For example "TSUEberschriften_0".
            var styleId = paragraph.ParagraphProperties.ParagraphStyleId.Val.ToString();

            // Find the parent element. Primary the document.
            OpenXmlElement parent = paragraph;
            // The walk up the tree reaches the Document element, which gives access to the main
            // part and therefore to its style definitions.
            while (parent != null && !(parent is Document))
            {
                parent = parent.Parent;
            }

            if (parent == null)
            {
                return null;
            }
            var document = (Document)parent;

            // Find the style in the style definitions.
            var style = document.MainDocumentPart.StyleDefinitionsPart.Styles
                .Elements<Style>()
                .FirstOrDefault(st => st.StyleId.ToString().Equals(styleId) && st.Type == StyleValues.Paragraph);
            return style;
        }

        /// <summary>
        /// Numbering properties set directly on the paragraph are returned as they are, even when
        /// incomplete. Otherwise the style chain is searched, starting from the paragraph's own
        /// style.
        /// </summary>
        private static NumberingProperties GetNumberingProperties(Paragraph paragraph)
        {
            // Get the numbering properties directly from the paragraph.
            if (paragraph.ParagraphProperties != null && paragraph.ParagraphProperties.NumberingProperties != null)
            {
                return paragraph.ParagraphProperties.NumberingProperties;
            }

            // Otherwise get the properties of the style, this is likely dervied from the parent.
            var style = GetStyleFromParagraph(paragraph);
            return GetNumberingProperties(style, null);
        }

        /// <summary>
        /// Walks up the BasedOn chain and fills in the numbering ID and level reference from the
        /// nearest style that defines each one. It stops as soon as both are known. Example: a
        /// style with level 1 and no ID, based on a style with ID 5, gives ID 5 and level 1.
        /// </summary>
        private static NumberingProperties GetNumberingProperties(Style style, NumberingProperties knownProperties)
        {
            if (style is null)
            {
                // We reached the end of the line.
                return knownProperties;
            }

            // Merge in new information from this style.
            if (style.StyleParagraphProperties != null && style.StyleParagraphProperties.NumberingProperties != null)
            {
                if (knownProperties != null)
                {
                    if (knownProperties.NumberingId is null)
                    {
                        // Values found on a style are cloned before they are attached, so the
                        // style definitions themselves are never modified by the merge.
                        knownProperties.NumberingId = (NumberingId)style.StyleParagraphProperties.NumberingProperties.NumberingId?.CloneNode(true);
                    }

                    if (knownProperties.NumberingLevelReference is null)
                    {
                        knownProperties.NumberingLevelReference = (NumberingLevelReference)style.StyleParagraphProperties.NumberingProperties.NumberingLevelReference?.CloneNode(true);
                    }
                }
                else
                {
                    knownProperties = (NumberingProperties)style.StyleParagraphProperties.NumberingProperties.CloneNode(true);
                }
                
                if (knownProperties.NumberingId != null && knownProperties.NumberingLevelReference != null)
                {
                    return knownProperties;
                }
            }

            // Otherwise get the properties of the next style, if there is any.
            if (style.BasedOn != null)
            {
                // The base style is looked up among the sibling Style elements by paragraph type
                // and ID. If no base style matches, the next call receives null and returns what
                // has been collected so far.
                return GetNumberingProperties(style.Parent.Elements<Style>().FirstOrDefault(st => st.Type == StyleValues.Paragraph && st.StyleId.ToString().Equals(style.BasedOn.Val.ToString())), knownProperties);
            }

            return knownProperties;
        }

        /// <summary>
        /// Follows the numbering chain from the instance's numbering ID to its abstract numbering
        /// definition, then to the Level whose index matches the level reference. Returns null
        /// whenever a link in that chain is missing.
        /// </summary>
        private static Level GetNumberingStyle(NumberingProperties numberingProperties)
        {
            var numberingId = ((NonNegativeDecimalNumberType)numberingProperties.NumberingId).Val.Value;
            // A missing level reference means level 0.
            var numberingLevel = numberingProperties.NumberingLevelReference != null ? numberingProperties.NumberingLevelReference.Val.Value : 0;

            // Find the parent element. Primary the document.
            OpenXmlElement element = numberingProperties;
            while (element != null && !(element is Document))
            {
                element = element.Parent;
            }

            if (element == null)
            {
                return null;
            }
            var document = (Document)element;

            // Find the numbering in the defintions.
            var numberingInstance = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Descendants<NumberingInstance>()
                .FirstOrDefault(numberingInstanceLocal => numberingInstanceLocal.NumberID.Value == numberingId);
            if (numberingInstance == null)
            {
                return null;
            }

            var abstractNumDefinition = document.MainDocumentPart.NumberingDefinitionsPart.Numbering.Descendants<AbstractNum>()
                .FirstOrDefault(abstractNum => abstractNum.AbstractNumberId.Value == numberingInstance.AbstractNumId.Val.Value);
            if (abstractNumDefinition == null)
            {
                return null;
            }

            var abstractNumLevel = abstractNumDefinition.Descendants<Level>()
                .FirstOrDefault(level => level.LevelIndex.Value == numberingLevel);
            
            return abstractNumLevel;
        }

        /// <summary>
        /// Returns the paragraph's zero-based (column, row) within its table, or null when the
        /// paragraph is not in a table. A paragraph in the third cell of the second row gives (2,
        /// 1).
        /// </summary>
        private Tuple<int, int> GetTableInformation(DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph)
        {
            // Walk through ancestors until we find a body.
            int? row = null, column = null;
            var parent = paragraph.Parent;
            // The walk stops at the body, or as soon as both indexes have been found. In nested
            // tables this means the innermost cell and row win.
            while (!(parent is DocumentFormat.OpenXml.Wordprocessing.Body) && !(row.HasValue && column.HasValue))
            {
                if (parent is DocumentFormat.OpenXml.Wordprocessing.TableCell)
                {
                    var index = 0;
                    // Only TableCell siblings are counted, so row properties and other non-cell
                    // children do not shift the column index.
                    foreach (var sibling in parent.Parent.ChildElements.OfType<DocumentFormat.OpenXml.Wordprocessing.TableCell>())
                    {
                        if (parent == sibling)
                        {
                            column = index;
                            break;
                        }
                        index++;
                    }
                }
                else if (parent is DocumentFormat.OpenXml.Wordprocessing.TableRow)
                {
                    var index = 0;
                    // Only TableRow siblings are counted, so table properties and the grid
                    // definition do not shift the row index.
                    foreach (var sibling in parent.Parent.ChildElements.OfType<DocumentFormat.OpenXml.Wordprocessing.TableRow>())
                    {
                        if (parent == sibling)
                        {
                            row = index;
                            break;
                        }
                        index++;
                    }
                }
                parent = parent.Parent;
            }

            if (column.HasValue && row.HasValue)
            {
                return Tuple.Create(column.Value, row.Value);
            }
            return null;
        }
    }
}
