/*
 * Provides two workflow actions that send HTTP requests: a SOAP call that POSTs an XML document,
 * and a REST call with a configurable method, headers, body source and response outputs.
 * Initialize has to run before either action, because it creates the Extension helper that both
 * use to resolve parameters, write workflow variables and report findings. Each action resolves
 * its parameters, returns early in test mode, and resets its output variables. It then builds an
 * HttpWebRequest from the header_ parameters, credentials and a client certificate found by
 * GetCertificate, sends the body and stores what comes back. The nested WebServiceClient builds a
 * SOAP envelope from named parameters and pulls the result element out of the reply.
 */
using Common.Logging;
using ZALVAVIA.eValidator;
using ZALVAVIA.Automator.Globals;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Xml;
using System.Web;
using System.Xml.Linq;
using System.Text;
using System.Linq;
using System.Net.Http;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// MEF fills the imported fields. Extension stays null until Initialize runs, so calling either
    /// action before Initialize fails on the first Extension call with a NullReferenceException.
    /// </summary>
    public class eVExtension_WebServices
    {
        [Import] private CompositionContainer _myCC;
        /// <summary>
        /// Initialize hands the profile and runtime data to each new Extension helper it creates.
        /// </summary>
        [Import] private IProfileData _profileData;
        [Import] private IWorkflowRuntimeData _runtimeData;
        [Import] private ILicenseData _licenseData;

        private const string P_PATH = "path";
        private const string P_FILE = "file";
        private const string P_FILTER = "filter";
        private const string P_CHECK_MODE = "check_mode";
        private const string P_CHECK_TYPE = "check_type";
        private const string P_SYNTAX = "syntax";

        private const string CATEGORY = "Tools and Utilities";
        private const string SUBJECT = "Web Services";

        /// <summary>
        /// The Lazy wrapper means the logger is created on first use and then shared by every
        /// instance of the class.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy =
            new Lazy<ILog>(LogManager.GetLogger<eVExtension_WebServices>);
        private static ILog Logger => LoggerLazy.Value;

        public static CompositionContainer _debugCC = null;

        /// <summary>
        /// Every action reads parameters, sets variables and raises findings through this helper.
        /// Initialize replaces it, so a second Initialize discards the previous helper.
        /// </summary>
        private Extension Extension;

        /// <summary>
        /// The field is static, so it is shared by all instances. Initialize creates it on the
        /// first call and empties it on later calls, which affects every instance.
        /// </summary>
        private static Dictionary<string, int> _maxFileSize;

        /// <summary>
        /// The action is exported under the "MethodExport" contract. The Parameters list names the
        /// fixed inputs; header_ parameters are picked up by key prefix further down and are not
        /// listed here.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{4F6A303E-7F03-408D-9ACA-70AF5E763CC4}", Category = CATEGORY, Subject = SUBJECT, Check = "Invoke Web Service (SOAP)", Parameters = "request_xml,url,save_response_to,save_success_to,report_error,save_error_to,soap_action,user_name,user_password,client_certificate_storelocation,client_certificate_storename,client_certificate_thumbprint,client_certificate_subject,timeout,content_type,log_request,authentication_level,automatic_decompression", LicKey = "General")]
        public void CallWebService2(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects which implementation of the activity supplies the action
            // parameters. The same index is passed to every Finding call so that reports attach to
            // that implementation.
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;
            // Each value is looked up in the action parameters, with modParams also passed in. The
            // overloads with false and a default supply fallbacks, such as "false" for
            // report_error and "10000" for timeout.
            string requestXml = Extension.GetParamResolved("request_xml", actionParams, modParams);
            string url = Extension.GetParamResolved("url", actionParams, modParams);
            string userName = Extension.GetParamResolved("user_name", actionParams, modParams);
            string userPassword = Extension.GetParamResolved("user_password", actionParams, modParams);
            string soapAction = Extension.GetParamResolved("soap_action", actionParams, modParams);
            string contentType = Extension.GetParamResolved("content_type", actionParams, modParams);
            string authenticationLevel = Extension.GetParamResolved("authentication_level", actionParams, modParams);
            string automaticDecompression = Extension.GetParamResolved("automatic_decompression", actionParams, modParams);
            // Variable names are trimmed so that a name made only of spaces becomes empty, and the
            // IsNullOrEmpty guards below then skip that output.
            string varResponse = Extension.GetParamResolved("save_response_to", actionParams, modParams).Trim();
            string varSuccessful = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string varErrorText = Extension.GetParamResolved("save_error_to", actionParams, modParams).Trim();
            bool logRequest = Misc.BoolFromString(Extension.GetParamResolved("log_request", actionParams, modParams, false, "false"));
            // HttpWebRequest.Timeout reads this value as milliseconds, so the default of "10000"
            // is ten seconds.
            string timeout = Extension.GetParamResolved("timeout", actionParams, modParams, false, "10000");
            string clientCertificateLocation = Extension.GetParamResolved("client_certificate_storelocation", actionParams, modParams);
            string clientCertificateStoreName = Extension.GetParamResolved("client_certificate_storename", actionParams, modParams);
            string clientCertificateThumbprint = Extension.GetParamResolved("client_certificate_thumbprint", actionParams, modParams);
            string clientCertificateSubject = Extension.GetParamResolved("client_certificate_subject", actionParams, modParams);

            // Convert.ToInt32 throws on text such as "abc" or on values beyond Int32, and the
            // catch then falls back to 10000. "-1" is accepted and means no timeout to
            // HttpWebRequest. Other negative values make the Timeout setter throw inside the main
            // try, where the catch reports them.
            int numTimeout = 10000;
            try { numTimeout = Convert.ToInt32(timeout); }
            catch { numTimeout = 10000; }
            
            // In test mode the parameters are resolved, but no variable is written and no request
            // is sent.
            if (activity.IsTest)
            {
                return;
            }
            else
            {
                // Outputs are reset before the try, so any failure that follows leaves success
                // "false" and an empty response and error text, rather than values from an earlier
                // run.
                if (!string.IsNullOrEmpty(varSuccessful))
                    Extension.SetVariable(varSuccessful, "false");

                if (!string.IsNullOrEmpty(varResponse))
                    Extension.SetVariable(varResponse, "");

                if (!string.IsNullOrEmpty(varErrorText))
                    Extension.SetVariable(varErrorText, "");

                try
                {
                    // A malformed URL throws UriFormatException. A non-HTTP scheme such as file
                    // makes WebRequest return another request type, so the cast throws
                    // InvalidCastException. Both land in the catch at the end.
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

                    // Enum.TryParse is case-sensitive here and also accepts numeric strings. When
                    // parsing fails the problem is logged, reported and written to the error
                    // variable, but the request continues with its default authentication level.
                    if (!string.IsNullOrEmpty(authenticationLevel))
                    {
                        if (!Enum.TryParse(authenticationLevel, out AuthenticationLevel authenticationLevelEnumMember))
                        {
                            const string errorMessage = "Error invoking SOAP service: Invalid value for AuthenticationLevel";
                            Logger.Error(errorMessage);

                            if (reportError)
                            {
                                Extension.Finding(activity, index, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_invalid_authenticationlevel", "Invalid value for AuthenticationLevel"));
                            }

                            if (!string.IsNullOrEmpty(varErrorText))
                                Extension.SetVariable(varErrorText, I18N.L10NEx("i18n_txt_rpt_error_invalid_authenticationlevel", "Invalid value for AuthenticationLevel"));
                        }
                        else
                        {
                            req.AuthenticationLevel = authenticationLevelEnumMember;
                        }
                    }

                    // DecompressionMethods is a flags enum, so a comma-separated value such as
                    // "GZip, Deflate" parses to both flags. An unparsable value is reported the
                    // same way as the authentication level, and the request goes on without
                    // automatic decompression.
                    if (!string.IsNullOrEmpty(automaticDecompression))
                    {
                        if (!Enum.TryParse(automaticDecompression, out DecompressionMethods automaticDecompressionEnumMember))
                        {
                            const string errorMessage = "Error invoking SOAP service; Invalid value for AutomaticDecompression";

                            Logger.Error(errorMessage);

                            if (reportError)
                            {
                                Extension.Finding(activity, index, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_invalid_automaticdecompression", "Invalid value for AutomaticDecompression"));
                            }

                            if (!string.IsNullOrEmpty(varErrorText))
                                Extension.SetVariable(varErrorText, I18N.L10NEx("i18n_txt_rpt_error_invalid_automaticdecompression", "Invalid value for AutomaticDecompression"));
                        }
                        else
                        {
                            req.AutomaticDecompression = automaticDecompressionEnumMember;
                        }
                    }

                    // The header is built as one "name:value" string, which
                    // WebHeaderCollection.Add(string) splits at the first colon. A soap_action of
                    // urn:Do becomes the value "urn:Do" with the double quotes included. An empty
                    // soap_action leaves only the name and colon to add.
                    string soapAction2 = "SOAPAction:";

                    if (!string.IsNullOrEmpty(soapAction)) soapAction2 += "\"" + soapAction + "\"";

                    req.Headers.Add(soapAction2);

                    // Any action parameter whose key starts with "header_" carries "Name=Value".
                    // Entries without '=' are skipped.
                    foreach (var param in actionParams)
                    {
                        if (param.Key.StartsWith("header_"))
                        {
                            string header = Extension.GetParamResolved(param.Key, actionParams, modParams);
                            if (header.Contains("="))
                            {
                                // The split is limited to two parts, so only the first '='
                                // separates name from value. "Authorization=Basic abc==" gives the
                                // name Authorization and the value "Basic abc==".
                                string headerName = header.Split(new[] { '=' }, 2)[0];
                                string headerValue = header.Split(new[] { '=' }, 2)[1];

                                // HttpWebRequest rejects restricted headers in Headers.Add with an
                                // ArgumentException, so these names are routed to their typed
                                // properties instead. Setting TransferEncoding while SendChunked
                                // is false throws InvalidOperationException. A Send-Chunked=true
                                // entry therefore has to be applied before a Transfer-Encoding
                                // entry.
                                if (headerName.Equals("User-Agent", StringComparison.InvariantCultureIgnoreCase))
                                    req.UserAgent = headerValue;
                                else if (headerName.Equals("Content-Length", StringComparison.InvariantCultureIgnoreCase))
                                    req.ContentLength = Convert.ToInt32(headerValue);
                                else if (headerName.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
                                    req.ContentType = headerValue;
                                else if (headerName.Equals("Accept", StringComparison.InvariantCultureIgnoreCase))
                                    req.Accept = headerValue;
                                else if (headerName.Equals("Connection", StringComparison.InvariantCultureIgnoreCase))
                                    req.Connection = headerValue;
                                else if (headerName.Equals("Host", StringComparison.InvariantCultureIgnoreCase))
                                    req.Host = headerValue;
                                else if (headerName.Equals("Expect", StringComparison.InvariantCultureIgnoreCase))
                                    req.Expect = headerValue;
                                else if (headerName.Equals("Referer", StringComparison.InvariantCultureIgnoreCase))
                                    req.Referer = headerValue;
                                else if (headerName.Equals("Transfer-Encoding", StringComparison.InvariantCultureIgnoreCase))
                                    req.TransferEncoding = headerValue;
                                else if (headerName.Equals("Send-Chunked", StringComparison.InvariantCultureIgnoreCase))
                                    req.SendChunked = Misc.BoolFromString(headerValue);
                                else if (headerName.Equals("Date", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // DateTime.TryParse follows the current culture. When parsing
                                    // fails the problem is reported and the Date header is left
                                    // unset, while the request still goes ahead.
                                    if (!DateTime.TryParse(headerValue, out DateTime headerDateValue))
                                    {
                                        string errorMessage = "Error invoking REST service: Invalid date format for Date";
                                        Logger.Error(errorMessage);

                                        if (reportError)
                                        {
                                            Extension.Finding(activity, index, "Error", false, "Invalid date format for header_date");
                                        }

                                        if (!string.IsNullOrEmpty(varErrorText))
                                            Extension.SetVariable(varErrorText, "Invalid date format for header_date");
                                    }
                                    else
                                    {
                                        req.Date = headerDateValue;
                                    }
                                }
                                else if (headerName.Equals("If-Modified-Since", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The same culture-dependent parsing applies here. An
                                    // unparsable value leaves IfModifiedSince unset without
                                    // stopping the request.
                                    if (!DateTime.TryParse(headerValue, out DateTime headerIfModifiedSinceValue))
                                    {
                                        string errorMessage = "Error invoking REST service: Invalid date format for IfModifiedSince";
                                        Logger.Error(errorMessage);

                                        if (reportError)
                                        {
                                            Extension.Finding(activity, index, "Error", false, "Invalid date format for IfModifiedSince");
                                        }

                                        if (!string.IsNullOrEmpty(varErrorText))
                                            Extension.SetVariable(varErrorText, "Invalid date format for IfModifiedSince");
                                    }
                                    else
                                    {
                                        req.IfModifiedSince = headerIfModifiedSinceValue;
                                    }
                                }
                                else
                                {
                                    // Any name not handled above goes into the header collection
                                    // as given. A restricted name missing from the list, such as
                                    // Range, throws ArgumentException into the catch.
                                    req.Headers.Add(headerName, headerValue);
                                }
                            }
                        }
                    }
                    // The content type is chosen in this order: a header_ Content-Type entry, then
                    // the content_type parameter, then the default.
                    if (string.IsNullOrEmpty(req.ContentType))
                    {
                        // The default content type if not given is "text/xml;charset=\"utf-8\""
                        if (string.IsNullOrEmpty(contentType))
                        {
                            req.ContentType = "text/xml;charset=\"utf-8\"";
                        }
                        else
                        {
                            req.ContentType = contentType;
                        }
                    }
                    // Accept is only filled when no header_ entry set it. The method is always
                    // POST for this action. The timeout applies to both GetRequestStream and
                    // GetResponse.
                    if (string.IsNullOrEmpty(req.Accept)) req.Accept = "text/xml";
                    req.Method = "POST";
                    req.Timeout = numTimeout;

                    // With an empty user_name no credentials are attached and user_password is
                    // ignored.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        req.Credentials = new NetworkCredential(userName, Extension.DecryptPassword(userPassword));
                    }

                    // A thumbprint takes precedence over a subject, and with neither set no client
                    // certificate is attached. If GetCertificate fails it returns null, and
                    // assigning null to ClientCertificates throws ArgumentNullException into the
                    // catch.
                    if (!string.IsNullOrEmpty(clientCertificateThumbprint))
                    {
                        req.ClientCertificates = GetCertificate(clientCertificateLocation, clientCertificateStoreName, clientCertificateThumbprint, X509FindType.FindByThumbprint);
                    }
                    else if (!string.IsNullOrEmpty(clientCertificateSubject))
                    {
                        req.ClientCertificates = GetCertificate(clientCertificateLocation, clientCertificateStoreName, clientCertificateSubject, X509FindType.FindBySubjectDistinguishedName);
                    }

                    // Malformed request_xml throws XmlException here, before anything is sent. The
                    // parsed document is re-serialized by Save rather than sent as the original
                    // text, so its formatting may differ.
                    var myXML = new XmlDocument();
                    myXML.LoadXml(requestXml);

                    //take in the XML object test XML as the payload to the service
                    using (var stream = req.GetRequestStream())
                    {
                        myXML.Save(stream);
                    }

                    string serviceResult = "";

                    //get the response
                    using (var response = (req.GetResponse()))
                    {
                        using (var sr = new StreamReader(response.GetResponseStream()))
                        {
                            serviceResult = sr.ReadToEnd();
                        }
                    }

                    // The request is logged only after a response has been read, so a call that
                    // fails logs nothing about its request.
                    if (logRequest)
                    {
                        Logger.Info(handler =>
                            handler("The HttpHeaders are \n{0}\n", req.Headers));
                        Logger.Info(handler =>
                            handler("The request data was \n {0}", requestXml));
                    }

                    // Success and the response text are written only once the whole body has been
                    // read.
                    if (!string.IsNullOrEmpty(varSuccessful))
                        Extension.SetVariable(varSuccessful, "true");

                    if (!string.IsNullOrEmpty(varResponse))
                        Extension.SetVariable(varResponse, serviceResult);
                }
                catch (Exception e)
                {
                    // The exception is always logged. A finding carrying its message is raised
                    // only when report_error is true.
                    Logger.Error("Error calling web service", e);

                    if (reportError)
                    {
                        Extension.Finding(activity, index, "Error calling web service", false, e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Exported with an empty Id. The host has to call it before the actions, because it is the
        /// only place where the Extension helper is created.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            if (_maxFileSize == null)
                _maxFileSize = new Dictionary<string, int>();
            else
                _maxFileSize.Clear();

            // Each call builds a fresh helper bound to the imported profile and runtime data.
            Extension = new Extension(_profileData, _runtimeData);
        }

        /// <summary>
        /// The REST action adds a free method, several body sources (data text, a file, or
        /// form_data_ parameters), and outputs for the status code, the response headers, a
        /// response file and a communication flag.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E59D1FC8-A9E6-435F-89C6-7C479A02C9F0}", Category = CATEGORY, Subject = SUBJECT, Check = "Invoke Web Service (REST)", Parameters = "url,method,save_response_to,save_success_to,report_error,save_error_to,user_name,user_password,client_certificate_storelocation,client_certificate_storename,client_certificate_thumbprint,client_certificate_subject,timeout,log_request,content_type,authentication_level,automatic_decompression,data,load_request_body_from,save_response_to_file,save_response_code_to,save_response_headers_to,save_communication_success_to,form_data_1", LicKey = "General")]
        public void CallWebServiceREST(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[index].ActionParameters;

            string url = Extension.GetParamResolved("url", actionParams, modParams);
            string method = Extension.GetParamResolved("method", actionParams, modParams);
            string contentType = Extension.GetParamResolved("content_type", actionParams, modParams);
            // data is resolved twice. This copy has its password variables decrypted and is the
            // one sent over the wire.
            string data = GetParamResolvedWithPasswords("data", actionParams, modParams, false, string.Empty, false);
            // This copy has "[Password]" in place of each password variable, and it is used only
            // for logging.
            string dataWithPasswordPlaceholder = GetParamResolvedWithPasswords("data", actionParams, modParams, false, string.Empty, true);
            string userName = Extension.GetParamResolved("user_name", actionParams, modParams);
            string authenticationLevel = Extension.GetParamResolved("authentication_level", actionParams, modParams);
            string automaticDecompression = Extension.GetParamResolved("automatic_decompression", actionParams, modParams);
            string userPassword = Extension.GetParamResolved("user_password", actionParams, modParams);
            string varResponse = Extension.GetParamResolved("save_response_to", actionParams, modParams).Trim();
            // These optional outputs default to empty, which turns the matching output off.
            string responseToFile = Extension.GetParamResolved("save_response_to_file", actionParams, modParams, false, string.Empty);
            string responseCodeVariableName = Extension.GetParamResolved("save_response_code_to", actionParams, modParams, false, string.Empty);
            string responseHeadersVariableName = Extension.GetParamResolved("save_response_headers_to", actionParams, modParams, false, string.Empty);
            string varSuccessful = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            string varCommunicationSuccess = Extension.GetParamResolved("save_communication_success_to", actionParams, modParams, false, string.Empty);
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string varErrorText = Extension.GetParamResolved("save_error_to", actionParams, modParams).Trim();
            bool logRequest = Misc.BoolFromString(Extension.GetParamResolved("log_request", actionParams, modParams, false, "false"));
            string timeout = Extension.GetParamResolved("timeout", actionParams, modParams, false, "10000");
            string clientCertificateLocation = Extension.GetParamResolved("client_certificate_storelocation", actionParams, modParams);
            string clientCertificateStoreName = Extension.GetParamResolved("client_certificate_storename", actionParams, modParams);
            string clientCertificateThumbprint = Extension.GetParamResolved("client_certificate_thumbprint", actionParams, modParams);
            string clientCertificateSubject = Extension.GetParamResolved("client_certificate_subject", actionParams, modParams);
            string requestDataFile = Extension.GetParamResolved("load_request_body_from", actionParams, modParams, false, string.Empty);

            int numTimeout;
            // Same fallback as the SOAP action: non-numeric or out-of-range text becomes 10000 ms.
            try { numTimeout = Convert.ToInt32(timeout); }
            catch { numTimeout = 10000; }

            // Test mode resolves parameters only, with no variable writes and no network traffic.
            if (activity.IsTest)
            {
                return;
            }
            else
            {
                // All outputs are reset before the try, so every early exit or exception leaves
                // them in this state unless a later step changed them.
                if (!string.IsNullOrEmpty(varSuccessful))
                    Extension.SetVariable(varSuccessful, "false");

                // Communication success is separate from success. Success turns "true" only for a
                // status GetResponse accepts. Communication success turns "true" once any HTTP
                // response, including an error status, has been fully processed.
                if (!string.IsNullOrEmpty(varCommunicationSuccess))
                    Extension.SetVariable(varCommunicationSuccess, "false");

                if (!string.IsNullOrEmpty(varResponse))
                    Extension.SetVariable(varResponse, "");

                if (!string.IsNullOrEmpty(varErrorText))
                    Extension.SetVariable(varErrorText, "");

                // We need to get the HttpWebRequest as HttpWebRequest since some of the settings like KeepAlive, SecurityProtocol, Date, Accept 
                // are only available in the HttpWebRequest
                try
                {
                // Malformed URLs and non-HTTP schemes throw here, as in the SOAP action, and reach
                // the final catch.
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

                // An invalid authentication level is reported, but the request continues with the
                // default level.
                if (!string.IsNullOrEmpty(authenticationLevel))
                {
                    if (!Enum.TryParse(authenticationLevel, out AuthenticationLevel authenticationLevelEnumMember))
                    {
                        const string errorMessage = "Error invoking REST service: Invalid value for AuthenticationLevel";
                        Logger.Error(errorMessage);

                        if (reportError)
                        {
                            Extension.Finding(activity, index, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_invalid_authenticationlevel", "Invalid value for AuthenticationLevel"));
                        }

                        if (!string.IsNullOrEmpty(varErrorText))
                            Extension.SetVariable(varErrorText, I18N.L10NEx("i18n_txt_rpt_error_invalid_authenticationlevel", "Invalid value for AuthenticationLevel"));
                    }
                    else
                    {
                        req.AuthenticationLevel = authenticationLevelEnumMember;
                    }
                }

                // Accepts comma-separated flag names. An invalid value is reported and
                // decompression stays unset.
                if (!string.IsNullOrEmpty(automaticDecompression))
                {
                    if (!Enum.TryParse(automaticDecompression, out DecompressionMethods automaticDecompressionEnumMember))
                    {
                        const string errorMessage = "Error invoking REST service; Invalid value for AutomaticDecompression";

                        Logger.Error(errorMessage);

                        if (reportError)
                        {
                            Extension.Finding(activity, index, "Error", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_error_invalid_automaticdecompression", "Invalid value for AutomaticDecompression"));
                        }

                        if (!string.IsNullOrEmpty(varErrorText))
                            Extension.SetVariable(varErrorText, I18N.L10NEx("i18n_txt_rpt_error_invalid_automaticdecompression", "Invalid value for AutomaticDecompression"));
                    }
                    else
                    {
                        req.AutomaticDecompression = automaticDecompressionEnumMember;
                    }
                }

                // This header loop matches the SOAP one, with Keep-Alive added and mapped to the
                // KeepAlive property. Only the first '=' splits name and value.
                foreach (var param in actionParams)
                {
                    if (param.Key.StartsWith("header_"))
                    {
                        string header = Extension.GetParamResolved(param.Key, actionParams, modParams);
                        if (header.Contains("="))
                        {
                            string headerName = header.Split(new[] { '=' }, 2)[0];
                            string headerValue = header.Split(new[] { '=' }, 2)[1];

                            if (headerName.Equals("User-Agent", StringComparison.InvariantCultureIgnoreCase))
                                req.UserAgent = headerValue;
                            else if (headerName.Equals("Connection", StringComparison.InvariantCultureIgnoreCase))
                                req.Connection = headerValue;
                            else if (headerName.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
                                req.ContentType = headerValue;
                            else if (headerName.Equals("Content-Length", StringComparison.InvariantCultureIgnoreCase))
                                req.ContentLength = Convert.ToInt32(headerValue);
                            else if (headerName.Equals("Accept", StringComparison.InvariantCultureIgnoreCase))
                                req.Accept = headerValue;
                            else if (headerName.Equals("Host", StringComparison.InvariantCultureIgnoreCase))
                                req.Host = headerValue;
                            else if (headerName.Equals("Expect", StringComparison.InvariantCultureIgnoreCase))
                                req.Expect = headerValue;
                            else if (headerName.Equals("Referer", StringComparison.InvariantCultureIgnoreCase))
                                req.Referer = headerValue;
                            else if (headerName.Equals("Transfer-Encoding", StringComparison.InvariantCultureIgnoreCase))
                                req.TransferEncoding = headerValue;
                            else if (headerName.Equals("Send-Chunked", StringComparison.InvariantCultureIgnoreCase))
                                req.SendChunked = Misc.BoolFromString(headerValue);
                            else if (headerName.Equals("Keep-Alive", StringComparison.InvariantCultureIgnoreCase))
                                req.KeepAlive = Misc.BoolFromString(headerValue);
                            else if (headerName.Equals("Date", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Culture-dependent parsing. On failure the Date header is skipped
                                // and the request continues.
                                if (!DateTime.TryParse(headerValue, out DateTime headerDateValue))
                                {
                                    string errorMessage = "Error invoking REST service: Invalid date format for Date";
                                    Logger.Error(errorMessage);

                                    if (reportError)
                                    {
                                        Extension.Finding(activity, index, "Error", false, "Invalid date format for header_date");
                                    }

                                    if (!string.IsNullOrEmpty(varErrorText))
                                        Extension.SetVariable(varErrorText, "Invalid date format for header_date");
                                }
                                else
                                {
                                    req.Date = headerDateValue;
                                }
                            }
                            else if (headerName.Equals("If-Modified-Since", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // On failure If-Modified-Since is skipped and the request
                                // continues.
                                if (!DateTime.TryParse(headerValue, out DateTime headerIfModifiedSinceValue))
                                {
                                    string errorMessage = "Error invoking REST service: Invalid date format for IfModifiedSince";
                                    Logger.Error(errorMessage);

                                    if (reportError)
                                    {
                                        Extension.Finding(activity, index, "Error", false, "Invalid date format for IfModifiedSince");
                                    }

                                    if (!string.IsNullOrEmpty(varErrorText))
                                        Extension.SetVariable(varErrorText, "Invalid date format for IfModifiedSince");
                                }
                                else
                                {
                                    req.IfModifiedSince = headerIfModifiedSinceValue;
                                }
                            }
                            else
                            {
                                // Restricted names not mapped above throw ArgumentException into
                                // the final catch.
                                req.Headers.Add(headerName, headerValue);
                            }
                        }
                    }
                }
                // The method is taken as given, with no default. The setter throws
                // ArgumentException for an empty or invalid verb. It has to be set before
                // RequestCanContainBody, which reads it.
                req.Method = method;

                if (!string.IsNullOrEmpty(userName))
                {
                    req.Credentials = new NetworkCredential(userName, Extension.DecryptPassword(userPassword));
                }

                // The thumbprint wins over the subject. A null result from GetCertificate makes
                // the ClientCertificates setter throw into the final catch.
                if (!string.IsNullOrEmpty(clientCertificateThumbprint))
                {
                    req.ClientCertificates = GetCertificate(clientCertificateLocation, clientCertificateStoreName, clientCertificateThumbprint, X509FindType.FindByThumbprint);
                }
                else if (!string.IsNullOrEmpty(clientCertificateSubject))
                {
                    req.ClientCertificates = GetCertificate(clientCertificateLocation, clientCertificateStoreName, clientCertificateSubject, X509FindType.FindBySubjectDistinguishedName);
                }

                req.Timeout = numTimeout;
                // Unlike the SOAP action there is no fallback content type here. If neither a
                // header nor content_type sets it, the body branches below may choose one.
                if (string.IsNullOrEmpty(req.ContentType) && !string.IsNullOrEmpty(contentType))
                {
                    req.ContentType = contentType;
                }
                    // Body sources are used in this order: multipart form data, then data text,
                    // then the file named by load_request_body_from, then an empty body. For
                    // methods that cannot carry a body, all of them are ignored.
                    if (RequestCanContainBody(req))
                    {
                        if (req.ContentType != null && req.ContentType.Contains("multipart/form-data"))
                        {
                            using (var multipartContent = new MultipartFormDataContent())
                            {

                            // The form parameters are selected by the LocalDef regex and resolved.
                            // Each value has the '|'-separated layout that
                            // ParseMultipartFormDataParameter reads.
                            var parameters = actionParams.
                                    Where(param => LocalDef.PARAM_FORM_DATA_ROOT_REGEX.IsMatch(param.Key))
                                    .ToDictionary(param => param.Key, param => Extension.GetParamResolved(param.Key, actionParams, modParams));

                            foreach (var param in parameters)
                            {
                                var multipartFormDataParameter = ParseMultipartFormDataParameter(parameters, param.Key, param.Value);
                                // An unparsable part stops the action before anything is sent. The
                                // return leaves the using block, which disposes the content and
                                // any file streams already opened for it.
                                if (multipartFormDataParameter == null)
                                {
                                    Extension.HandleError(activity, index, varSuccessful, varErrorText, reportError, I18N.AddWrapper("i18n_txt_rpt_error_invalid_form_data", param.Key, param.Value));
                                    return;
                                }
                                // When a file name is present, the three-argument Add writes it
                                // into the part's Content-Disposition as filename.
                                if (!string.IsNullOrEmpty(multipartFormDataParameter.Value.name))
                                    multipartContent.Add(multipartFormDataParameter.Value.content, multipartFormDataParameter.Value.parameterName, multipartFormDataParameter.Value.name);
                                else
                                    multipartContent.Add(multipartFormDataParameter.Value.content, multipartFormDataParameter.Value.parameterName);
                            }

                            req.ContentType = multipartContent.Headers.ContentType.ToString();
                            // The total length is known here only when every part can compute its
                            // own length. Otherwise Value throws InvalidOperationException into
                            // the final catch.
                            req.ContentLength = multipartContent.Headers.ContentLength.Value;

                            // The async copy is blocked on with GetAwaiter().GetResult(), so a
                            // failure surfaces as the original exception rather than as an
                            // AggregateException.
                            using (var stream = req.GetRequestStream())
                                multipartContent.CopyToAsync(stream).GetAwaiter().GetResult();
                            }
                        }
                        else if (!string.IsNullOrEmpty(data))
                        {
                            // Sent as UTF-8 text. This branch is only reached when data is
                            // non-empty, after the multipart check.
                            CreateAndSendData(req, data);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(requestDataFile))
                            {
                                // A missing file throws into the final catch. The length comes
                                // from the file size, and the content type is guessed from the
                                // extension only when none is set: "body.xml" gives text/xml, and
                                // unknown extensions give application/octet-stream.
                                using (var stream = File.OpenRead(requestDataFile))
                                {
                                    req.ContentLength = stream.Length;
                                    if (string.IsNullOrEmpty(req.ContentType))
                                    {
                                        req.ContentType = MimeMapping.GetMimeMapping(requestDataFile);
                                    }
                                    using (var reqStream = req.GetRequestStream())
                                    {
                                        stream.CopyTo(reqStream);
                                    }
                                }
                            }
                            else
                            {
                                // A body-capable method with no body source still sends an
                                // explicit length of zero.
                                req.ContentLength = 0;
                            }
                        }
                    }

                    // The logging happens after the body has been written but before the response
                    // is requested. Only the placeholder copy of data is logged, so decrypted
                    // passwords are not written to the log.
                    if (logRequest)
                    {
                        Logger.Info(handler =>
                            handler("The HttpHeaders are \n{0}\n", req.Headers));

                        if (!string.IsNullOrEmpty(dataWithPasswordPlaceholder))
                        {
                            Logger.Info(handler =>
                                handler("The request data was: \n{0}", dataWithPasswordPlaceholder));
                        }
                    }

                    HttpWebResponse httpWebResponse; //we have to use the HTTPWebResponse to get StatusCode directly rather than using the WebResponse object the GetResponse returns

                    try
                    {
                        // Success is set only when GetResponse returns normally, which means a
                        // status it accepts.
                        httpWebResponse = (HttpWebResponse)req.GetResponse();
                        if (!string.IsNullOrEmpty(varSuccessful))
                            Extension.SetVariable(varSuccessful, "true");
                    }
                    catch (WebException e)
                    {
                        // A WebException that carries an HTTP response, such as 404 or 500, is
                        // treated as a normal reply. Its status code, headers and body are still
                        // captured, while success stays "false".
                        if (e.Response is HttpWebResponse response)
                        {
                            httpWebResponse = response;
                        }
                        else
                        {
                            // Failures with no HTTP response, such as DNS errors or timeouts, are
                            // rethrown with their stack intact to the final catch.
                            throw;
                        }
                    }

                    // The using disposes the response in both the success path and the
                    // error-status path.
                    using (httpWebResponse)
                    {

                    // The WebResponse contains also a property to get the StatusCode but due to the inheritance structure and the way its 
                    // defined the property is not visible when using this object and calling the method GetResponse
                    if (!string.IsNullOrEmpty(responseCodeVariableName))
                        Extension.SetVariable(responseCodeVariableName, (int)httpWebResponse.StatusCode);

                    // Get the Headers of the Response
                    if (logRequest)
                        Logger.Info($"The response headers are \n{httpWebResponse.Headers}\n");

                    // The headers are stored one level removed. For a name of hdrs, the variable
                    // hdrs receives "hdrs_", and hdrs_ receives XML such as <headers><header
                    // name="Server">x</header></headers>.
                    if (!string.IsNullOrEmpty(responseHeadersVariableName))
                    {
                        var headersXml = new XDocument();
                        var headersXmlElement = new XElement("headers");

                        foreach (string key in httpWebResponse.Headers.AllKeys)
                        {
                            headersXmlElement.Add(new XElement("header",
                                new XAttribute("name", key),
                                httpWebResponse.Headers[key]));
                        }
                        
                        headersXml.Add(headersXmlElement);

                        var headersXmlPath = responseHeadersVariableName + "_";
                        Extension.SetVariable(responseHeadersVariableName, headersXmlPath);
                        Extension.SetVariable(headersXmlPath, headersXml.ToString());
                    }

                    // && binds tighter than ||, so the body is read when the length is positive,
                    // or when Transfer-Encoding contains "chunked" in that exact case. A body of
                    // unknown length (-1) that is not chunked is skipped.
                    if (httpWebResponse.ContentLength > 0 ||
                        httpWebResponse.Headers["Transfer-Encoding"] != null &&
                        httpWebResponse.Headers["Transfer-Encoding"].Contains("chunked"))
                    {
                        using (var responseStream = httpWebResponse.GetResponseStream())
                        {
                            // When a response file is named, it takes precedence. File.Create
                            // overwrites any existing file, the raw bytes are copied into it, and
                            // the text variable is then read back from the file.
                            if (!string.IsNullOrEmpty(responseToFile))
                            {
                                using (FileStream fileStream = File.Create(responseToFile))
                                {
                                    responseStream.CopyTo(fileStream);
                                }

                                if (!string.IsNullOrEmpty(varResponse))
                                {
                                    Extension.SetVariable(varResponse, File.ReadAllText(responseToFile));
                                }
                            }
                            else if (!string.IsNullOrEmpty(varResponse))
                            {
                                // A Decoder keeps state between reads, so a multi-byte UTF-8
                                // character split across two 8192-byte reads is still decoded
                                // correctly. The final call passes flush as true once Read returns
                                // 0. The body is always decoded as UTF-8, whatever charset the
                                // response declares.
                                StringBuilder stringBuilder = new StringBuilder();
                                byte[] buffer = new byte[8192];
                                int bytesLastRead;
                                Decoder decoder = Encoding.UTF8.GetDecoder();
                                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                                do
                                {
                                    bytesLastRead = responseStream.Read(buffer, 0, buffer.Length);
                                    int charCount = decoder.GetChars(buffer, 0, bytesLastRead, chars, 0, bytesLastRead == 0);
                                    stringBuilder.Append(chars, 0, charCount);
                                } while (bytesLastRead > 0);

                                Extension.SetVariable(varResponse, stringBuilder.ToString());
                            }
                        }
                    }

                    }

                    // This point is reached only after the response block, so communication
                    // success means an HTTP reply of any status was fully handled.
                    if (!string.IsNullOrEmpty(varCommunicationSuccess))
                        Extension.SetVariable(varCommunicationSuccess, "true");
                }
                catch (Exception e)
                {
                    // Every failure ends here, including rethrown WebExceptions without a
                    // response, file errors and header errors. Outputs written before the failure
                    // keep their values, and the rest stay as reset at the start.
                    Extension.HandleError(activity, index, varSuccessful, varErrorText, reportError, "", e);
                }
            }
        }

        /// <summary>
        /// Reads a form value laid out as type|name|contentType|... and returns the HTTP content,
        /// the form field name and an optional file name. It returns null when the layout is wrong
        /// or the type is not known.
        /// </summary>
        private (HttpContent content, string parameterName, string name)? ParseMultipartFormDataParameter(Dictionary<string, string> formDataParams, string parameterName, string parameterValue)
        {
            string[] parameterValues = parameterValue.Split('|');
            string type = parameterValues[0];
            string name = parameterValues[1];
            string contentType = parameterValues[2];
            switch (type)
            {
                // "file" needs exactly five fields: file|name|contentType|fileName|path. For
                // "file|upload||r.pdf|r.pdf" the empty content type becomes application/pdf
                // through MimeMapping. The opened stream is disposed along with the multipart
                // content that owns it.
                case P_FILE:
                    {
                        if (parameterValues.Length != 5)
                            return null;

                        {
                            string fileName = parameterValues[3];
                            string file = parameterValues[4];
                            if (string.IsNullOrEmpty(contentType))
                            {
                                contentType = MimeMapping.GetMimeMapping(file);
                            }
                            var content = new StreamContent(File.OpenRead(file));
                            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);

                            return (content, name, fileName);
                        }
                    }
                // "string" needs at least four fields. Everything after the third '|' is joined
                // back, so "string|note||a|b" sends the text "a|b" as text/plain.
                case "string":
                    {
                        if (parameterValues.Length < 4)
                            return null;
                        var value = string.Join("|", parameterValues, 3, parameterValues.Length - 3);
                        if (string.IsNullOrEmpty(contentType))
                        {
                            contentType = "text/plain";
                        }
                        var content = new StringContent(value, Encoding.UTF8, contentType);
                        return (content, name, null);
                    }
                // "mixed" builds a nested multipart/mixed part. Its children are the entries in
                // the same dictionary whose keys start with this key plus "_", each parsed
                // recursively and added without a name.
                case "mixed":
                    {
                        var content = new MultipartContent("mixed");
                        foreach (var param in formDataParams.Where(param => param.Key.StartsWith(parameterName + "_")))
                        {
                            var multipartFormDataParameter = ParseMultipartFormDataParameter(formDataParams, param.Key,
                                param.Value);
                            // A single unparsable child makes the whole mixed part fail. The
                            // caller then reports the parent parameter.
                            if (multipartFormDataParameter == null)
                            {
                                Logger.ErrorFormat("Parameter '{0}' with value '{1}' cannot be parsed.", param.Key, param.Value);
                                return null;
                            }

                            content.Add(multipartFormDataParameter.Value.content);
                        }
                        return (content, name, null);
                    }
            }

            // Any type other than file, string or mixed ends here, and the caller reports the
            // value as invalid form data.
            return null;
        }

        /// <summary>
        /// Compares the method case-insensitively. HttpWebRequest throws ProtocolViolationException
        /// when asked for a request stream on GET or HEAD, so those methods and the others listed
        /// never get a body. Any other verb, including custom ones such as PATCH, is allowed one.
        /// </summary>
        private bool RequestCanContainBody(HttpWebRequest request)
        {
            string usedMethod = request.Method.ToLowerInvariant();
            if (usedMethod == "trace" ||
                usedMethod == "get" ||
                usedMethod == "head" ||
                usedMethod == "delete")
            {
                // these methods can't contain data by default
                return false;
            }
            return true;
        }

        /// <summary>
        /// ContentLength uses the UTF-8 byte count rather than the character count, so "é" counts
        /// as 2. Both length and type have to be set before GetRequestStream commits the headers.
        /// </summary>
        private void CreateAndSendData(HttpWebRequest req, string data)
        {
            req.ContentLength = Encoding.UTF8.GetByteCount(data);
            if (string.IsNullOrEmpty(req.ContentType))
            {
                req.ContentType = "application/xml; charset=utf-8";
            }
            using (var stream = req.GetRequestStream())
            {
                stream.Write(Encoding.UTF8.GetBytes(data), 0, Encoding.UTF8.GetByteCount(data));
            }
        }

        /// <summary>
        /// Returns the matching certificates from a Windows store, or null if the store cannot be
        /// opened or searched.
        /// </summary>
        private X509Certificate2Collection GetCertificate(string storeLoc, string storeName, string ident, X509FindType findBy)
        {
            try
            {
                // Only the exact, case-sensitive text "LocalMachine" selects the machine store,
                // and any other value means CurrentUser. A null location throws inside the try and
                // yields null.
                var store = new X509Store(storeName, storeLoc.Equals("LocalMachine") ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                // OpenExistingOnly makes a store name that does not exist throw, so no new store
                // is created.
                store.Open(OpenFlags.OpenExistingOnly);
                var cCollection = store.Certificates;
                // validOnly is false, so expired or untrusted certificates match as well. No match
                // gives an empty collection rather than null.
                var fcollection = cCollection.Find(findBy, ident, false);
                store.Close();
                // A failure while logging the count is swallowed so that it cannot discard a
                // certificate lookup that already succeeded.
                try
                {
                    Logger.Info(handler => handler("Certificates found: {0}", fcollection.Count));
                }
                catch
                {
                }

                return fcollection;
            }
            catch (Exception e)
            {
                Logger.Error("Error getting client certificate", e);
                return null;
            }

        }

        /// <summary>
        /// Password variables are substituted before normal resolution. The raw value is fetched,
        /// {{r_password}} and {{p_password}} are replaced, and the result is placed into the
        /// parameter temporarily so GetParamResolved can resolve the rest. The stored value is then
        /// put back. paramName has to exist in actionParams, because the indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        private string GetParamResolvedWithPasswords(string paramName, Dictionary<string, ActionParam> actionParams, Dictionary<string, ActionParam> modParams, bool isRegExScope, string defaultValue, bool usePasswordPlaceholder)
        {
            var value = Extension.GetParam(paramName, actionParams, modParams, defaultValue);
            value = ReplacePasswordVariable("r_password", value, usePasswordPlaceholder);
            value = ReplacePasswordVariable("p_password", value, usePasswordPlaceholder);

            var paramValue = actionParams[paramName].Value.ToString();
            actionParams[paramName].Value = value;
            value = Extension.GetParamResolved(paramName, actionParams, modParams, isRegExScope, defaultValue);
            // Putting the value back keeps decrypted text out of the stored parameter, so later
            // reads see the original template.
            actionParams[paramName].Value = paramValue;
            return value;
        }

        /// <summary>
        /// Replaces every {{variableName}} token. For example, {"pw":"{{r_password}}"} becomes
        /// {"pw":"[Password]"} in placeholder mode. The variable is read and decrypted only when
        /// the token is present.
        /// </summary>
        private string ReplacePasswordVariable(string variableName, string value, bool usePasswordPlaceholder)
        {
            const string passwordPlaceholder = "[Password]";
            var variablePlaceholder = "{{" + variableName + "}}";
            if (value.Contains(variablePlaceholder))
                value = value.Replace(variablePlaceholder, usePasswordPlaceholder ? passwordPlaceholder : Extension.DecryptPassword(Extension.GetVariable<string>(variableName)));

            return value;
        }
        /// <summary>
        /// Calls a SOAP method by name. A caller sets Url, WebMethod, Parameters and WSServiceType
        /// (plus WCFContractName for WCF), then calls InvokeService, which returns the text of the
        /// method's Result element.
        /// </summary>
        private class WebServiceClient
        {
            public List<Parameter> Parameters { get; set; }

            public string Url { get; set; }

            public string WCFContractName { get; set; }

            public string WebMethod { get; set; }

            public ServiceType WSServiceType { get; set; }

            /// <summary>
            /// WebMethod "Add" with a=1 and b=2 gives &lt;Add
            /// xmlns=...&gt;&lt;a&gt;1&lt;/a&gt;&lt;b&gt;2&lt;/b&gt;&lt;/Add&gt;, inserted just
            /// before &lt;/soap:Body&gt;. Values are concatenated as they are, so they must already
            /// be valid XML text.
            /// </summary>
            private string CreateSoapEnvelope()
            {
                var soapParameter = "<" + WebMethod + " xmlns=\"http://tempuri.org/\">";
                var parameters = string.Empty;
                foreach (var parameter in Parameters)
                {
                    parameters = parameters + "<" + parameter.Name + ">" + parameter.Value + "</" + parameter.Name +
                                 ">";
                }
                soapParameter = soapParameter + parameters + "</" + WebMethod + ">";
                var soap = new StringBuilder(_soapEnvelope);
                soap.Insert(soap.ToString().IndexOf("</soap:Body>"), soapParameter);
                return soap.ToString();
            }

            /// <summary>
            /// The SOAPAction is built from the fixed default namespace and the method name. WCF
            /// adds the contract name between them, as namespace/Contract/Method. The URL is also
            /// sent as a To header.
            /// </summary>
            private HttpWebRequest CreateWebRequest()
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(Url);

                if (WSServiceType == ServiceType.WCF)
                {
                    webRequest.Headers.Add("SOAPAction", "\"http://tempuri.org/" + WCFContractName + "/" + WebMethod + "\"");
                }
                else
                {
                    webRequest.Headers.Add("SOAPAction", "\"http://tempuri.org/" + WebMethod + "\"");
                }
                webRequest.Headers.Add("To", Url);
                webRequest.ContentType = "text/xml;charset=\"utf-8\"";
                webRequest.Accept = "text/xml";
                webRequest.Method = "POST";
                return webRequest;
            }

            /// <summary>
            /// Writes the envelope through a StreamWriter, reads the whole reply, HTML-decodes it
            /// so that escaped markup inside the result becomes real tags, and then extracts the
            /// result.
            /// </summary>
            public string InvokeService()
            {
                WebResponse serviceRes = null;
                var serviceResult = "";
                var req = CreateWebRequest();
                using (Stream stm = req.GetRequestStream())
                {
                    using (StreamWriter stmw = new StreamWriter(stm))
                    {
                        stmw.Write(CreateSoapEnvelope());
                    }
                }
                serviceRes = req.GetResponse();
                Stream strm = serviceRes.GetResponseStream();
                StreamReader stmr = new StreamReader(strm);
                serviceResult = stmr.ReadToEnd();

                return StripResponse(HttpUtility.HtmlDecode(serviceResult));
            }

            /// <summary>
            /// The pattern is non-greedy and returns the first &lt;MethodResult&gt; element.
            /// Without RegexOptions.Singleline, '.' does not cross line breaks, so a result
            /// spanning several lines does not match.
            /// </summary>
            private string StripResponse(string SoapResponse)
            {
                string soapExpression = "<" + WebMethod + "Result>(?<Result>.*?)</" + WebMethod + "Result>";
                return Regex.Match(SoapResponse, soapExpression).Groups["Result"].Captures[0].Value;
            }

            /// <summary>
            /// CreateSoapEnvelope inserts the method call at the index of "&lt;/soap:Body&gt;", so
            /// that exact closing tag has to stay in this template.
            /// </summary>
            private string _soapEnvelope = @"<soap:Envelope
                                        xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'
                                        xmlns:xsd='http://www.w3.org/2001/XMLSchema'
                                        xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'>
                                    <soap:Body></soap:Body></soap:Envelope>";

            /// <summary>
            /// One child element of the method call. Name becomes the tag and Value its text.
            /// </summary>
            public class Parameter
            {
                public string Name { get; set; }
                public string Value { get; set; }
            }

            /// <summary>
            /// WCF makes CreateWebRequest include WCFContractName in the SOAPAction, while
            /// Traditional uses only the method name.
            /// </summary>
            public enum ServiceType
            {
                Traditional,
                WCF
            }
        }
    }
}
