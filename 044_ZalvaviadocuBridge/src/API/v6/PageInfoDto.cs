/*
 * Page layout data: header and footer content, their margins, portrait and suppression flags, and
 * the page id.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public class PageInfoDto
    {
        public HeaderFooterDto Header { get; set; }
        public HeaderFooterDto Footer { get; set; }
        public HeaderFooterMarginsDto HeaderFooterMargins { get; set; }
        public bool HeaderFooterAlwaysPortrait { get; set; }
        public bool NoHeaderFooter { get; set; }
        public int PageId { get; set; }
    }
}
