/*
 * Scans folders for XML sources, turns each one into a CvFile through XPath queries, and combines
 * them into a CvFileList. That list can be written to cv.xml in a report folder and kept as the
 * cached lookup that CvLookup exposes. CvLookup throws until InitializeCvMappingXml has run with
 * skipCacheCreation false, so that call must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.eValidator
{
    public class CvMappingManager
    {
        private CvFileList _cvLookup;
        private readonly XmlSerializer _cvSerializer = new XmlSerializer(typeof(CvFileList));
        protected static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<CvMappingManager>);

        protected static ILog Logger => LoggerLazy.Value;

        public CvFileList CvLookup
        {
            get
            {
                if (_cvLookup == null)
                {
                    // It throws a localized message instead of returning null, so callers fail at
                    // once when no list has been cached.
                    throw new InvalidOperationException(I18N.L10N("i18n_txt_rpt_application_scope_not_set"));
                }

                return _cvLookup;
            }
            private set => _cvLookup = value;
        }

        /// <summary>
        /// All steps run inside one try, so any failure is logged as a warning and rethrown.
        /// </summary>
        public CvFileList InitializeCvMappingXml(IEnumerable<string> cvFolderPaths, bool skipCvXmlCreation, bool skipCacheCreation, string reportPath)
        {
            try
            {
                var cvFiles = new List<CvFile>();
                foreach (string cvFolderPath in cvFolderPaths)
                {
                    // Subfolders are searched too, and a missing folder makes GetFiles throw,
                    // which ends the whole run through the catch below.
                    foreach (string cvFile in Directory.GetFiles(cvFolderPath, "*.xml", SearchOption.AllDirectories))
                    {
                        var xDocument = XDocument.Load(cvFile);
                        // Oid and ShortName come from the first matching Identification element
                        // and are null when absent. Each Row becomes an entry whose code or
                        // description is null when its SimpleValue is missing, and either
                        // description column is accepted.
                        cvFiles.Add(new CvFile
                        {
                            File = cvFile,
                            Oid = xDocument.XPathSelectElement("//Identification/CanonicalVersionUri")?.Value,
                            ShortName = xDocument.XPathSelectElement("//Identification/ShortName")?.Value,
                            CvEntries = xDocument.XPathSelectElements("//Row").Select(row =>
                                new CvEntry
                                {
                                    Code = row.XPathSelectElement("Value[@ColumnRef='code']/SimpleValue")?.Value,
                                    Description = row.XPathSelectElement("Value[@ColumnRef='description' or @ColumnRef='description-eng']/SimpleValue")?.Value
                                }).ToArray()
                        });
                    }
                }

                // Duplicate oids across all folders make this constructor throw, ending the run
                // before any output is written.
                var cvFileList = new CvFileList(cvFiles);

                if (skipCvXmlCreation == false)
                {
                    var xmlSerializerNamespaces = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace stops the serializer from
                    // adding xsi and xsd declarations to the root.
                    xmlSerializerNamespaces.Add("", "");
                    var cvXmlPath = Path.Combine(reportPath, "cv.xml");

                    // StreamWriter replaces an existing cv.xml, and the serializer created once in
                    // the field initializer is reused here.
                    using (TextWriter writer = new StreamWriter(cvXmlPath))
                    {
                        _cvSerializer.Serialize(writer, cvFileList, xmlSerializerNamespaces);
                    }
                }

                // When skipCacheCreation is true, the list is only returned, and any earlier
                // cached lookup stays as it was.
                if (skipCacheCreation == false)
                {
                    CvLookup = cvFileList;
                }

                return cvFileList;
            }
            catch (Exception exception)
            {
                Logger.Warn("Failed to generate CV XML", exception);
                // A bare throw keeps the original exception and stack trace after the warning is
                // logged.
                throw;
            }
        }
    }
}
