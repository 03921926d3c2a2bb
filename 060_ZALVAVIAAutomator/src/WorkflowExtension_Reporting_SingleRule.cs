/*
 * Collects the findings of one rule as an in-memory XML document, rooted at a findings element,
 * that holds subject elements, each headed by a details element. Initialize creates the document
 * and must run before any other call; the Add and Update methods then locate subjects by their
 * details text through FindSubject and append finding or infoonly rows under them. Add methods
 * reuse an existing subject, while Update methods replace it. Only the finding-producing Add
 * methods raise FindingsCounter, once per call. GetActivityResults returns the accumulated
 * results. Under the MEF Shared creation policy one instance serves every importer in a container,
 * so all callers share this state, and Initialize resets it for all of them.
 */
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using System.Xml;

namespace ZALVAVIA.Automator
{
    [Export(typeof(ZALVAVIA.Automator.Globals.IReportingExtensionWithDetails))]
    [ReportingExportAttribute(Format = "SingleRule")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class WorkflowExtension_Reporting_SingleRule : ZALVAVIA.Automator.Globals.IReportingExtensionWithDetails, IReportingExtension
    {
        /// <summary>
        /// Null until Initialize runs; holds the report document and the findings counter returned
        /// by GetActivityResults.
        /// </summary>
        private ActivityResults Results;
        /// <summary>
        /// The document's root findings element; every subject is appended directly beneath it.
        /// </summary>
        private XmlNode FindingsNode;

        /// <summary>
        /// Linear scan returning the first subject in document order that has a details child whose
        /// text equals the title, or null. The leading // searches the whole owning document, which
        /// here contains only the findings tree. Each Add or Update call therefore costs time
        /// proportional to the number of subjects already stored.
        /// </summary>
        private XmlNode FindSubject(string subjectTitle)
        {
            // A null title is treated as empty, so it matches a subject whose details element has
            // no text.
            string title = subjectTitle ?? string.Empty;
            foreach (XmlNode subject in FindingsNode.SelectNodes("//" + LocalDef.RPT_ELEM_SUBJECT))
            {
                foreach (XmlNode details in subject.SelectNodes(LocalDef.RPT_ELEM_DETAILS))
                {
                    if (details.InnerText == title)
                    {
                        return subject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces any earlier document, so subjects added before a second call are no longer
        /// reachable through Results.
        /// </summary>
        public void Initialize(string context = null)
        {
            Results = new ActivityResults();
            Results.FindingsCounter = 0;
            Results.ParametersUsed = null;
            Results.ActivityReport = new XmlDocument();

            FindingsNode = Results.ActivityReport.AppendChild(Results.ActivityReport.CreateElement("findings"));

            // Inserting the declaration before the existing root keeps it as the first node of the
            // document, as XML requires.
            Results.ActivityReport.InsertBefore(Results.ActivityReport.CreateXmlDeclaration(LocalDef.TXT_XML_VERSION, Encoding.UTF8.HeaderName, "yes"),
                                                Results.ActivityReport.DocumentElement);
        }

        public void AddContext(string item, string value)
        {
        }

        public void AddAttributes(Dictionary<string, string[]> attributes)
        {
        }

        /// <summary>
        /// Replace rather than merge: only the first matching subject is removed, and the rebuilt
        /// one goes to the end. For example, subject A with two findings updated with data x ends
        /// up last, with a single finding x. FindingsCounter is not changed here.
        /// </summary>
        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);

            if (selectSubject != null)
            {
                selectSubject.ParentNode.RemoveChild(selectSubject);
            }

            XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
            XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

            selectSubject = FindingsNode.AppendChild(xmlSubject);
            selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;

            foreach (var item in data)
            {
                selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.RPT_XML_FINDING)).InnerText = item;
            }
        }

        /// <summary>
        /// Same replace-and-move behaviour with infoonly rows; any finding rows of the old subject
        /// are dropped along with it.
        /// </summary>
        public void UpdateInfo(string ruleId, string subjectTitle, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);

            if (selectSubject != null)
            {
                selectSubject.ParentNode.RemoveChild(selectSubject);
            }

            XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
            XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

            selectSubject = FindingsNode.AppendChild(xmlSubject);
            selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;

            foreach (var item in data)
            {
                selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.TXT_RPT_ELEM_INFO_ONLY)).InnerText = item;
            }
        }

        /// <summary>
        /// Convenience overload that forwards with a null detail.
        /// </summary>
        public void AddFindingWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {
            AddFindingWithDuplicates(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// The body matches AddFinding: an existing subject is reused, and each data string becomes
        /// one more finding row.
        /// </summary>
        public void AddFindingWithDuplicates(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);
            if (selectSubject == null)
            {
                XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
                XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

                selectSubject = FindingsNode.AppendChild(xmlSubject);
                selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;
            }

            foreach (var item in data)
            {
                selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.RPT_XML_FINDING)).InnerText = item;
            }

            // The counter counts calls, not rows: three data strings add three finding elements
            // but only one to the count. An empty data array still adds one, and may leave a
            // subject with no finding rows.
            Results.FindingsCounter++;
        }

        public void AddFinding(string ruleId, string subjectTitle, params string[] data)
        {
            AddFinding(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        ///     Adds an element node to the findings node
        /// </summary>
        /// <param name="ruleId">The identifier of the triggered rule.</param>
        /// <param name="detail">The detail managed by the rule to be displayed in the Detail panel.</param>
        /// <param name="subjectTitle">The title used to display in the finding header row.</param>
        /// <param name="data">The message displayed in the row.</param>
        public void AddFinding(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            // Rows with the same subject title accumulate under one subject element instead of
            // creating a second one.
            var selectSubject = FindSubject(subjectTitle);
            if (selectSubject == null)
            {
                XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
                XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

                selectSubject = FindingsNode.AppendChild(xmlSubject);
                selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;
            }

            foreach (var item in data)
            {
                selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.RPT_XML_FINDING)).InnerText = item;
            }

            // Incremented once per call, whatever the length of data.
            Results.FindingsCounter++;
        }

        public void AddFindingRawText(string ruleId, string subjectTitle, params string[] data)
        {
            AddFindingRawText(ruleId, null, subjectTitle, data);
        }

        public void AddFindingRawText(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);
            if (selectSubject == null)
            {
                XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
                XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

                selectSubject = FindingsNode.AppendChild(xmlSubject);
                selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;
            }

            foreach (var item in data)
            {
                // InnerXml parses the item as markup, so malformed text throws XmlException. In
                // that case the subject and any rows already appended stay in place, and the
                // counter is not incremented.
                XmlNode newChild = selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.RPT_XML_FINDING));
                newChild.InnerXml = item;
                // The raw attribute with value true distinguishes markup rows from the plain-text
                // rows written by AddFinding.
                newChild.Attributes.Append(XmlHelper.Attr(Results.ActivityReport, "raw", "true"));
            }
            Results.FindingsCounter++;
        }

        public void AddInfo(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfo(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Info rows are written as infoonly elements and never change FindingsCounter.
        /// </summary>
        public void AddInfo(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);
            if (selectSubject == null)
            {
                XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
                XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

                // add node which holds all datarows of it
                selectSubject = FindingsNode.AppendChild(xmlSubject);
                selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;
            }

            foreach (var item in data)
            {
                selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.TXT_RPT_ELEM_INFO_ONLY)).InnerText = item;
            }
        }

        public void AddInfoRawText(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfoRawText(ruleId, null, subjectTitle, data);
        }

        public void AddInfoRawText(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);
            if (selectSubject == null)
            {
                XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
                XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

                selectSubject = FindingsNode.AppendChild(xmlSubject);
                selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;
            }

            foreach (var item in data)
            {
                XmlNode newChild = selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.TXT_RPT_ELEM_INFO_ONLY));
                // Same markup parsing as AddFindingRawText: invalid XML throws XmlException after
                // the subject has already been attached.
                newChild.InnerXml = item;
                newChild.Attributes.Append(XmlHelper.Attr(Results.ActivityReport, "raw", "true"));
            }
        }
        public void AddInfoWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfoWithDuplicates(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Same behaviour as AddInfo: an existing subject is reused and rows are appended.
        /// </summary>
        public void AddInfoWithDuplicates(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            var selectSubject = FindSubject(subjectTitle);
            if (selectSubject == null)
            {
                XmlElement xmlSubject = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_SUBJECT);
                XmlElement xmlDetails = Results.ActivityReport.CreateElement(LocalDef.RPT_ELEM_DETAILS);

                // add node which holds all datarows of it
                selectSubject = FindingsNode.AppendChild(xmlSubject);
                selectSubject.AppendChild(xmlDetails).InnerText = subjectTitle;
            }

            foreach (var item in data)
            {
                selectSubject.AppendChild(Results.ActivityReport.CreateElement(LocalDef.TXT_RPT_ELEM_INFO_ONLY)).InnerText = item;
            }
        }

        public void AddInfoHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {
        }

        public void AddFindingHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {
        }

        public void Save()
        {
        }

        /// <summary>
        /// The ruleId does not select anything; every call returns the same results built since the
        /// last Initialize.
        /// </summary>
        public ActivityResults GetActivityResults(string ruleId)
        {
            return Results;
        }

        public void MarkAsCompleted(string guid)
        {
        }

        public void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false)
        {
        }

        public void RestoreReport(string path)
        {
        }
       
        public void EvaluateResults()
        {
        }

        /// <summary>
        /// Always returns false and leaves the findings document unchanged; the same holds for
        /// AddSection and AddSectionItems.
        /// </summary>
        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            return false;
        }

        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            return false;
        }

        public bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            return false;
        }

        public void UpdateSeverity(string guid)
        {
            throw new Exception("Not implemented");
        }
    }
}
