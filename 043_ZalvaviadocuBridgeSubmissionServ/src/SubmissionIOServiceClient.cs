namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;


	public interface ISubmissionIOService
	{
		System.Collections.Generic.IEnumerable<PoolDTO> GetPools(PoolTypeDto type);
	
		System.Collections.Generic.IEnumerable<string> GetFolders(PoolTypeDto type, string poolName, string relativePath, string filterPattern);
	
		System.Collections.Generic.IEnumerable<string> GetFiles(PoolTypeDto type, string poolName, string relativePath, string filterPattern);
	
		System.Collections.Generic.IEnumerable<LocationDTO> GetImportLocations(System.Collections.Generic.IEnumerable<string> relativePaths, System.Collections.Generic.IEnumerable<string> delimitToPools);
	
		System.Collections.Generic.IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool calculateMD5);
	
		System.IO.Stream GetImportDebugPackage(string poolName, string relativePath);
	
		System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles);
	
		string ImportSubmissions(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions);
	
		string Publish(PoolTypeDto poolTypeDto, string poolName, string applicationName, string containerId, System.Collections.Generic.IEnumerable<int> sequence, System.Collections.Generic.IEnumerable<int> compareToSequence, PublishingFormatDTO format);
	
		PublishingLicenseResultDTO IsPublishingLicensed(string folderID, string format, string[] regionals, PublisherModeDTO mode);
	
		System.Collections.Generic.IEnumerable<string> GetExchangePackageNames(string poolName, bool validOnly);
	
		System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(System.Collections.Generic.IEnumerable<string> folderIds);
	
		System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName);
	
		string ExchangeExport(string poolName, string packageName, System.Collections.Generic.IEnumerable<string> folderIds, bool recursive);
	
		string ExchangeImport(string poolName, string packageName);
		
		
		
		
		
		
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFoldersAsync(PoolTypeDto type, string poolName, string relativePath, string filterPattern);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFilesAsync(PoolTypeDto type, string poolName, string relativePath, string filterPattern);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LocationDTO>> GetImportLocationsAsync(System.Collections.Generic.IEnumerable<string> relativePaths, System.Collections.Generic.IEnumerable<string> delimitToPools);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool calculateMD5);
	    
		System.Threading.Tasks.Task<System.IO.Stream> GetImportDebugPackageAsync(string poolName, string relativePath);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles);
	    
		System.Threading.Tasks.Task<string> ImportSubmissionsAsync(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions);
	    
		System.Threading.Tasks.Task<string> PublishAsync(PoolTypeDto poolType, string poolName, string applicationName, string containerId, System.Collections.Generic.IEnumerable<int> sequence, System.Collections.Generic.IEnumerable<int> compareToSequence, PublishingFormatDTO format);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(System.Collections.Generic.IEnumerable<string> folderIds);
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName);
	    
		System.Threading.Tasks.Task<string> ExchangeExportAsync(string poolName, string packageName, System.Collections.Generic.IEnumerable<string> folderIds, bool recursive);
	    
		System.Threading.Tasks.Task<string> ExchangeImportAsync(string poolName, string packageName);
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
	public interface ISubmissionIOServiceClientBase
	{
		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto? type);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<PoolDTO> GetPools(PoolTypeDto? type);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto? type, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFoldersAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<string> GetFolders(PoolTypeDto? type, string poolName, string relativePath, string filterPattern);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFoldersAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFilesAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<string> GetFiles(PoolTypeDto? type, string poolName, string relativePath, string filterPattern);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFilesAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<LocationDTO> GetImportLocations(GetImportLocationsRequestDTO request);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool? calculateMd5);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		FileResponse GetImportDebugPackage(string poolName, string relativePath);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> ImportSubmissionsAsync(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		string ImportSubmissions(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> ImportSubmissionsAsync(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> PublishAsync(PublishRequestDTO request);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		string Publish(PublishRequestDTO request);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> PublishAsync(PublishRequestDTO request, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, System.Collections.Generic.IEnumerable<string> regionals);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		PublishingLicenseResultDTO IsPublishingLicensed(string folderId, string format, PublisherModeDTO? mode, System.Collections.Generic.IEnumerable<string> regionals);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, System.Collections.Generic.IEnumerable<string> regionals, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool? validOnly);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<string> GetExchangePackageNames(string poolName, bool? validOnly);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool? validOnly, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(System.Collections.Generic.IEnumerable<string> folderIds);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(System.Collections.Generic.IEnumerable<string> folderIds);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(System.Collections.Generic.IEnumerable<string> folderIds, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> ExchangeExportAsync(string poolName, string packageName, bool? recursive, System.Collections.Generic.IEnumerable<string> folderIds);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		string ExchangeExport(string poolName, string packageName, bool? recursive, System.Collections.Generic.IEnumerable<string> folderIds);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> ExchangeExportAsync(string poolName, string packageName, bool? recursive, System.Collections.Generic.IEnumerable<string> folderIds, System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> ExchangeImportAsync(string poolName, string packageName);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		string ExchangeImport(string poolName, string packageName);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<string> ExchangeImportAsync(string poolName, string packageName, System.Threading.CancellationToken cancellationToken);
	}
}
