/*
 * Mutable holder for one job's id, file, XML ticket, progress text and string-keyed settings.
 */
namespace ZALVAVIA.Automator
{
    public interface IJobInfo
    {
        string JobId { get; set; }
        string JobFile { get; set; }
        System.Xml.XmlDocument JobTicket { get; set; }
        string ProgressInfo { get; set; }
        System.Collections.Generic.Dictionary<string, string> JobSettings { get; set; }
    }
}
