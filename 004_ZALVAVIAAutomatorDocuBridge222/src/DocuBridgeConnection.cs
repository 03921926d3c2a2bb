/*
 * Adapts a remote document-management service to the automator's IDocuBridge and
 * IFoundationConnector contracts. Every remote call goes through Get<T>, which resolves a service
 * client either by the session token or by the numeric user id given to the constructor. Results
 * come back as the automator's own types, through the FromDTO/ToDTO extensions, or as XML strings
 * and XmlDocuments built with the Child and Attr helpers. The document-import methods share a
 * fixed order: create the objects, read the new object back, upload the local file to the RefFile
 * reported by the service, then update content properties. Dispose logs out a token session;
 * id-based instances do nothing.
 */
using Common.Logging;
using ZALVAVIA.Automator.docuBridge;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.v5;
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;
using Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Zalvavia.JobManagementServices.API.v2;
using Zalvavia.SubmissionRepository.API.Client.v3;
using Zalvavia.UserInformation;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Xml;
using System.Xml.Linq;

namespace ZALVAVIA.Automator.DocuBridge222
{
    /// <summary>
    /// Each instance acts for one identity. The first constructor stores a user id and leaves the
    /// token null; the second stores a token and leaves the id at 0. Get&lt;T&gt;, GetAuthHeader
    /// and Dispose choose their path by whether the token is empty.
    /// </summary>
    public class DocuBridgeConnection : IDocuBridge, IFoundationConnector, IDisposable
    {
        /// <summary>
        /// Shared by every call in the class. Dispose only passes the token to Logout and never
        /// disposes this client.
        /// </summary>
        private readonly IZalvaviaServiceClient _zalvaviaClient;
        private readonly string _userToken;
        private readonly int _userId;

        /// <summary>
        /// The logger is static, so all instances share one. It is created on first use, which
        /// means constructing a connection does not touch the logging setup.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<DocuBridgeConnection>);

        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// User-id mode. _userToken stays null, so Get&lt;T&gt; resolves clients by this id,
        /// GetAuthHeader fetches a token for it, and Dispose does nothing.
        /// </summary>
        public DocuBridgeConnection(IZalvaviaServiceClient zalvaviaClient, int userId)
        {
            _zalvaviaClient = zalvaviaClient;
            _userId = userId;
        }

        /// <summary>
        /// Token mode. _userId stays 0, which GetUserUiSettings reads as "no user id". Dispose
        /// passes this token to Logout, so the session ends when the instance is disposed.
        /// </summary>
        public DocuBridgeConnection(IZalvaviaServiceClient zalvaviaClient, string userToken)
        {
            _zalvaviaClient = zalvaviaClient;
            _userToken = userToken;
        }

        public Uri GetWebBaseUrl()
        {
            return new Uri($"https://{SystemConfiguration.Current.GetExternalHostNameOptions().HostName}/");
        }

        public ConnectionStringSettings GetDbConnectionStringSettings()
        {
            return SystemConfiguration.Current.GetDbConnection();
        }

        public AuthenticationHeaderValue[] GetAuthenticationChallenges()
        {
            var loginUrl = new Uri(GetWebBaseUrl(), "/auth/signin");
            return new[]
            {
                new AuthenticationHeaderValue("zalvavia",
                    $"url=\"{loginUrl}\"")
            };
        }

        public string GetAuthHeader()
        {
            // The stored token takes priority. A token is fetched for _userId only when the stored
            // one is null or empty, which is the case for instances built with the id constructor.
            var token = _userToken;
            if (string.IsNullOrEmpty(token))
            {
                token = _zalvaviaClient.GetToken(_userId);
            }

            // Returns one "Authorization=<value>" string rather than a scheme/value pair.
            return $"Authorization={new ZalvaviaAuthHeader(token)}";
        }

        public (string authHeaderScheme, string authHeaderString) CreateAuthHeader(int userId)
        {
            // Unlike GetAuthHeader, this always fetches a fresh token for the given user id,
            // ignores this instance's token, and returns the scheme and the header value as
            // separate tuple items.
            return ("Authorization", new ZalvaviaAuthHeader(_zalvaviaClient.GetToken(userId)).ToString());
        }

        public Owin.IAppBuilder ConfigureAuthentication(Owin.IAppBuilder builder)
        {
            return _zalvaviaClient.ConfigureAuthentication(builder);
        }

        public IAutomatorApiUser ConvertToAutomatorUser(System.Security.Principal.IPrincipal principal)
        {
            // Wraps the principal as it is; nothing is checked here.
            return new FoundationApiUser(principal);
        }

        /// <summary>
        /// Chooses whose settings to read, in this order: an explicit numeric id string, then a
        /// user name resolved through the client, then this instance's _userId. Only when all three
        /// are absent does it read the session's own settings, which needs a token. The result is
        /// XML such as &lt;items&gt;&lt;item name="ThemeName"&gt;…&lt;/item&gt;…&lt;/items&gt;.
        /// </summary>
        public string GetUserUiSettings(string userIdString, string userName)
        {
            var client = Get<ICoreServicesClient>();

            UserUiSettingsDto userSettings;
            // _userId <= 0 is true for token-mode instances, whose id is left at 0, and for an
            // id-mode instance given a non-positive id.
            if (string.IsNullOrEmpty(userIdString) && string.IsNullOrEmpty(userName) && _userId <= 0)
            {
                if (string.IsNullOrEmpty(_userToken))
                {
                    // Without a token there is no session user to fall back on, so the call is
                    // rejected before any request is sent.
                    throw new ArgumentException("System sessions have to specify the user to get the settings for.");
                }

                // The parameterless overload reads the settings of the user the token belongs to.
                userSettings = client.UserUiSettings_GetAsync().GetAwaiter().GetResult();
            }
            else
            {
                int userId;
                if (!string.IsNullOrEmpty(userIdString))
                {
                    // Parsed with the invariant culture. Non-numeric text throws FormatException,
                    // and a value outside the int range throws OverflowException.
                    userId = int.Parse(userIdString, CultureInfo.InvariantCulture);
                }
                else if (!string.IsNullOrEmpty(userName))
                {
                    userId = _zalvaviaClient.GetUser(userName).Id;
                }
                else
                {
                    userId = _userId;
                }

                userSettings = client.UserUiSettings_GetAsync(userId).GetAwaiter().GetResult();
            }

            // XElement skips null content, so a null setting gives an empty item element and not a
            // missing one. The three items always appear in this order.
            return new XDocument(
                    new XElement("items",
                        new XElement("item", new XAttribute("name", "RegionalFormat"), userSettings.RegionalFormat),
                        new XElement("item", new XAttribute("name", "ThemeName"), userSettings.ThemeName),
                        new XElement("item", new XAttribute("name", "UiLanguage"), userSettings.UiLanguage)))
                .ToString();
        }

        public void CheckConnection()
        {
            var client = Get<ICoreServicesClient>();
            // Any lightweight call works as a probe. The result is discarded, and only an
            // exception, rethrown unwrapped by GetAwaiter().GetResult(), signals a failed
            // connection.
            client.Translations_GetResourceNamesAsync().GetAwaiter().GetResult();
        }

        public IEnumerable<DVOBase> Get(IEnumerable<string> dvoIds)
        {
            // All ids are sent in one batch. The converted results are copied into an array, so
            // enumerating the return value does not call the service again.
            var client = Get<IExplore>();
            var dvos = client.Get(dvoIds.ToArray());
            return dvos.Select(dvo => dvo.FromDTO()).ToArray();
        }

        public void SetAttribute(string dvoId, string attKey, IEnumerable<object> value)
        {
            // Forwards the value list unchanged; no conversion is applied.
            Get<IExplore>().SetAttribute(dvoId, attKey, value);
        }

        public IEnumerable<Document> GetRelatedApplications(string app)
        {
            // The criteria are serialised to a string because IExplore.Search takes text. The
            // application value is upper-cased with the current culture before the IsEqual match.
            var crit = new SearchCriteria
            {
                ObjectTypes = SearchObjectType.Document,
                PermissionType = SearchPermissionType.Display,
                Condition = new SearchAttributeCondition
                {
                    Key = "XAF",
                    Operator = SearchAttributeConditionOperator.IsEqual,
                    Value = app.ToUpper()
                }
            }.ToString();

            var cli = Get<IExplore>();
            var result = cli.Search(crit, null);
            // Only DocumentDTO items from the first result page are converted; items of other
            // types are dropped.
            return (from dto in result.Items.OfType<DocumentDTO>() select dto.FromDTO()).ToArray();
        }

        public IEnumerable<Folder> GetRelatedSequences(string app, string seq)
        {
            // An And group, so a document matches only when both the upper-cased app value and the
            // upper-cased sequence value are equal.
            var conditionGroup = new SearchConditionGroup() { Operator = SearchConditionGroupOperator.And };
            conditionGroup.Conditions.Add(new SearchAttributeCondition
            {
                Key = "XAF",
                Operator = SearchAttributeConditionOperator.IsEqual,
                Value = app.ToUpper()
            });
            conditionGroup.Conditions.Add(new SearchAttributeCondition
            {
                Key = "XSF",
                Operator = SearchAttributeConditionOperator.IsEqual,
                Value = seq.ToUpper()
            });

            var crit = new SearchCriteria
            {
                ObjectTypes = SearchObjectType.Document,
                PermissionType = SearchPermissionType.Display,
                Condition = conditionGroup
            }.ToString();

            var cli = Get<IExplore>();
            var result = cli.Search(crit, null);
            // Flattens the info objects of every matched document and keeps only the folders. For
            // example, two documents holding three folders between them give three Folder results.
            // Only the first result page is read.
            return (from d in result.Items.OfType<DocumentDTO>()
                    from o in d.InfoObjects()
                    where o is FolderDTO
                    select o as FolderDTO).Select(dto => dto.FromDTO()).ToArray();
        }

        public IEnumerable<DictionaryItem> GetDictionary(string key)
        {
            // The two boolean flags passed to GetDictionary are fixed, and only the Items of that
            // single result are used.
            var client = Get<IExploreAdmin>();

            var all = new List<DictionaryItemDTO>();
            var result = client.GetDictionary(key, false, true);
            all.AddRange(result.Items);

            // The list is a copy of result.Items, but Select is not materialised, so each
            // enumeration of the return value converts the items again.
            return all.Select(item => item.FromDTO());
        }

        public string ExchangeImport(string poolName, string packageName)
        {
            // The submission I/O methods below forward to ISubmissionIOService, converting enums
            // and DTOs on the way in or out. Where ToArray is used, the converted result is fixed
            // at call time.
            return Get<ISubmissionIOService>().ExchangeImport(poolName, packageName);
        }

        public string ExchangeExport(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive)
        {
            return Get<ISubmissionIOService>().ExchangeExport(poolName, packageName, folderIds, recursive);
        }

        public IEnumerable<SubmissionImportPreview> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles)
        {
            return Get<ISubmissionIOService>().GetSubmissionImportPreview(poolName, indexFiles).Select(p => p.FromDTO()).ToArray();
        }

        public string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmission> submissions)
        {
            return Get<ISubmissionIOService>().ImportSubmissions(poolName, containerId, submissions.Select(x => x.ToDTO()));
        }

        public IEnumerable<Pool> GetPools(PoolType type)
        {
            return Get<ISubmissionIOService>().GetPools(type.ToDTO()).Select(dto => dto.FromDTO()).ToArray();
        }

        public IEnumerable<IndexFile> GetImportLocationInfo(string poolName, string relativePath, bool calculateMD5)
        {
            // The calculateMD5 flag is passed through as given; each returned index file is
            // converted once.
            var p = Get<ISubmissionIOService>().GetImportLocationInfo(poolName, relativePath, calculateMD5);
            return p.Select(dto => dto.FromDTO()).ToArray();
        }

        public bool ExecuteProcedure(IEnumerable<string> dvoIds, string procedureName, Dictionary<string, object> procedureParameters)
        {
            // The ids are materialised into an array, and the procedure parameters are passed
            // unchanged; the service's boolean comes back as it is.
            return Get<IExplore>().ExecuteProcedure(dvoIds.ToArray(), procedureName, procedureParameters);
        }

        public IEnumerable<ZALVAVIA.Automator.docuBridge.JobLogEntry> GetJobLog(string jobId, string language, int skip, int take)
        {
            // Paging happens on the server: skip and take go straight to the activity-log call,
            // and only the returned page is converted into automator log entries.
            var result = Get<IJobManagementServicesClient>().Jobs_GetActivityLogAsync(jobId, skip, take).GetAwaiter().GetResult();

            return result.Select(l => l.FromDTO()).ToArray();
        }

        public IDictionary<string, ICollection<string>> GetJobResults(string jobId)
        {
            // The result dictionary is returned as the service produced it, without conversion.
            return Get<IJobManagementServicesClient>().Jobs_GetActivityResultsAsync(jobId).GetAwaiter().GetResult();
        }

        public string Publish(PoolType poolType, string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormat format)
        {
            // Both pool type and publishing format are converted to their DTO forms; the sequence
            // lists are passed as given.
            return Get<ISubmissionIOService>().Publish(poolType.ToDTO(), poolName, applicationName, containerId, sequence, compareToSequence, format.ToDTO());
        }

        /// <summary>
        /// An iterator method, so no request is made until the caller starts enumerating. Each
        /// further page is fetched only after the previous one has been consumed. Stopping early
        /// skips the remaining pages.
        /// </summary>
        public IEnumerable<Document> Search(string criteria, Dictionary<string, object> parameters)
        {
            var result = Get<IExplore>();
            var resultDto = result.Search(criteria, null);

            foreach (var d in resultDto.Items.OfType<DocumentDTO>())
            {
                yield return d.FromDTO();
            }

            // Keeps calling ContinueSearch with the latest result id while the server marks the
            // result Incomplete. A page containing no documents yields nothing, but the loop still
            // moves on to the next page.
            while (resultDto.State.Equals(PartitionedResultState.Incomplete))
            {
                resultDto = result.ContinueSearch(resultDto.ResultId);
                foreach (var d in resultDto.Items.OfType<DocumentDTO>())
                {
                    yield return d.FromDTO();
                }
            }
        }

        public UserInfo GetUserInfo(string userName)
        {
            // A user the client does not know gives null instead of an exception. A null email or
            // description becomes an empty string, so callers can read both without a null check.
            var u = _zalvaviaClient.GetUser(userName);
            if (u == null)
            {
                return null;
            }

            return new UserInfo
            {
                UserName = u.Name,
                UserId = u.Id,
                EMail = u.Email ?? string.Empty,
                Description = u.Description ?? string.Empty
            };
        }

        public string GetUser(string userName)
        {
            // Two lookups: the client resolves the name to an id, then core services load the full
            // profile. PopulateUser writes that profile under a single <user> root.
            var apiUser = _zalvaviaClient.GetUser(userName);
            if (apiUser == null)
            {
                return null;
            }

            var user = Get<ICoreServicesClient>().Users_GetAsync(apiUser.Id).GetAwaiter().GetResult();

            XmlDocument doc = new XmlDocument();
            XmlNode user1 = doc.AppendChild(doc.CreateElement("user"));
            PopulateUser(doc, user1, user);
            return doc.OuterXml;
        }

        /// <summary>
        /// Appends &lt;item name="…"&gt; children to nUser: five fixed fields, then the joined
        /// group, role and function-key lists, then one per custom attribute. nUser must belong to
        /// xUser, because every node is created from xUser. Each value is set inside its own empty
        /// catch, so a failing field leaves an empty item and the rest are still written.
        /// </summary>
        private void PopulateUser(XmlDocument xUser, XmlNode nUser, UserInfoDto user)
        {
            var n = nUser.AppendChild(xUser.CreateElement("item"));
            var a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "Name";
            try { n.InnerText = user.Name; } catch { }

            n = nUser.AppendChild(xUser.CreateElement("item"));
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "Department";
            try { n.InnerText = user.Department; } catch { }

            n = nUser.AppendChild(xUser.CreateElement("item"));
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "Email";
            try { n.InnerText = user.Email; } catch { }

            n = nUser.AppendChild(xUser.CreateElement("item"));
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "UserId";
            try { n.InnerText = user.Id.ToString(); } catch { }

            n = nUser.AppendChild(xUser.CreateElement("item"));
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "Description";
            try { n.InnerText = user.Description; } catch { }

            // Groups
            n = nUser.AppendChild(xUser.CreateElement("item"));
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "Groups";
            n.InnerText = "";
            try
            {
                if (user.Groups != null)
                {
                    foreach (var grp in user.Groups)
                    {
                        try
                        {
                            n.InnerText += grp.Name + "|";
                        }
                        catch { }
                    }

                    try
                    {
                        if (n.InnerText.EndsWith("|"))
                        {
                            // Removes only the single separator added after the last name.
                            n.InnerText = n.InnerText.Substring(0, n.InnerText.Length - 1);
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // Roles
            n = nUser.AppendChild(xUser.CreateElement("item"));
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "Roles";
            n.InnerText = "";
            try
            {
                if (user.Roles != null)
                {
                    foreach (var role in user.Roles)
                    {
                        try
                        {
                            n.InnerText += role.Name + "|";
                        }
                        catch { }
                    }

                    try
                    {
                        if (n.InnerText.EndsWith("|"))
                        {
                            n.InnerText = n.InnerText.Substring(0, n.InnerText.Length - 1);
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // FunctionKeys
            n = nUser.AppendChild(xUser.CreateElement("item"));
            // Entries are "module:function" pairs joined with '|', for example "M1:F1|M1:F2".
            a = n.Attributes.Append(xUser.CreateAttribute("name"));
            a.Value = "FunctionKeys";
            n.InnerText = "";
            try
            {
                if (user.FunctionKeys != null)
                {
                    foreach (var fc in user.FunctionKeys)
                    {
                        try
                        {
                            // The Contains check removes duplicate module:function pairs by
                            // comparing whole entries.
                            if (!n.InnerText.Split('|').Contains(fc.ModuleCode + ":" + fc.FunctionCode))
                            {
                                n.InnerText += fc.ModuleCode + ":" + fc.FunctionCode + "|";
                            }
                        }
                        catch { }
                    }

                    try
                    {
                        if (n.InnerText.EndsWith("|"))
                        {
                            n.InnerText = n.InnerText.Substring(0, n.InnerText.Length - 1);
                        }
                    }
                    catch { }
                }
            }
            catch { }


            // Each attribute gets its own item node, named by the attribute key.
            try
            {
                // Custom attributes come after the fixed items. An attribute keyed "Name" would
                // therefore add a second item with that name, not replace the first.
                if (user.Attributes != null)
                {

                    foreach (var attrib in user.Attributes)
                    {
                        n = nUser.AppendChild(xUser.CreateElement("item"));
                        a = n.Attributes.Append(xUser.CreateAttribute("name"));
                        try
                        {
                            a.Value = attrib.Key;
                            n.InnerText = attrib.Value;
                        }
                        catch { }
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// With searchItem "name", the text is sent to the server as a wildcard name filter. For
        /// any other searchItem, no name filter is sent and every user is fetched. With "email",
        /// users are then filtered locally, using search as a case-insensitive regular expression
        /// on the email. Any other value returns all users.
        /// </summary>
        public string GetUsers(string search, string searchItem = "name")
        {
            var name = searchItem == "name" ? search : null;
            var users = Get<ICoreServicesClient>().Users_GetAllAsync(name, null, null, null, null, null, null, null, UsmSearchModeDto.Wildcard).GetAwaiter().GetResult().AsEnumerable();

            XmlDocument doc = new XmlDocument();
            XmlNode nUsers = doc.AppendChild(doc.CreateElement("users"));

            foreach (var user in users)
            {
                try
                {
                    // In email mode, users without an email are skipped. A pattern that is not a
                    // valid regex makes IsMatch throw, and the catch then skips every user, so the
                    // result is an empty <users/>.
                    if (searchItem.Equals("email") && string.IsNullOrEmpty(user.Email))
                    {
                        continue;
                    }

                    if (searchItem.Equals("email") && !System.Text.RegularExpressions.Regex.IsMatch(user.Email, search, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                XmlNode nUser = nUsers.AppendChild(doc.CreateElement("user"));
                PopulateUser(doc, nUser, user);
            }

            return doc.OuterXml;
        }

        public string GetUserName(string userId)
        {
            // Convert.ToInt32 gives 0 for a null string and throws on non-numeric text. An unknown
            // user gives null through the ?. operator.
            return _zalvaviaClient.GetUser(Convert.ToInt32(userId))?.Name;
        }

        public string GetGroup(string groupName)
        {
            // An unknown group name gives null before core services are asked.
            var g = _zalvaviaClient.GetGroup(groupName);
            if (g == null)
            {
                return null;
            }

            // The false flag is passed unchanged to the group lookup.
            var group = Get<ICoreServicesClient>().Groups_GetAsync(g.Id, false).GetAwaiter().GetResult();

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("group"));
            try
            {
                // One item per group attribute, named "module:key". If Attributes is null, the
                // foreach throws and the outer catch skips them all, leaving only the GroupId
                // item.
                foreach (var attrib in group.Attributes)
                {
                    XmlNode item = doc.DocumentElement.AppendChild(doc.CreateElement("item"));
                    XmlAttribute a = item.Attributes.Append(doc.CreateAttribute("name"));
                    try
                    {
                        a.Value = attrib.ModuleCode + ":" + attrib.Key;
                        item.InnerText = attrib.Value;
                    }
                    catch { }
                }
            }
            catch { }

            // Always added last, carrying the id from the client lookup and not the one from core
            // services.
            XmlNode n = doc.DocumentElement.AppendChild(doc.CreateElement("item"));
            n.Attributes.Append(doc.CreateAttribute("name")).Value = "GroupId";
            n.InnerText = g.Id.ToString();

            return doc.OuterXml;
        }

        public IEnumerable<ComponentVersion> GetVersionInformation()
        {
            var moduleList = Get<ICoreServicesClient>().ModuleInfo_GetModulesAsync().GetAwaiter().GetResult();

            // One entry per module, in service order, with only the name and version copied.
            return moduleList.Select(module => new ComponentVersion
            {
                ComponentName = module.Name,
                VersionActual = module.Version
            }).ToArray();
        }

        public List<string> ImportSingleDocument(string path, bool setCurrentVersion, string docType, string version, string description)
        {
            // Creates a document, a version and an object in one Create call. It then reads the
            // new object back, uploads the local file to the RefFile the service reports instead
            // of the one sent, and finally updates content properties. The returned list is
            // [documentId, versionId, objectId] in that order.
            var d = new DocumentDTO()
            {
                Attributes = new List<AttributeDTO>(),
                Description = description
            };
            var o = new SimpleObjectDTO()
            {
                Attributes = new List<AttributeDTO>(),
                RefFile = path,
                IsVisible = true,
                IsLocked = false
            };
            var v = new VersionDTO()
            {
                Attributes = new List<AttributeDTO>(),
                IsVisible = true,
                IsLocked = false
            };
            // An empty docType or version leaves that DTO field at its default.
            if (!string.IsNullOrEmpty(docType))
            {
                d.TypeKey = docType;
            }

            if (!string.IsNullOrEmpty(version))
            {
                v.VersionNo = version;
            }

            // The SetCurrentVersion flag is added only when requested. The result map is keyed by
            // CreateResultEnum, and its CreatedOid entry drives the steps that follow.
            var serverResults = Get<IExplore>().Create(setCurrentVersion ? CreateOptions.None | CreateOptions.SetCurrentVersion : CreateOptions.None, d, v, o);
            // The cast requires the created object to come back as a SimpleObjectDTO; any other
            // type throws InvalidCastException.
            var newObect = (SimpleObjectDTO)Get<IExplore>().Get(new[] { serverResults[CreateResultEnum.CreatedOid] }).First();

            UploadFile(FileLocationTypeEnumDTO.Filepool, newObect.RefFile, path);
            // Runs only after the upload has returned, so it acts on the object once its content
            // has been sent.
            Get<IAccess>().UpdateContentProperties(serverResults[CreateResultEnum.CreatedOid]);

            return new List<string>()
            {
                serverResults[CreateResultEnum.CreatedDocumentId],
                serverResults[CreateResultEnum.CreatedVersionId],
                serverResults[CreateResultEnum.CreatedOid]
            };
        }

        /// <summary>
        /// Streams the local file to the given location and referenced file, with unZip off and the
        /// user id field always "0". The stream is closed both explicitly and by the using block;
        /// closing a FileStream twice does not throw.
        /// </summary>
        private void UploadFile(FileLocationTypeEnumDTO location, string referencedFile, string filename)
        {
            using (var s = File.OpenRead(filename))
            {
                Get<IFileTransfer>().UploadFile(new FileTransferMessageDTO()
                {
                    FileLocation = location,
                    ReferencedFile = referencedFile,
                    unZip = false,
                    UserId = "0",
                    FileByteStream = s
                });
                s.Close();
            }
        }

        public List<string> AddSingleDocumentAsNewVersion(string path, string documentId, string versionId, bool setCurrentVersion, string version)
        {
            // Adds a version holding one object. When versionId is given, that existing version is
            // fetched and its DTO is sent in place of the blank one. No document DTO is passed to
            // Create.
            var v = new VersionDTO()
            {
                Attributes = new List<AttributeDTO>(),
                IsVisible = true,
                IsLocked = false
            };
            var o = new SimpleObjectDTO()
            {
                Attributes = new List<AttributeDTO>(),
                IsVisible = true,
                IsLocked = false,
                RefFile = path,
            };
            if (!string.IsNullOrEmpty(versionId))
            {
                v = Get<IExplore>().GetVersion(versionId, false);
            }

            // "auto", in any case, asks the service for a suggested number for the document, but
            // only when documentId is given. Otherwise the next branch stores "auto" itself as the
            // version number. version must not be null, since Equals is called on it.
            if (version.Equals("auto", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(documentId))
            {
                v.VersionNo = Get<IExplore>().SuggestVersion(new[] { documentId }).VersionNo;
            }
            else if (!string.IsNullOrEmpty(version))
            {
                v.VersionNo = version;
            }

            // Same create, reread, upload and update order as ImportSingleDocument, and the same
            // three-id result order.
            var serverResults = Get<IExplore>().Create(setCurrentVersion ? CreateOptions.None | CreateOptions.SetCurrentVersion : CreateOptions.None, null, v, o);

            var newObect = (SimpleObjectDTO)Get<IExplore>().Get(new[] { serverResults[CreateResultEnum.CreatedOid] }).First();

            UploadFile(FileLocationTypeEnumDTO.Filepool, newObect.RefFile, path);

            Get<IAccess>().UpdateContentProperties(serverResults[CreateResultEnum.CreatedOid]);

            return new List<string>()
            {
                serverResults[CreateResultEnum.CreatedDocumentId],
                serverResults[CreateResultEnum.CreatedVersionId],
                serverResults[CreateResultEnum.CreatedOid]
            };
        }

        public List<string> AddSingleDocumentAsNewObjectToExistingVersion(string path, string documentId, string versionId, bool setCurrentVersion)
        {
            // Creates only an object whose VersionId points at the existing version; neither a
            // document nor a version DTO is sent. The reread, upload and update steps follow as in
            // the other import methods.
            var o = new SimpleObjectDTO()
            {
                Attributes = new List<AttributeDTO>(),
                IsVisible = true,
                IsLocked = false,
                RefFile = path,
                VersionId = versionId
            };

            var serverResults = Get<IExplore>().Create(setCurrentVersion ? CreateOptions.None | CreateOptions.SetCurrentVersion : CreateOptions.None, null, null, o);

            var newObect = (SimpleObjectDTO)Get<IExplore>().Get(new[] { serverResults[CreateResultEnum.CreatedOid] }).First();

            UploadFile(FileLocationTypeEnumDTO.Filepool, newObect.RefFile, path);

            Get<IAccess>().UpdateContentProperties(serverResults[CreateResultEnum.CreatedOid]);

            return new List<string>()
            {
                serverResults[CreateResultEnum.CreatedDocumentId],
                serverResults[CreateResultEnum.CreatedVersionId],
                serverResults[CreateResultEnum.CreatedOid]
            };
        }

        public List<int> Delete(string id)
        {
            // Only the first result entry is read. Its counts are returned as [documents,
            // versions, objects]; the false flag is passed unchanged.
            var results = Get<IExplore>().Delete(new[] { id }, false);
            return new List<int> { results[0].DocumentCount, results[0].VersionCount, results[0].ObjectCount };
        }

        public bool GetContent(string objectid, string destFile, bool isAutoType)
        {
            // The whole content is buffered in memory before anything is written to disk.
            var content = GetContent(objectid, out var fileExtension);

            // With isAutoType, the extension of the server-side file is appended; for example,
            // destFile "out" with content "x.pdf" gives "out.pdf". Without an extension, the name
            // stays as given.
            if (!string.IsNullOrEmpty(fileExtension) & isAutoType)
            {
                destFile = destFile + fileExtension;
            }

            // File.Create overwrites an existing file. The method returns true or throws; there is
            // no false result.
            using (var fileStream = File.Create(destFile))
            {
                content.Seek(0, SeekOrigin.Begin);
                content.CopyTo(fileStream);
            }

            return true;
        }

        private Stream GetContent(string objectId, out string fileExtension)
        {
            var access = Get<IAccess>();
            var transfer = Get<IFileTransfer>();
            // The three flags are fixed. The returned name is used both to take the extension and
            // as the download reference.
            var contentFile = access.GetDocumentContent(objectId, true, false, false);
            fileExtension = Path.GetExtension(contentFile);

            MemoryStream ms = new MemoryStream();

            // The download stream is copied fully into a MemoryStream and closed here. The
            // returned stream is rewound to position 0 for the caller.
            var rs = transfer.DownloadFile(contentFile);

            rs.CopyTo(ms);
            rs.Close();
            ms.Seek(0, SeekOrigin.Begin);

            return ms;
        }

        public string Copy(string sourceObjectId, string version, string description, string documentTypeKey, bool createAsTemplate, bool createAsPlan, bool createAsNewVersion)
        {
            // Copies the source either into a new document or into a new version of it. The copy
            // is always made the current version, and createAsTemplate adds the template flag. For
            // a new version no document DTO is sent, so description and documentTypeKey have no
            // effect.
            var v = new VersionDTO()
            {
                Attributes = new List<AttributeDTO>(),
                VersionNo = version
            };
            var d = new DocumentDTO()
            {
                Attributes = new List<AttributeDTO>(),
                Description = description,
                TypeKey = documentTypeKey
            };

            var id = Get<IExplore>().Copy(sourceObjectId, createAsNewVersion ? CreateMethod.CreateNewVersion : CreateMethod.CreateNewDocument, createAsTemplate ? CreateOptions.SetCurrentVersion | CreateOptions.CreateAsTemplate : CreateOptions.SetCurrentVersion, createAsNewVersion ? null : d, v, null);

            // Plan marking needs a second round trip: the created object is fetched by the
            // returned id, its IsPlan flag is set, and it is sent back through Update. This relies
            // on the id resolving to a FolderDTO.
            if (createAsPlan && !string.IsNullOrEmpty(id))
            {
                var obj = Get<IExplore>().Get(new[] { id }).FirstOrDefault();
                var f = obj as FolderDTO;

                f.IsPlan = true;
                Get<IExplore>().Update(new DVOBaseDTO[] { f });
            }

            return id;
        }

        public XmlDocument GetCurrentView(string folderId, string sequence, IEnumerable<string> studySTFLeafIDs)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(Child(doc, "root", ""));
            root.Attributes.Append(Attr(doc, "sequence", sequence));

            var folderObj = Get<IExplore>().Get(new[] { folderId }).OfType<FolderDTO>().FirstOrDefault();
            // A folder that is not found gives a null container id, which is passed to Use
            // unchanged.
            string containerId = folderObj?.ContainerId;

            var submissionService = Get<ISubmissionService>();
            // The session is opened outside the try. Once it is open, the finally block discards
            // it whether or not the view work succeeds.
            string sessionId = submissionService.Use(containerId);
            try
            {
                var vdto = new ViewDescriptorDTO();
                // The view is built with a default-constructed descriptor.
                var view = submissionService.CreateView(sessionId, folderId, vdto);

                foreach (String sId in studySTFLeafIDs)
                {
                    // Get view node for study:
                    FindItemCriteriaDTO finddto = new FindItemCriteriaDTO
                    {
                        Condition = @"<condition key='4XI' op='IN' value='" + System.Security.SecurityElement.Escape(sId) + @"' />"
                    };

                    var found = submissionService.FindItems(view.ViewId, finddto);
                    // Only the first matching view node is used, even if several match.
                    ViewNodeDTO nodeDto = found.Items.OfType<ViewNodeDTO>().ToArray().FirstOrDefault();
                    // A study leaf that is not found in the view is skipped; the leaves after it
                    // are still added.
                    if (nodeDto == null)
                    {
                        continue;
                    }

                    // The leaf's own id is the segment after the last backslash. For example,
                    // "0001\abc" gives "abc". With no backslash, LastIndexOf returns -1 and the
                    // whole string is kept.
                    string currentStfId = sId.Substring(sId.LastIndexOf(@"\") + 1);

                    // Get view childNodes for study:
                    finddto = new FindItemCriteriaDTO
                    {
                        StartId = nodeDto.Id,
                    };
                    var childNodeList = new List<ViewNodeDTO>();
                    // Pages until the result id comes back empty. The first request starts at the
                    // study node; later ones continue by result id only.
                    while (true)
                    {
                        var childNodes = submissionService.FindItems(view.ViewId, finddto);
                        childNodeList.AddRange(childNodes.Items.OfType<ViewNodeDTO>());

                        if (string.IsNullOrEmpty(childNodes.ResultId))
                        {
                            break;
                        }

                        finddto = new FindItemCriteriaDTO
                        {
                            ResultId = childNodes.ResultId
                        };
                    }

                    // studyId and sectionPath are set by the child whose id matches the leaf. They
                    // then apply to that child and every later child of this leaf, while children
                    // listed before it get empty values.
                    var studyId = "";
                    var sectionPath = "";
                    foreach (ViewNodeDTO child in childNodeList)
                    {
                        var childStfId = "";
                        if (child.Node.XId != null)
                        {
                            childStfId = child.Node.XId.Substring(child.Node.XId.LastIndexOf(@"\") + 1);
                        }

                        if (childStfId.Equals(currentStfId))
                        {
                            try
                            {
                                // Any exception while reading the attribute is swallowed, leaving
                                // studyId as it was.
                                studyId = child.Node.Attributes.ValueOf("4C4").ToString();
                            }
                            catch { }

                            sectionPath = child.Node.CodePath;
                        }

                        if (child.ReferencedFile == null)
                        {
                            continue;
                        }

                        // The extension check ignores case, so "A.XPT" counts as a match.
                        if (!child.ReferencedFile.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase) && !child.ReferencedFile.EndsWith(".xpt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }

                        try
                        {
                            XmlNode doc1 = root.AppendChild(Child(doc, "document", ""));
                            doc1.AppendChild(Child(doc, "file_path", child.ReferencedFile));
                            // The file name is the part after the last backslash, lower-cased.
                            doc1.AppendChild(Child(doc, "file", child.ReferencedFile.Substring(child.ReferencedFile.LastIndexOf(@"\") + 1).ToLower()));
                            doc1.AppendChild(Child(doc, "title", child.Node.Description));
                            doc1.AppendChild(Child(doc, "sequence", child.Node.XId.Substring(0, child.Node.XId.IndexOf(@"\"))));

                            doc1.AppendChild(Child(doc, "id", childStfId));

                            XmlNode doc2 = doc1.AppendChild(Child(doc, "study", ""));
                            doc2.AppendChild(Child(doc, "study-id", studyId));
                            doc2.AppendChild(Child(doc, "section", sectionPath));
                            doc2.AppendChild(Child(doc, "file-tag", child.Node.CodePath));
                            doc2.AppendChild(Child(doc, "stf", currentStfId));
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error getting current view (creating XML result)", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting current view", ex);
            }
            finally
            {
                submissionService.Discard(sessionId);
            }

            try
            {
                Logger.Trace("Retrieved CurrentView from docuBridge with " + doc.SelectNodes("//document").Count + "document nodes");
            }
            catch { }

            return doc;
        }

        public Tuple<string, string> GetPreviousSequenceAndFolderId(string appNo, string sequence, string searchAttribute)
        {
            // Searches documents whose searchAttribute equals appNo and whose "2VN" value is lower
            // than the given sequence. The fluent builder is serialised with ToString for the
            // search call.
            var criteria = global::Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchCriteria.For(global::Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchObjectType.Document).WithAnyPermission()
                .Where(searchAttribute).Is(appNo)
                .And("2VN").IsLess(sequence);
            var c = Get<IExplore>();
            var doc = c.Search(criteria.ToString(), null).Items.OfType<DocumentDTO>().FirstOrDefault();
            // Takes the first matching document, its highest version by string order of VersionNo
            // (so "9" sorts after "10"), and that version's last info object as the folder. Any
            // missing step gives null.
            var previousSequenceFolder = doc?.Versions.OrderBy(v => v.VersionNo).LastOrDefault()?.InfoObjects.LastOrDefault() as FolderDTO;
            // The parameter is reused as the output value and starts empty.
            sequence = "";

            try
            {
                // A null folder, or a result that is not a VersionDTO, throws inside the try and
                // leaves the sequence empty.
                sequence = (c.Get(new[] { previousSequenceFolder.VersionId }).FirstOrDefault() as VersionDTO).VersionNo;
            }
            catch (Exception) { }

            // Returns (folderId, versionNo). When no earlier folder is found, this is (null, "").
            return new Tuple<string, string>(previousSequenceFolder?.Id, sequence);
        }

        public XmlDocument GetApplicationSequencesFromRepository(string appFolder)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(Child(doc, "root", ""));

            var client = Get<ISubmissionRepositoryClient>();

            // Looks up applications by namespace, using the named argument, and uses only the
            // first match. With no match, the result is an empty <root/>.
            var applicationResult = client.Application_GetAsync(applicationNs: appFolder).GetAwaiter().GetResult();
            if (applicationResult?.Applications != null && applicationResult.Applications.Count > 0)
            {
                var appId = applicationResult.Applications.First().Id;

                var sequenceResult = client.Application_GetSequencesAsync(appId).GetAwaiter().GetResult();
                foreach (var sq in sequenceResult.Sequences)
                {
                    var seqDocName = sq.Folder ?? "";
                    var seqGroupFolder = sq.ParentLocation ?? "";
                    var seqNode = root.AppendChild(Child(doc, "sequence", seqDocName));
                    // bool.ToString writes "True" or "False".
                    seqNode.Attributes.Append(Attr(doc, "is_master", sq.IsMaster.ToString()));
                    seqNode.Attributes.Append(Attr(doc, "grouped_folder", seqGroupFolder));
                    // The import attribute is written only when the actions summary has an
                    // "IMPORT" entry.
                    if (sq.ActionsSummary.ActionStates.TryGetValue("IMPORT", out var importState))
                    {
                        seqNode.Attributes.Append(Attr(doc, "import", importState.ToString()));
                    }
                }
            }

            return doc;
        }

        public void SetClassicUserPermission(string[] dvoIds, int[] userIds, int permission, string userIdType, bool clearExisting = false)
        {
            // Builds one property update covering all dvoIds: an optional clear action first, then
            // one set action per id in userIds, all with the same subject type and permission
            // value.
            var actions = new List<PropertyUpdateActionDTO>();
            if (clearExisting)
            {
                actions.Add(new ClearPermissionActionDTO());
            }

            // The subject type defaults to user. "group" selects groups, and both "public" and
            // "world" map to the public subject; any other text stays user. The comparisons ignore
            // case, and a null userIdType throws.
            var subjectType = SubjectType.User;
            if (userIdType.Equals("group", StringComparison.InvariantCultureIgnoreCase))
            {
                subjectType = SubjectType.Group;
            }

            if (userIdType.Equals("public", StringComparison.InvariantCultureIgnoreCase))
            {
                subjectType = SubjectType.Public;
            }

            if (userIdType.Equals("world", StringComparison.InvariantCultureIgnoreCase))
            {
                subjectType = SubjectType.Public;
            }

            // The int permission is cast to the permissions enum without a range check.
            actions.AddRange(userIds.Select(id => new SetPermissionActionDTO
            {
                SubjectType = subjectType,
                SubjectId = id,
                Value = (Zalvavia.docuBridge.Permissions)permission
            }));

            var update = new PropertyUpdateDTO
            {
                Ids = dvoIds,
                Actions = actions.ToArray()
            };
            // All actions go out in a single Update call.
            Get<IExplore>().Update(new[] { update });
        }

        public bool UpdateAttributes(string objectId)
        {
            // Returns the service's boolean as it is.
            return Get<IAccess>().UpdateAttributes(objectId);
        }

        public IDictionary<string, string> GetLicense()
        {
            // License info is returned as the raw key/value dictionary from core services.
            return Get<ICoreServicesClient>().LicenseInfo_GetAsync().GetAwaiter().GetResult();
        }

        public XmlDocument AutoAssign(string folderId, string cmsType, string operation, XmlDocument xParamsCms, XmlDocument xParamsDoB)
        {
            // Collects the objects to assign into a map from repository object id to CMS object
            // id. It then reads extra parameters from the xParamsDoB items and runs the private
            // overload in the folder's container with the folder's Generation. Error texts are
            // resource keys thrown as plain exceptions.
            var all = new Dictionary<string, string>();

            // First get the folder to access

            var folder = Get<IExplore>().Get(new[] { folderId }).FirstOrDefault() as FolderDTO;
            if (folder == null)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_unknown_folder");
            }

            var containerId = folder.ContainerId;
            var localeId = folder.Generation;

            // Get parameters:

            var parameterList = new Dictionary<string, object>();

            if (xParamsDoB != null)
            {
                foreach (XmlNode node in xParamsDoB.SelectNodes("//item"))
                {
                    // Parameters are taken from every item's key attribute and text; a repeated
                    // key throws ArgumentException from Dictionary.Add.
                    parameterList.Add(node.Attributes["key"].Value, node.InnerText);
                }
            }

            // This branch needs a cms_id item with text and at least one r_object_id item. Each
            // r_object_id is registered together with its child documents, and every registered
            // object maps to its own CMS object id.
            if (cmsType.Equals("dctm", StringComparison.CurrentCultureIgnoreCase) ||
                cmsType.Equals("documentum", StringComparison.CurrentCultureIgnoreCase))
            {
                var xnode = xParamsCms.SelectSingleNode("//item[@key='cms_id']");
                if (xnode == null)
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");
                }

                var cmsId = xnode.InnerText;
                if (string.IsNullOrEmpty(cmsId)) throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");
                if (xParamsCms.SelectNodes("//item[@key='r_object_id']").Count == 0)
                    throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");
                foreach (XmlNode node in xParamsCms.SelectNodes("//item[@key='r_object_id']"))
                {
                    var ids = RegisterDocumentumDocument(cmsId, node.InnerText);
                    foreach (var id in ids)
                        try
                        {
                            // Adding inside a try skips an object id that was already seen,
                            // keeping the CMS id recorded first.
                            all.Add(id["O"], id["C"]);
                        }
                        catch { }
                }
            }
            else if (cmsType.Equals("dob", StringComparison.CurrentCultureIgnoreCase) ||
                     cmsType.Equals("docubridge", StringComparison.CurrentCultureIgnoreCase))
            {
                // register dob objects
                foreach (XmlNode node in xParamsCms.SelectNodes("//item[@key='objectid']"))
                {
                    try
                    {
                        all.Add(node.InnerText, node.InnerText);
                    }
                    catch { }
                }
            }

            return AutoAssign(containerId, localeId, operation, all, parameterList);
        }

        /// <summary>
        /// Performs the automatic assignment for a set of objects, given by a dictionary with the key being the object id and the value being the cms object id.
        /// </summary>
        private XmlDocument AutoAssign(string containerId, int generation, string operation, Dictionary<string, string> objectIds, Dictionary<string, object> parameters)
        {
            // TryParse without ignoreCase is case-sensitive, so an operation name that does not
            // match exactly falls back to Auto.
            if (!Enum.TryParse(operation, out Zalvavia.docuBridge.AutoAssignOperation op))
            {
                op = Zalvavia.docuBridge.AutoAssignOperation.Auto;
            }

            var resultList = new Dictionary<string, AutoAssignResultDTO>();
            var submissionService = Get<ISubmissionService>();
            // One session serves the whole batch: every object is assigned in it, the changes are
            // saved once, and the session is then discarded.
            var sessionId = submissionService.Use(containerId);

            foreach (var kvp in objectIds)
            {
                var result = submissionService.AutoAssignObject(sessionId, generation, kvp.Key, op, null, parameters);
                // Results are keyed by CMS id, so Add throws if two objects share one.
                resultList.Add(kvp.Value, result);
            }

            // Saved only after every object has been assigned.
            submissionService.SaveChanges(sessionId);

            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("results"));
            foreach (var kvp in resultList)
            {
                XmlNode n = doc.DocumentElement.AppendChild(doc.CreateElement("result"));
                // Each attribute is set in its own try, so a failure on one field does not affect
                // the others. id_path holds only the first entry of IdPath.
                try { n.Attributes.Append(doc.CreateAttribute("cms_objectid")).Value = kvp.Key; } catch { }
                try { n.Attributes.Append(doc.CreateAttribute("nodeid")).Value = kvp.Value.NodeId; } catch { }
                try { n.Attributes.Append(doc.CreateAttribute("operation_result")).Value = kvp.Value.OperationResult.ToString(); } catch { }
                try { n.Attributes.Append(doc.CreateAttribute("objectid")).Value = kvp.Value.ObjectId; } catch { }
                try { n.Attributes.Append(doc.CreateAttribute("rule_applied")).Value = kvp.Value.RuleApplied; } catch { }
                try { n.Attributes.Append(doc.CreateAttribute("id_path")).Value = kvp.Value.IdPath[0]; } catch { }
            }

            submissionService.Discard(sessionId);
            return doc;
        }

        /// <summary>
        /// A lazy, recursive iterator. It fetches the CMS document by object id and, when the
        /// document has a content type, registers it and yields its document, version and object
        /// ids plus its CMS id. It then recurses into child documents depth first with the same
        /// getPdf choice. A document without a content type yields only its children's entries.
        /// </summary>
        private IEnumerable<Dictionary<string, string>> RegisterDocumentumDocument(string cmsId, string documentumObjectId, bool getPdf = true)
        {
            var infoBroker = Get<IAccess>();

            var document = infoBroker.GetCMSDocumentByKeys(cmsId, new Dictionary<GetCMSDocumentKeyEnumDTO, string>
            {
                [GetCMSDocumentKeyEnumDTO.DCTMObjectId] = documentumObjectId,
            }, getPdf);

            if (!string.IsNullOrEmpty(document?.ContentType))
            {
                var ids = infoBroker.RegisterCMSDocument(document, false);
                yield return new Dictionary<string, string>
                {
                    {"D", ids[ObjectLevelsEnumDTO.Document]},
                    {"V", ids[ObjectLevelsEnumDTO.Version]},
                    {"O", ids[ObjectLevelsEnumDTO.Object]},
                    {"C", documentumObjectId}
                };
            }

            if (document != null && document.HasChildren)
            {
                // For child documents, getPdf selects the PDF rendition and otherwise the
                // original; the first argument is passed as null.
                var docs = infoBroker.GetChildDocuments(null, document, getPdf ? RenditionSelectionDTO.PDF : RenditionSelectionDTO.Original);
                foreach (var d in docs)
                {
                    // Each child is looked up again by its own CMS-specific id, so its "C" value
                    // is the child's id and not the parent's.
                    foreach (var insert in RegisterDocumentumDocument(cmsId, d.CMSSpecificID, getPdf))
                    {
                        yield return insert;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Only token-mode instances call Logout. Calling Dispose twice calls Logout twice.
            if (!string.IsNullOrEmpty(_userToken))
            {
                _zalvaviaClient.Logout(_userToken);
            }
        }

        public T Get<T>()
        {
            // Every service client in this class is resolved here. A non-empty token takes
            // priority over the user id, the same rule GetAuthHeader uses.
            if (!string.IsNullOrEmpty(_userToken))
            {
                return _zalvaviaClient.Get<T>(_userToken);
            }

            return _zalvaviaClient.Get<T>(_userId);
        }

        private XmlElement Child(XmlDocument xDoc, string name, string value)
        {
            // '@' is removed because it is not allowed in XML names and CreateElement would reject
            // it. A null or empty value leaves the element empty; for example, Child(doc, "root",
            // "") gives <root />.
            name = name.Replace("@", string.Empty);
            XmlElement e = xDoc.CreateElement(name);
            if (!string.IsNullOrEmpty(value))
            {
                e.InnerText = value;
            }

            return e;
        }

        private XmlAttribute Attr(XmlDocument xDoc, string name, string value)
        {
            // Same '@' removal as Child, but here the value is always assigned, including an empty
            // one.
            name = name.Replace("@", string.Empty);
            XmlAttribute a = xDoc.CreateAttribute(name);
            a.Value = value;

            return a;
        }
    }
}
