using System.IO;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
	/// <summary>
	/// DocuTransfer Interface
	/// </summary>
	public interface IFileTransfer
	{
		/// <summary>
		/// Checks the InfoBroker User Id (IBUI) is allowed to use these endpoints
		/// </summary>
		/// <param name="userId">The user making the request</param>
		void CanUploadTo(FileLocationTypeEnumDTO location, string userId = null);
		/// <summary>
		/// Common method for uploading documents
		/// </summary>
		/// <param name="request">The DTO to make the upload request</param>
		void UploadFile(FileTransferMessageDTO request);
		/// <summary>
		/// Method for downloading files
		/// </summary>
		Stream DownloadFile(string fileName);
		/// <summary>
		/// Delete a document from the temp storage
		/// </summary>
		/// <param name="request">The DTO to make the delete file request</param>
		void DeleteFile(FileTransferMessageDTO request);

        /// <summary>
        /// Tus uploads are addressed by location and path. Commit also needs the upload ID; extract
        /// and delete do not.
        /// </summary>
        bool CommitTusUpload(string locationId, string path, string uploadId);
        bool ExtractTusUpload(string locationId, string path);
        bool DeleteTusUpload(string locationId, string path);
    }
}
