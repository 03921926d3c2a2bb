/*
 * Carries the job-creation parameters together with a string payload, under one constant template
 * id.
 */
namespace Zalvavia.JobManagementServices.API.Client.v2
{
    public class CreateActivityJobPayloadDto
    {
        public const string TemplateId = "92d6a4dabee24c9bb14ce01e33b16c0d";
        public CreateJobDto Parameters { get; set; }

        public string Payload { get; set; }
    }
}
