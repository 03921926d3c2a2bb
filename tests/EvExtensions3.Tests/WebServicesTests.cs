/*
 * Drives the SOAP and REST call rules against a small HttpListener on the loopback address and
 * checks what the engine saves: body, status code, headers and success flags. Serve starts a
 * background task that answers a fixed number of requests and then stops, so each test makes
 * exactly that many calls to it. RestRule supplies every parameter the REST rule takes. Tests
 * change single values by appending pairs or by string replacement on the XML it produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class WebServicesTests
    {
        private const string Soap = "{4F6A303E-7F03-408D-9ACA-70AF5E763CC4}";
        private const string Rest = "{E59D1FC8-A9E6-435F-89C6-7C479A02C9F0}";

        /// <summary>
        /// A server on 127.0.0.1 answering one request per call: SOAP "Add" returns the sum of its
        /// two numbers; any other request gets its own body back with status 201 and the value of
        /// its X-Token header in X-Received-Token.
        /// </summary>
        private static string Serve(int requests)
        {
            // Binding a TcpListener to port 0 lets the system choose a free port; the port is read
            // and released so HttpListener can take it.
            var port = ((Func<int>)(() => { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); var p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }))();
            var listener = new HttpListener();
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The loop runs on a pool thread so Serve can return the URL at once; GetContext
            // blocks until the next request arrives.
            Task.Run(() =>
            {
                for (var i = 0; i < requests; i++)
                {
                    var context = listener.GetContext();
                    string body;
                    // The whole body is read before answering, since both branches use it.
                    using (var reader = new StreamReader(context.Request.InputStream))
                        body = reader.ReadToEnd();
                    string answer;
                    // The comparison includes the double quotes that the SOAP rule puts around
                    // soap_action.
                    if (context.Request.Headers["SOAPAction"] == "\"http://tempuri.org/Add\"")
                    {
                        // Sums every element named n, whatever its namespace; the request in the
                        // first test gives 2 + 3 = 5.
                        var numbers = XDocument.Parse(body).Descendants().Where(e => e.Name.LocalName == "n").Select(e => int.Parse(e.Value));
                        answer = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><AddResponse xmlns=\"http://tempuri.org/\"><AddResult>" +
                                 numbers.Sum() + "</AddResult></AddResponse></soap:Body></soap:Envelope>";
                    }
                    else
                    {
                        // 201 rather than 200 lets a test tell this answer's status apart in
                        // r_code.
                        context.Response.StatusCode = 201;
                        context.Response.Headers["X-Received-Token"] = context.Request.Headers["X-Token"] ?? "";
                        // The request content type goes on the first line and the body follows a
                        // newline, so a test can check both.
                        answer = context.Request.ContentType + "\n" + body;
                    }
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    // The length is set before writing, so the client reads a body of exact
                    // length.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                // The listener stops after the last counted request, so later calls to this URL
                // get no answer.
                listener.Stop();
            });
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// more is appended after form_data_1, so headers or a second form part can be added as
        /// extra name/value pairs.
        /// </summary>
        private static string RestRule(string guid, string url, string formData, params string[] more) =>
            Rule(guid, Rest, new[] { "url", url, "method", "POST", "content_type", "multipart/form-data", "data", "", "user_name", "", "user_password", "",
                "authentication_level", "", "automatic_decompression", "", "save_response_to", "r_response", "save_response_to_file", "",
                "save_response_code_to", "r_code", "save_response_headers_to", "r_headers", "save_success_to", "r_ok", "save_communication_success_to", "",
                "report_error", "true", "save_error_to", "r_error", "log_request", "false", "timeout", "10000", "client_certificate_storelocation", "",
                "client_certificate_storename", "", "client_certificate_thumbprint", "", "client_certificate_subject", "", "load_request_body_from", "",
                "form_data_1", formData }.Concat(more).ToArray());

        [Fact]
        public void SoapCallAndRestCallWithHeadersAndMultipartBody()
        {
            // Two requests: one SOAP and one REST.
            var url = Serve(2);
            var file = Path.Combine(NewTempFolder("rest"), "a.txt");
            File.WriteAllText(file, "file content");
            var profile = Profile(
                Rule("R1", Soap, "request_xml", "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><Add xmlns=\"http://tempuri.org/\"><n>2</n><n>3</n></Add></soap:Body></soap:Envelope>",
                    "url", url + "soap", "save_response_to", "r_soap", "save_success_to", "r_soap_ok", "report_error", "true", "save_error_to", "", "soap_action", "http://tempuri.org/Add",
                    "user_name", "", "user_password", "", "client_certificate_storelocation", "", "client_certificate_storename", "", "client_certificate_thumbprint", "",
                    "client_certificate_subject", "", "timeout", "10000", "content_type", "", "log_request", "false", "authentication_level", "", "automatic_decompression", "") +
                RestRule("R2", url + "rest", "file|doc|text/plain|a.txt|" + file, "form_data_2", "string|note||hello|world", "header_1", "X-Token=abc", "header_2", "Accept=text/plain"));
            var engine = StartWithProfile(profile);
            engine.RunProfile();

            Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());
            Assert.Equal("true", engine.RuntimeData.Get<string>("r_soap_ok"));
            Assert.Contains("<AddResult>5</AddResult>", engine.RuntimeData.Get<string>("r_soap"));

            Assert.Equal("true", engine.RuntimeData.Get<string>("r_ok"));
            // The status code is saved as a number, not as text.
            Assert.Equal(201, engine.RuntimeData.Get<object>("r_code"));
            var response = engine.RuntimeData.Get<string>("r_response");
            Assert.StartsWith("multipart/form-data; boundary=", response);
            Assert.Contains("name=doc; filename=a.txt", response);
            Assert.Contains("file content", response);
            Assert.Contains("hello|world", response);
            // r_headers holds the name of another RuntimeData key, which holds the headers XML,
            // hence the nested Get.
            var headers = XDocument.Parse(engine.RuntimeData.Get<string>(engine.RuntimeData.Get<string>("r_headers")));
            // The server copied X-Token=abc from header_1 into X-Received-Token.
            Assert.Equal("abc", headers.Root.Elements("header").Single(h => (string)h.Attribute("name") == "X-Received-Token").Value);
        }

        [Fact]
        public void FilePartWithoutPathGivesFindingAndSendsNothing()
        {
            // The file part lacks its path field; the finding names form_data_1 and r_ok is false.
            var engine = StartWithProfile(Profile(RestRule("R1", "http://127.0.0.1:9/", "file|doc|text/plain|a.txt")));
            engine.RunProfile();

            Assert.Contains("form_data_1", ((FindingsReport)engine.RuntimeData.Reporting).Findings("R1").Single().Text);
            Assert.Equal("false", engine.RuntimeData.Get<string>("r_ok"));
        }

        [Fact]
        public void RestCallWithDataButNoContentType_AndRepeatedCallsWithEmptyAnswers()
        {
            var url = Serve(1);
            // The quiet server answers every request with an empty body.
            var quiet = "http://127.0.0.1:" + FreePort() + "/";
            // Edits the XML from RestRule by replacing exact param elements, so it depends on
            // RestRule's output text; if that format changes, the Replace calls match nothing and
            // the defaults remain.
            string Call(string guid, string to, string method, string data, string responseTo, string okTo) =>
                RestRule(guid, to, "").Replace("<param name=\"method\">POST</param>", "<param name=\"method\">" + method + "</param>")
                    .Replace("<param name=\"content_type\">multipart/form-data</param>", "<param name=\"content_type\"></param>")
                    .Replace("<param name=\"data\"></param>", "<param name=\"data\">" + data + "</param>")
                    .Replace("<param name=\"save_response_to\">r_response</param>", "<param name=\"save_response_to\">" + responseTo + "</param>")
                    .Replace("<param name=\"save_success_to\">r_ok</param>", "<param name=\"save_success_to\">" + okTo + "</param>")
                    .Replace("<param name=\"timeout\">10000</param>", "<param name=\"timeout\">3000</param>");
            // using disposes the quiet server after the asserts.
            using (EngineTestHost.Serve(quiet, r => new byte[0]))
            {
                // R1 posts to the echo server; R2 to R4 make three GETs to the quiet server, whose
                // empty answers must still count as success.
                var engine = StartWithProfile(Profile(
                    Call("R1", url, "POST", "hello", "r_echo", "r_posted") +
                    Call("R2", quiet, "GET", "", "", "r_get1") +
                    Call("R3", quiet, "GET", "", "", "r_get2") +
                    Call("R4", quiet, "GET", "", "", "r_get3")));
                engine.RunProfile();

                Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());
                Assert.Equal("true", engine.RuntimeData.Get<string>("r_posted"));
                // With data but no content_type, the body arrives as application/xml;
                // charset=utf-8, which is echoed on the first line.
                Assert.Equal("application/xml; charset=utf-8\nhello", engine.RuntimeData.Get<string>("r_echo"));
                // The third empty answer in a row still gives true.
                Assert.Equal("true", engine.RuntimeData.Get<string>("r_get3"));
            }
        }
    }
}
