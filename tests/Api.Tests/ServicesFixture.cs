/*
 * Builds one temporary Zalvavia environment that every test class in the services collection
 * shares. The constructor creates a uniquely named root, points the config environment variable at
 * its config folder, writes a freshly generated PFX certificate with access token, retry and
 * metrics settings, and seeds JSON data files for three service modules. StartServices then loads
 * those modules plus a Flaky module into one ServiceHost on a port the host picks, writes
 * servicehosts.xml with that port, and only then builds the system client factory. Dispose stops
 * the host and the factory and deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Castle.Windsor;
using Xunit;
using Zalvavia.Api.CastleWindsor;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;
using Zalvavia.Api.SystemClient;
using Zalvavia.Configuration;
using Zalvavia.CoreServices.API.v5;
using Zalvavia.JobManagementServices.API.v2;
using Zalvavia.SubmissionRepository.API.Client.v3;
using ZalvaviaServices;

namespace Api.Tests
{
    /// <summary>
    /// Binds the collection name "services" used by the test classes to one ServicesFixture, which
    /// xUnit creates once for the collection and disposes after the collection's last test.
    /// </summary>
    [CollectionDefinition("services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture>
    {
    }

    /// <summary>
    /// A Zalvavia config folder (system certificate made here, access token, retry and metrics settings,
    /// servicehosts.xml) and the stand-in services started in-process on a free port, seeded from a data
    /// folder.
    /// </summary>
    public class ServicesFixture : IDisposable
    {
        public ServicesFixture()
        {
            // A new GUID folder for each fixture, so separate runs get separate config and data.
            Root = Path.Combine(Path.GetTempPath(), "api-tests-" + Guid.NewGuid().ToString("N"));
            var current = Path.Combine(Root, "config", ZalvaviaConfigPath.CurrentConfig);
            var data = Path.Combine(Root, "data");
            Directory.CreateDirectory(current);
            Directory.CreateDirectory(data);
            // Set before any settings are read, so configuration lookups during the tests resolve
            // to this folder.
            Environment.SetEnvironmentVariable(ZalvaviaConfigFolder.EnvironmentVariable, Path.Combine(Root, "config"));

            // Written to the config root; accesstoken.xml and systemcertificate.xml refer to it as
            // system.pfx with the same password.
            File.WriteAllBytes(Path.Combine(Root, "config", "system.pfx"), MakeCertificate("test"));
            // Tokens last up to an hour, and closed sessions refresh every 0.1 s, so SecurityTests
            // sees a closed session within its 300 ms wait.
            File.WriteAllText(Path.Combine(current, "accesstoken.xml"),
                "<internalAccessToken issuer='zalvavia' audience='zalvavia-services' maxLifeTime='01:00:00' minLifeTime='00:10:00' sessionBlacklistRefreshInterval='00:00:00.1'>" +
                "<certificate file='system.pfx' password='test'/></internalAccessToken>");
            File.WriteAllText(Path.Combine(current, "systemcertificate.xml"), "<systemCertificate file='system.pfx' password='test'/>");
            // Two retries on 503 with a short first delay; the second call to FlakyService
            // succeeds only because of this.
            File.WriteAllText(Path.Combine(current, "serviceretry.xml"),
                "<serviceRetry retryCount='2' medianFirstRetryDelay='10' fastFirst='true'><handledResultCode>503</handledResultCode></serviceRetry>");
            // Metrics are enabled behind basic authentication; MetricsHostTests disables this file
            // for a moment and writes this text back afterwards.
            File.WriteAllText(Path.Combine(current, "metrics.xml"),
                "<metrics enabled='true'><basicAuthentication enabled='true'><credentials userName='scraper' password='s3cret:x'/></basicAuthentication></metrics>");
            // The seed files must exist before StartServices builds the services from the data
            // folder.
            WriteSeed(data);
            StartServices(data, current);
        }

        /// <summary>
        /// Apart from the constructor: SystemConfiguration reads the config folder when its type is first
        /// touched, which Mono may do when it compiles the method that names it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void StartServices(string data, string current)
        {
            // Each data-backed service is given the data folder that WriteSeed has just filled.
            Core = new CoreServicesService(data);
            Jobs = new JobManagementService(data);
            Repository = new SubmissionRepositoryService(data);
            Flaky = new FlakyService();
            // This validator uses Core in-process as its source of closed sessions, while
            // SecurityTests builds its own source over HTTP.
            Validator = new InternalAccessTokenValidator(SystemConfiguration.Current.GetInternalAccessTokenOptions(), Core);
            // Port 0 lets the host choose a free port, which is read back through Host.Port below.
            Host = new ServiceHost(0, Validator, Core, Jobs, Repository, Flaky);
            Host.Start();

            // Written only after Start, once the port is known; all four services share one host
            // and port and differ only by path prefix.
            File.WriteAllText(Path.Combine(current, "servicehosts.xml"),
                $"<serviceHosts><service name='CoreServices' scheme='http' host='127.0.0.1' port='{Host.Port}' path='CoreServices/'/>" +
                $"<service name='JobManagementServices' scheme='http' host='127.0.0.1' port='{Host.Port}' path='JobManagementServices/'/>" +
                $"<service name='SubmissionRepositoryService' scheme='http' host='127.0.0.1' port='{Host.Port}' path='SubmissionRepositoryService/'/>" +
                $"<service name='Flaky' scheme='http' host='127.0.0.1' port='{Host.Port}' path='Flaky/'/></serviceHosts>");
            // Resolved only after servicehosts.xml exists; the concrete type is kept so that
            // Client can call CreateClient with a user id.
            Factory = (SystemHttpClientFactory)new WindsorContainer().RegisterZalvaviaSystemClient().Resolve<ISystemHttpClientFactory>();
        }

        /// <summary>
        /// Temporary root holding config and data; MetricsHostTests edits metrics.xml under it.
        /// </summary>
        public string Root { get; }

        public CoreServicesService Core { get; private set; }

        public JobManagementService Jobs { get; private set; }

        public SubmissionRepositoryService Repository { get; private set; }

        public FlakyService Flaky { get; private set; }

        public InternalAccessTokenValidator Validator { get; private set; }

        public ServiceHost Host { get; private set; }

        public SystemHttpClientFactory Factory { get; private set; }

        /// <summary>
        /// User id 0 gives a plain system client; any other id makes calls on behalf of that user,
        /// as the Flaky test checks for users 0 and 5.
        /// </summary>
        public HttpClient Client(string service, int userId = 0) => Factory.CreateClient(service, userId);

        public void Dispose()
        {
            // The host and the factory are stopped before the folder that holds their config and
            // data is deleted.
            Host.Dispose();
            Factory.Dispose();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// A self-signed certificate with its RSA key as PFX bytes.
        /// </summary>
        public static byte[] MakeCertificate(string password)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            // 2048-bit RSA key pair from the same random source that is later used for the serial,
            // the signature and the PFX encryption.
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keys = keyGenerator.GenerateKeyPair();
            var name = new X509Name("CN=Zalvavia test system certificate");
            var generator = new X509V3CertificateGenerator();
            // A random 64-bit prime as the serial number, which keeps it positive and nonzero.
            generator.SetSerialNumber(BigInteger.ProbablePrime(64, random));
            // Issuer and subject have the same name and the certificate is signed with its own
            // private key, which makes it self-signed.
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Valid from a day ago to a day ahead, so small clock differences cannot make it not
            // yet valid during a run.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(keys.Public);
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));
            var store = new Pkcs12StoreBuilder().Build();
            // The key and certificate are stored under the alias system in one PKCS#12 store,
            // which is saved encrypted with the given password.
            store.SetKeyEntry("system", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), random);
                return stream.ToArray();
            }
        }

        private static void WriteSeed(string folder)
        {
            // Each service's seed is serialised with that service's client JSON settings and
            // written to a file named after the service.
            var core = new CoreServicesService.Data
            {
                Users =
                {
                    new UserInfoDto
                    {
                        // User 5 has groups, roles, function keys, attributes and UI settings;
                        // users 6 and 8 are plain and user 7 is deleted, so tests have distinct
                        // cases to look up.
                        Id = 5, Name = "alice", Email = "alice@example.org", Department = "RA", Description = "Regulatory",
                        Groups = new[] { new UsmSubjectIdDto { Id = 10, Name = "Reviewers" } },
                        Roles = new[] { new UsmSubjectIdDto { Id = 20, Name = "Publisher" } },
                        FunctionKeys = new[] { new UsmFunctionKeyDto { ModuleCode = "AUT", FunctionCode = "RUN" } },
                        Attributes = new[] { new UsmAttributeValueDto { ModuleCode = "AUT", Key = "site", Value = "Basel" } }
                    },
                    new UserInfoDto { Id = 6, Name = "albert" },
                    new UserInfoDto { Id = 7, Name = "alfred", Deleted = true },
                    new UserInfoDto { Id = 8, Name = "bob" }
                },
                Groups = { new GroupDto { Id = 10, Name = "Reviewers", Attributes = new[] { new UsmAttributeValueDto { ModuleCode = "AUT", Key = "queue", Value = "review" } } } },
                Modules = { new ModuleDto { Name = "Automator", Version = "22.2" } },
                Translations = { ["AUT"] = new Dictionary<string, Dictionary<string, Dictionary<string, string>>> { ["Automator"] = new Dictionary<string, Dictionary<string, string>> { ["en"] = new Dictionary<string, string> { ["hello"] = "Hello" } } } },
                UiSettings = { [5] = new UserUiSettingsDto { UiLanguage = "de", RegionalFormat = "de-CH", ThemeName = "dark" } }
            };
            File.WriteAllText(Path.Combine(folder, "CoreServices.json"), JsonConvert.SerializeObject(core, CoreServicesClient.JsonSettings));

            // Job j1 is a completed job of user 5 with errors, an activity log, results, findings
            // and a report context; j2 is a suspended job of user 6 with none of those.
            var jobs = new JobManagementService.Data
            {
                Templates =
                {
                    new JobTemplateDto { Id = "t1", Name = "Validate", TechnicalName = "validate", IsUserSelectable = true },
                    new JobTemplateDto { Id = "t2", Name = "Housekeeping", TechnicalName = "housekeeping" }
                },
                Jobs =
                {
                    new JobDto { Id = "j1", TemplateId = "t1", Description = "Nightly validation", Status = JobStatus.Completed, Owner = 5, Created = DateTimeOffset.Now.AddHours(-2), ErrorCount = 2, WarningCount = 1,
                        Attributes = new Dictionary<string, ICollection<string>> { ["application"] = new[] { "app-1" } } },
                    new JobDto { Id = "j2", TemplateId = "t1", Description = "Waiting for input", Status = JobStatus.Suspended, Owner = 6, Created = DateTimeOffset.Now.AddHours(-1) }
                },
                ActivityLogs =
                {
                    ["j1"] = new List<ActivityLogEntryDto>
                    {
                        new ActivityLogEntryDto { ActivityId = "a1", Level = ActivityLogLevelDto.Info, Message = "started" },
                        new ActivityLogEntryDto { ActivityId = "a2", Level = ActivityLogLevelDto.Error, Message = "check failed", Error = "E1" },
                        new ActivityLogEntryDto { ActivityId = "a3", Level = ActivityLogLevelDto.Info, Message = "done" }
                    }
                },
                ActivityResults = { ["j1"] = new Dictionary<string, List<string>> { ["verdict"] = new List<string> { "failed" } } },
                Findings =
                {
                    new ReportActivityResultDto { JobId = "j1", FindingName = "Check 1.1", FindingPath = "Validation/Check 1.1", SeverityName = "Error", Count = 2 },
                    new ReportActivityResultDto { JobId = "j1", FindingName = "Check 2.1", FindingPath = "Validation/Check 2.1", SeverityName = "Warning", Count = 1 }
                },
                ReportContexts = { new ReportContextDto { JobId = "j1", Application = "app-1", Sequence = "0000", JobDescription = "Nightly validation", TranslationContext = "eValidator" } }
            };
            File.WriteAllText(Path.Combine(folder, "JobManagementServices.json"), JsonConvert.SerializeObject(jobs, JobManagementServicesClient.JsonSettings));

            // Application a1 has a master sequence 0000 with a succeeded import and a grouped
            // sequence 0001 with no action states; a2 has one sequence without a summary.
            var repository = new SubmissionRepositoryService.Data
            {
                Applications = { new ApplicationDto { Id = "a1", Folder = "app-1" }, new ApplicationDto { Id = "a2", Folder = "app-2" } },
                Sequences =
                {
                    new SequenceDto { Id = "s1", ApplicationId = "a1", Folder = "0000", IsMaster = true, ParentLocation = "", ActionsSummary = new SequenceActionsSummaryDto { ActionStates = new Dictionary<string, ActionStateDto> { ["IMPORT"] = ActionStateDto.Succeeded } } },
                    new SequenceDto { Id = "s2", ApplicationId = "a1", Folder = "0001", ParentLocation = "grouped", ActionsSummary = new SequenceActionsSummaryDto { ActionStates = new Dictionary<string, ActionStateDto>() } },
                    new SequenceDto { Id = "s3", ApplicationId = "a2", Folder = "0000" }
                }
            };
            File.WriteAllText(Path.Combine(folder, "SubmissionRepositoryService.json"), JsonConvert.SerializeObject(repository, SubmissionRepositoryClient.JsonSettings));
        }
    }

    /// <summary>
    /// A service that answers 503 to every other call, and otherwise says who called.
    /// </summary>
    public class FlakyService : ServiceModule
    {
        /// <summary>
        /// A module named Flaky with default JSON settings; servicehosts.xml maps it to the Flaky/
        /// path of the shared host.
        /// </summary>
        public FlakyService() : base("Flaky", new JsonSerializerSettings())
        {
            Route("GET", "whoami", r =>
            {
                // Counts before the check, so calls 1, 3 and 5 fail while 2 and 4 succeed; after
                // Calls is reset to 0, a caller gets 503 first and then an answer.
                if (++Calls % 2 == 1)
                {
                    throw new ServiceException(503, "busy");
                }

                // Reports the caller the host resolved from the request: user id, user name, and
                // whether it is the system.
                return new { userId = r.UserId, userName = r.User.Name(), system = r.User.IsSystem() };
            });
        }

        /// <summary>
        /// Public and settable, so tests can reset and read the count between calls.
        /// </summary>
        public int Calls { get; set; }
    }
}
