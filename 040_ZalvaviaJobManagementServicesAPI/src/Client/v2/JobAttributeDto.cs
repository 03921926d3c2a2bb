/*
 * One attribute key with its string values, as held in CreateJobDto.Attributes.
 */
namespace Zalvavia.JobManagementServices.API.Client.v2
{
    public class JobAttributeDto
    {
        public string Key { get; set; }
        public string[] Values { get; set; }
    }
}
