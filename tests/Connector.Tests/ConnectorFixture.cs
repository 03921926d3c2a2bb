/*
 * Builds one shared environment for the connector tests. A temporary root holds a config folder
 * and a data folder; in-process services are seeded from JSON files in the data folder; three pool
 * folders are created; and a Connector is made over the built folder under out. The constructor's
 * order matters. The environment variable must point configuration at the new folder first, then
 * the certificate, settings and seed files are written, and only then are the services started,
 * because they read them. The host takes a free port, so servicehosts.xml is written after it
 * starts. Dispose stops the host and deletes the whole root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Xunit;
using ZALVAVIA.Automator.docuBridge;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;
using Zalvavia.CoreServices.API.v5;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using ZalvaviaServices;

namespace Connector.Tests
{
    /// <summary>
    /// Tests marked with the connector collection share a single ConnectorFixture instance, created
    /// before the first of them and disposed after the last.
    /// </summary>
    [CollectionDefinition("connector")]
    public class ConnectorCollection : ICollectionFixture<ConnectorFixture>
    {
    }

    /// <summary>
    /// A Zalvavia config folder (system certificate made here, access token and metrics settings,
    /// servicehosts.xml naming every service), the stand-in services in-process on a free port seeded with a
    /// small archive (an application with two sequences and an outline, a document with content), three pools
    /// on disk (an eCTD sequence waiting in the import pool) and 003's Connector over the built connector-22.2.
    /// </summary>
    public class ConnectorFixture : IDisposable
    {
        /// <summary>
        /// Minimal PDF text with two page objects. It is written as the archived letter's content
        /// and as the cover file in the import pool.
        /// </summary>
        public const string Pdf = "%PDF-1.4\n1 0 obj << /Type /Page >> endobj\n2 0 obj << /Type /Page >> endobj\n%%EOF";

        public ConnectorFixture()
        {
            // A fresh GUID-named folder under the temp path keeps separate runs apart, and Dispose
            // removes it recursively.
            Root = Path.Combine(Path.GetTempPath(), "connector-tests-" + Guid.NewGuid().ToString("N"));
            var current = Path.Combine(Root, "config", ZalvaviaConfigPath.CurrentConfig);
            var data = Path.Combine(Root, "data");
            Directory.CreateDirectory(current);
            // The seed writes the letter's PDF into this nested content folder.
            Directory.CreateDirectory(Path.Combine(data, "content", "content"));
            // This must be set before anything reads configuration, so that the values come from
            // this root.
            Environment.SetEnvironmentVariable(ZalvaviaConfigFolder.EnvironmentVariable, Path.Combine(Root, "config"));

            // The certificate file and its password test are what both accesstoken.xml and
            // systemcertificate.xml refer to.
            File.WriteAllBytes(Path.Combine(Root, "config", "system.pfx"), Api.Tests.ServicesFixture.MakeCertificate("test"));
            // Token settings that StartServices reads through SystemConfiguration; token lifetimes
            // range from ten minutes to one hour.
            File.WriteAllText(Path.Combine(current, "accesstoken.xml"),
                "<internalAccessToken issuer='zalvavia' audience='zalvavia-services' maxLifeTime='01:00:00' minLifeTime='00:10:00' sessionBlacklistRefreshInterval='00:00:00.1'>" +
                "<certificate file='system.pfx' password='test'/></internalAccessToken>");
            File.WriteAllText(Path.Combine(current, "systemcertificate.xml"), "<systemCertificate file='system.pfx' password='test'/>");
            File.WriteAllText(Path.Combine(current, "metrics.xml"), "<metrics enabled='false'/>");
            WriteSeed(data);
            StartServices(data, current);
            // The connector folder is found from the repository root, so these tests need the
            // built output under out.
            DocuBridgeFolder = Path.Combine(RepoRoot, "out", "WorkflowExtensions", "docuBridge");
            Connector = new ZALVAVIA.Automator.docuBridge.Connector("22.2", false, DocuBridgeFolder);
        }

        public string Root { get; }

        public string DocuBridgeFolder { get; }

        /// <summary>
        /// Derived from Root on every read; WriteSeed uses it to place the pools.
        /// </summary>
        public string Pools => Path.Combine(Root, "pools");

        public ZALVAVIA.Automator.docuBridge.Connector Connector { get; }

        /// <summary>
        /// Set by StartServices and null until then, as are Validator and Store.
        /// </summary>
        public ServiceHost Host { get; private set; }

        public InternalAccessTokenValidator Validator { get; private set; }

        public DocuBridgeStore Store { get; private set; }

        public static string RepoRoot
        {
            // Walks up from the test binaries' folder to the first folder holding Enterprise.sln.
            // It throws if it passes the top of the tree without finding one.
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Enterprise.sln")))
                    dir = dir.Parent;
                return dir?.FullName ?? throw new InvalidOperationException("Enterprise.sln not found");
            }
        }

        /// <summary>
        /// Without a password the connection uses service mode. With one it uses user mode and
        /// reaches the in-process host directly through BaseAddressOverride.
        /// </summary>
        public IDocuBridge Connect(string user, string password = null) => Connector.Connect(password == null
            ? new ConnectionSettings { Mode = ConnectMode.Service, UserName = user }
            : new ConnectionSettings { Mode = ConnectMode.User, UserName = user, Password = password, BaseAddressOverride = Host.BaseAddress.ToString() });

        /// <summary>
        /// Apart from the constructor: SystemConfiguration reads the config folder when its type is first
        /// touched, which Mono may do when it compiles the method that names it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartServices(string data, string current)
        {
            // The core and job management services come first because the store, the validator and
            // the authentication service are built from them.
            var core = new CoreServicesService(data);
            var jobs = new JobManagementService(data);
            Store = new DocuBridgeStore(data, jobs);
            // The first use of SystemConfiguration, which reads the token settings written in the
            // constructor.
            var tokenOptions = SystemConfiguration.Current.GetInternalAccessTokenOptions();
            Validator = new InternalAccessTokenValidator(tokenOptions, core);
            // Port 0 lets the host take a free port, which Host.Port reports once it has started.
            Host = new ServiceHost(0, Validator, core, jobs, new SubmissionRepositoryService(data), new StorageService(data), new SubmissionValidationService(data), new AuthenticationService(core, tokenOptions, data),
                new ExplorerService(Store), new InfoBrokerService(Store), new SubmissionService(Store));
            Host.Start();

            var services = "";
            // Every service is listed at the same loopback host and port, each under a path named
            // after the service.
            foreach (var name in new[] { "CoreServices", "JobManagementServices", "SubmissionRepositoryService", "StorageServices", "SubmissionValidationServices", "ExplorerService", "InfobrokerService", "SubmissionService" })
            {
                services += $"<service name='{name}' scheme='http' host='127.0.0.1' port='{Host.Port}' path='{name}/'/>";
            }

            // Written after Start, because the port is known only then.
            File.WriteAllText(Path.Combine(current, "servicehosts.xml"), "<serviceHosts>" + services + "</serviceHosts>");
        }

        public void Dispose()
        {
            // The host is stopped before the root is deleted, since its services read the data
            // folder inside it.
            Host.Dispose();
            Directory.Delete(Root, true);
        }

        private void WriteSeed(string data)
        {
            // Two users, the first in a group, and one module entry. The authentication file below
            // gives a password to the first user only.
            var core = new CoreServicesService.Data
            {
                Users =
                {
                    new UserInfoDto { Id = 5, Name = "alice", Email = "alice@example.org", Groups = new[] { new UsmSubjectIdDto { Id = 10, Name = "Reviewers" } } },
                    new UserInfoDto { Id = 6, Name = "bob" }
                },
                Modules = { new ModuleDto { Name = "docuBridge", Version = "22.2.1" } }
            };
            // Serialised with the client's JSON settings into CoreServices.json in the data
            // folder.
            File.WriteAllText(Path.Combine(data, "CoreServices.json"), JsonConvert.SerializeObject(core, CoreServicesClient.JsonSettings));
            File.WriteAllText(Path.Combine(data, "AuthenticationServices.json"), "{\"passwords\": {\"alice\": \"secret\"}}");

            // The archive holds an application document with sequences 0000 and 0001 as two
            // versions, a letter with one content object, a country dictionary, three pools, and a
            // container tree for the application. That tree has N10 at its root and three
            // children, two of which reference files in sequence 0001.
            var archive = new DocuBridgeStore.Data
            {
                Documents =
                {
                    new DocumentDTO
                    {
                        // The current version V4 is sequence 0001, the later of the two.
                        Id = "D1", Description = "app-1", TypeKey = "eCTD", CurrentVersionId = "V4", Attributes = Attrs("XAF", "APP-1"),
                        Versions = new List<VersionDTO>
                        {
                            new VersionDTO { Id = "V2", DocumentId = "D1", VersionNo = "0000", InfoObjects = new List<InfoObjectDTO> { new FolderDTO { Id = "O3", VersionId = "V2", ContainerId = "D1", Generation = 0, Attributes = Attrs("XSF", "0000") } } },
                            new VersionDTO { Id = "V4", DocumentId = "D1", VersionNo = "0001", InfoObjects = new List<InfoObjectDTO> { new FolderDTO { Id = "O5", VersionId = "V4", ContainerId = "D1", Generation = 1, Attributes = Attrs("XSF", "0001") } } }
                        }
                    },
                    new DocumentDTO
                    {
                        Id = "D6", Description = "Cover letter", TypeKey = "LETTER", CurrentVersionId = "V7", Attributes = Attrs("TITLE", "Cover"),
                        Versions = new List<VersionDTO> { new VersionDTO { Id = "V7", DocumentId = "D6", VersionNo = "1", CurrentObjectId = "O8", InfoObjects = new List<InfoObjectDTO> { new SimpleObjectDTO { Id = "O8", VersionId = "V7", RefFile = "content/O8.pdf" } } } }
                    }
                },
                Dictionaries = { ["COUNTRY"] = new List<DictionaryItemDTO> { new DictionaryItemDTO { Key = "DE", Value = "Germany" }, new DictionaryItemDTO { Key = "FR", Value = "France" } } },
                Pools =
                {
                    new PoolDTO { Name = "incoming", Path = Path.Combine(Pools, "incoming"), Type = PoolTypeDto.Import, MinApplicationFolderLevel = 1, MaxApplicationFolderLevel = 1 },
                    new PoolDTO { Name = "outgoing", Path = Path.Combine(Pools, "outgoing"), Type = PoolTypeDto.Publishing },
                    new PoolDTO { Name = "exchange", Path = Path.Combine(Pools, "exchange"), Type = PoolTypeDto.Exchange }
                },
                Containers =
                {
                    ["D1"] = new List<DocuBridgeStore.ContainerNode>
                    {
                        new DocuBridgeStore.ContainerNode { Id = "N10", XId = @"0001\m5\stf-1", CodePath = "m5-3-1" },
                        new DocuBridgeStore.ContainerNode { Id = "N13", ParentId = "N10", XId = @"0001\m5\stf-1\stf-1", CodePath = "m5-3-1", Attributes = Attrs("4C4", "STUDY-1") },
                        new DocuBridgeStore.ContainerNode { Id = "N11", ParentId = "N10", XId = @"0001\m5\stf-1\report", CodePath = "m5-3-1/report", Description = "Study report", ReferencedFile = @"0001\m5\study\Report.xml" },
                        new DocuBridgeStore.ContainerNode { Id = "N12", ParentId = "N10", XId = @"0001\m5\stf-1\pdf", CodePath = "m5-3-1/pdf", Description = "Synopsis", ReferencedFile = @"0001\m5\study\synopsis.pdf" }
                    }
                }
            };
            File.WriteAllText(Path.Combine(data, "docuBridge.json"), JsonConvert.SerializeObject(archive, DocuBridgeStore.JsonSettings));
            // Placed at content/O8.pdf below data/content, matching the letter object's RefFile.
            File.WriteAllText(Path.Combine(data, "content", "content", "O8.pdf"), Pdf);

            // app-2 sits one level below the pool folder, the level both folder-level bounds of
            // the import pool name, and it is absent from the archive, which holds only app-1.
            var sequence = Path.Combine(Pools, "incoming", "app-2", "0000");
            Directory.CreateDirectory(Path.Combine(sequence, "m1", "us"));
            // The other two pools only need to exist as empty folders.
            Directory.CreateDirectory(Path.Combine(Pools, "outgoing"));
            Directory.CreateDirectory(Path.Combine(Pools, "exchange"));
            // The index names two leaves, the regional XML and the cover PDF, and both are written
            // below so every reference resolves.
            File.WriteAllText(Path.Combine(sequence, "index.xml"),
                "<ectd:ectd xmlns:ectd='http://www.ich.org/ectd' xmlns:xlink='http://www.w3.org/1999/xlink' dtd-version='3.2'>" +
                "<m1-administrative-information-and-prescribing-information><leaf ID='regional' xlink:href='m1/us/us-regional.xml'><title>Regional</title></leaf>" +
                "<leaf ID='cover' xlink:href='m1/us/cover.pdf'><title>Cover</title></leaf></m1-administrative-information-and-prescribing-information></ectd:ectd>");
            File.WriteAllText(Path.Combine(sequence, "m1", "us", "us-regional.xml"), "<fda-regional:fda-regional xmlns:fda-regional='http://www.ich.org/fda' dtd-version='2.01'/>");
            File.WriteAllText(Path.Combine(sequence, "m1", "us", "cover.pdf"), Pdf);
        }

        /// <summary>
        /// Builds a one-entry attribute list whose value is a single-item list, the shape every
        /// seeded attribute uses.
        /// </summary>
        private static List<AttributeDTO> Attrs(string key, string value) => new List<AttributeDTO> { new AttributeDTO { Key = key, Value = new List<object> { value } } };
    }
}
