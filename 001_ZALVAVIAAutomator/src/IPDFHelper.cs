/*
 * Contract for turning XSL-FO input into a PDF and for building full PDF reports.
 */
namespace ZALVAVIA.Automator
{
    public interface IPDFHelper
    {
        void CreatePDF(string config, string xslfo, string target);
        void GeneratePDFReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true);
    }
}
