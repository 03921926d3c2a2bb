using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.JobManagementServices.API.v2
{
    /// <summary>
    /// A file answered by the service: its stream stays open until the response is disposed.
    /// </summary>
    public class FileResponse : IDisposable
    {
        private readonly IDisposable _response;

        public FileResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, Stream stream, IDisposable response)
        {
            StatusCode = statusCode;
            Headers = headers;
            Stream = stream;
            _response = response;
        }

        public int StatusCode { get; }

        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }

        public Stream Stream { get; }

        public void Dispose()
        {
            Stream?.Dispose();
            _response?.Dispose();
        }
    }
}
