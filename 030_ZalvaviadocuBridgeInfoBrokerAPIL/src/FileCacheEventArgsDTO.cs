/*
 * Event data naming the file a cache event concerns; the name is fixed at construction.
 */
using System;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    public class FileCacheEventArgsDTO : EventArgs
    {
        public string Filename { get; private set; }

        public FileCacheEventArgsDTO(string filename)
        {
            Filename = filename;
        }
    }
}
