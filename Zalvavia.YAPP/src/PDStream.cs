using System;
using UglyToad.PdfPig.Tokens;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// A PDF stream: its dictionary and its data, which GetData decodes through the stream's
    /// filters.
    /// </summary>
    public class PDStream
    {
        private readonly PDIDocument _doc;
        private readonly StreamToken _token;

        internal PDDictionary Dict { get; private set; }

        internal PDStream(PDIDocument doc, StreamToken token, PDDictionary dict)
        {
            _doc = doc;
            _token = token;
            Dict = dict;
        }

        /// <summary>The stream dictionary as a dictionary object.</summary>
        public PDObject GetDict()
        {
            return PDObject.MakeDict(Dict);
        }

        /// <summary>
        /// Decodes the stream and copies the data into <paramref name="buffer"/> from
        /// <paramref name="offset"/> on. The buffer is resized to end with the data. Returns the
        /// number of bytes copied.
        /// </summary>
        public int GetData(ref byte[] buffer, int offset)
        {
            byte[] data = _doc.DecodeStream(_token);
            if (buffer == null) buffer = new byte[0];
            if (buffer.Length != offset + data.Length) Array.Resize(ref buffer, offset + data.Length);
            Array.Copy(data, 0, buffer, offset, data.Length);
            return data.Length;
        }
    }
}
