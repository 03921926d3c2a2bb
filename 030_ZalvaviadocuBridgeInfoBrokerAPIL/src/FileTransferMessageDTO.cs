/*
 * Message for moving one file as a stream, with its user ID, location kind, referenced file name
 * and an unzip flag.
 */
using System.IO;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    public class FileTransferMessageDTO
    {
        public string UserId;
        public FileLocationTypeEnumDTO FileLocation;
        public string ReferencedFile;
        public bool unZip;
        public Stream FileByteStream;
    }
}
