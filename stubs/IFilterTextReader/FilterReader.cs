// Stand-in for IFilterTextReader: a TextReader over the text of a PDF file, extracted page by page with PdfPig.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace IFilterTextReader
{
    /// <summary>Whether reading may time out; extraction here runs in-process and is not timed.</summary>
    public enum FilterReaderTimeout
    {
        NoTimeout = 0,
    }

    /// <summary>
    /// Reads the text of a PDF file: the pages' text in content order, one page after another
    /// (separated by a line break), extracted when the reader reaches that page. With
    /// includeProperties, Title, Author, Subject, Keywords, Creator and Producer come first, one
    /// "Name: value" line each. Only PDF is read; other extensions throw NotSupportedException.
    /// </summary>
    public class FilterReader : TextReader
    {
        private readonly PdfDocument _document;
        private readonly Stream _stream;
        private int _nextPage = 1;
        private string _current = "";
        private int _position;

        /// <param name="fileName">the file to read</param>
        /// <param name="extension">the file type, e.g. ".pdf"; empty takes the extension of fileName</param>
        /// <param name="disableEmbeddedContent">files embedded in the PDF are not read either way</param>
        /// <param name="includeProperties">put the document properties before the text</param>
        /// <param name="readIntoMemory">read the whole file into memory first instead of reading from the open file</param>
        /// <param name="timeout">only NoTimeout</param>
        /// <param name="timeoutMilliseconds">not used with NoTimeout</param>
        public FilterReader(string fileName, string extension, bool disableEmbeddedContent, bool includeProperties, bool readIntoMemory, FilterReaderTimeout timeout, int timeoutMilliseconds)
        {
            if (string.IsNullOrEmpty(extension)) extension = Path.GetExtension(fileName);
            if (!string.Equals(extension.TrimStart('.'), "pdf", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("No text filter for \"" + extension + "\" files: " + fileName);

            _stream = readIntoMemory ? (Stream)new MemoryStream(File.ReadAllBytes(fileName)) : new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                _document = PdfDocument.Open(_stream);
            }
            catch
            {
                _stream.Dispose();
                throw;
            }

            if (includeProperties)
            {
                StringBuilder properties = new StringBuilder();
                DocumentInformation info = _document.Information;
                Append(properties, "Title", info.Title);
                Append(properties, "Author", info.Author);
                Append(properties, "Subject", info.Subject);
                Append(properties, "Keywords", info.Keywords);
                Append(properties, "Creator", info.Creator);
                Append(properties, "Producer", info.Producer);
                _current = properties.ToString();
            }
        }

        private static void Append(StringBuilder sb, string name, string value)
        {
            if (!string.IsNullOrEmpty(value)) sb.Append(name).Append(": ").Append(value).Append('\n');
        }

        /// <summary>Moves on to the next page once the current text is used up; false after the last page.</summary>
        private bool Fill()
        {
            while (_position >= _current.Length)
            {
                if (_document == null || _nextPage > _document.NumberOfPages) return false;
                Page page = _document.GetPage(_nextPage);
                _current = (_nextPage > 1 ? "\n" : "") + ContentOrderTextExtractor.GetText(page);
                _position = 0;
                _nextPage++;
            }
            return true;
        }

        public override int Peek()
        {
            return Fill() ? _current[_position] : -1;
        }

        public override int Read()
        {
            return Fill() ? _current[_position++] : -1;
        }

        public override int Read(char[] buffer, int index, int count)
        {
            int read = 0;
            while (read < count && Fill())
            {
                int n = Math.Min(count - read, _current.Length - _position);
                _current.CopyTo(_position, buffer, index + read, n);
                _position += n;
                read += n;
            }
            return read;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _document?.Dispose();
                _stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
