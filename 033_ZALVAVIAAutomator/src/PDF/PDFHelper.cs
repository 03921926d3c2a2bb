/*
 * Turns an XML report into a PDF in two stages: GeneratePDFReport writes an embedded.xml index of
 * subreport files and runs the matching XSLFO_ stylesheet to produce an XSL-FO file, then
 * CreatePDF renders that file with Apache FOP, buffered in MyOutputStream, into the PDF. The
 * report, .fo and .pdf files share one base path, and temporary files are removed in a finally
 * block whether or not the steps succeed.
 */
using System.IO;
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Net;
using System.Text;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator.PDF
{
    public class PDFHelper : IPDFHelper
    {
        /// <summary>
        /// Used while the stylesheet runs, so that a document() call whose target cannot be loaded
        /// yields an empty root element instead of aborting the transform.
        /// </summary>
        internal class DocumentFunctionResolver : XmlUrlResolver
        {
            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                try
                {
                    return base.GetEntity(absoluteUri, role, ofObjectToReturn);
                }
                catch
                { 
                    return new MemoryStream(Encoding.UTF8.GetBytes("<root></root>"));
                }
            }
        }


        public void CreatePDF(string config, string xslfo, string target)
        {
            // FOP is configured from the config file and writes the rendered PDF into
            // MyOutputStream, not directly to disk.
            var fopFactory = org.apache.fop.apps.FopFactory.newInstance(new java.io.File(config));
            var outStream = new MyOutputStream();
            using (outStream)
            {
                var fopInst = fopFactory.newFop("application/pdf", outStream);
                // A transformer created without a stylesheet is an identity copy that streams the
                // XSL-FO file unchanged as SAX events into FOP's handler.
                javax.xml.transform.Transformer transformer = javax.xml.transform.TransformerFactory.newInstance().newTransformer();

                javax.xml.transform.Source src = new javax.xml.transform.stream.StreamSource(new java.io.File(xslfo));

                javax.xml.transform.Result result = new javax.xml.transform.sax.SAXResult(fopInst.getDefaultHandler());

                transformer.transform(src, result);
            }
            using (FileStream targetFile = File.Create(target))
            {
                var ms = (MyOutputStream)outStream;
                // GetBuffer returns the whole backing array, whose tail past the written data is
                // zero. The loop steps back to the last non-zero byte, so 5 bytes written into a
                // 256-byte buffer leave end at 4 and copy 5 bytes.
                byte[] buf = ms.Stream.GetBuffer();
                var end = buf.Length - 1;
                while (buf[end] == 0)
                    end--;
                byte[] nb = new byte[end + 1];
                Array.Copy(buf, nb, end + 1);
                targetFile.Write(nb, 0, nb.Length);
            }
        }

        public void GeneratePDFReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true)
        {
            var xslfoStyleSheet = "XSLFO_" + mainStyleSheet;
            // The name must contain .xml, or Substring gets -1 and throws before the try is
            // entered. For reports/run.xml this gives reports/run.fo and reports/run.pdf.
            var idx = mainReportFileName.LastIndexOf(".xml");
            var xslfo = mainReportFileName.Substring(0, idx) + ".fo";
            var pdf = mainReportFileName.Substring(0, idx) + ".pdf";
            try
            {
                // Build an embedded.xml file that references the report content. The report files are actual subreport fragments
                // which are listed here so the style sheet can reach them from a single XML file.
                var embeddedXml = new XmlDocument();
                embeddedXml.AppendChild(embeddedXml.CreateElement("root"));
                // Every .xml file in the files folder beside the report, except profile.xml,
                // becomes a subreport entry. For files/chart.xml the entry carries
                // file=files/chart.xml and id=chart.
                foreach (var filename in Directory.EnumerateFiles(Path.Combine(Path.GetDirectoryName(mainReportFileName), "files")))
                {
                    if (filename.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) &&
                        !Path.GetFileName(filename).Equals("profile.xml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        embeddedXml.DocumentElement.AppendChild(XmlHelper.Child(embeddedXml, "subreport", "", XmlHelper.Attr(embeddedXml, "file", "files/" + Path.GetFileName(filename))))
                            .Attributes.Append(XmlHelper.Attr(embeddedXml, "id", Path.GetFileName(filename).Replace(".xml", "")));
                    }
                }

                // Saved beside the report so the stylesheet can load it, and removed in the
                // finally block when deleteXslfoTempFiles is true.
                embeddedXml.Save(Path.Combine(Path.GetDirectoryName(mainReportFileName), "embedded.xml"));

                var xDoc = new XPathDocument(mainReportFileName);
                var resolver = new XmlUrlResolver();
                resolver.Credentials = CredentialCache.DefaultCredentials;
                var trans = new XslCompiledTransform();

                // Ensure StyleSheet is local
                if (File.Exists(Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), xslfoStyleSheet)))
                {
                    // If the stylesheet is not in Styles, the whole transform is skipped: no .fo
                    // or PDF is produced, and only the cleanup runs.
                    File.Copy(Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), xslfoStyleSheet),
                        Path.Combine(Path.GetDirectoryName(mainReportFileName), xslfoStyleSheet));
                    // transform:
                    var ssToUse = Path.Combine(Path.GetDirectoryName(mainReportFileName), xslfoStyleSheet);
                    XsltSettings settings = new XsltSettings();
                    // document() lets the stylesheet open embedded.xml and the subreports it
                    // lists.
                    settings.EnableDocumentFunction = true;
                    settings.EnableScript = true;
                    trans.Load(ssToUse, settings, resolver);
                    XmlWriterSettings writerSettings = new XmlWriterSettings();
                    writerSettings.Indent = true;
                    var xslfoWriter = XmlWriter.Create(xslfo, trans.OutputSettings);
                    DocumentFunctionResolver resolver2 = new DocumentFunctionResolver();
                    // Runs with DocumentFunctionResolver, so missing documents become empty roots.
                    // The writer must be closed before CreatePDF reads the .fo file.
                    trans.Transform(xDoc, null, xslfoWriter, resolver2);
                    xslfoWriter.Close();

                    CreatePDF(Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), "fop.xconf"), xslfo, pdf);
                }
            }
            finally
            {
                // embedded.xml and the .fo file are kept only when the flag is false. Each delete
                // swallows its own error, so the rest of the cleanup still runs and any exception
                // from the try keeps propagating.
                if (deleteXslfoTempFiles)
                {
                    try
                    {
                        File.Delete(Path.Combine(Path.GetDirectoryName(mainReportFileName), "embedded.xml"));
                    }
                    catch { }
                    try
                    {
                        File.Delete(xslfo);
                    }
                    catch { }
                }
                try
                {
                    // The copied stylesheet is removed whatever the flag says.
                    File.Delete(Path.Combine(Path.GetDirectoryName(mainReportFileName), xslfoStyleSheet));
                }
                catch { }
            }
        }

        /// <summary>
        /// Each typeof gives a compile-time reference to the assembly that defines the type. The
        /// method itself only prints the full type names.
        /// </summary>
        private void DummyFunctionToMakeSureReferencesGetCopiedProperly_DO_NOT_DELETE_THIS_CODE()
        {
            System.Console.WriteLine(typeof(sun.text.resources.de.FormatData_de_DE).FullName);
            System.Console.WriteLine(typeof(javax.tools.SimpleJavaFileObject).FullName);
            System.Console.WriteLine(typeof(javax.xml.bind.Binder).FullName);
            System.Console.WriteLine(typeof(javax.xml.crypto.dom.DOMStructure).FullName);
            
            System.Console.WriteLine(typeof(com.sun.org.apache.xerces.@internal.jaxp.SAXParserFactoryImpl).FullName);
            System.Console.WriteLine(typeof(com.sun.java_cup.@internal.runtime.Symbol).FullName);
            System.Console.WriteLine(typeof(com.sun.org.apache.xml.@internal.dtm.Axis).FullName);
        }
    }
}
