namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;


	public interface ISubmissionAdminService
	{
		System.Collections.Generic.IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats();
	
		System.Collections.Generic.IEnumerable<AttributeTypeDTO> GetAllNodeAttributeTypes();
		
		
		
		
		
		
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync();
	    
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync();
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
	public interface ISubmissionAdminServiceClientBase
	{
		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync();

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats();

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync(System.Threading.CancellationToken cancellationToken);

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync();

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Collections.Generic.IEnumerable<AttributeTypeDTO> GetAllNodeAttributeTypes();

		/// <returns>OK</returns>
		/// <exception cref="docuBridgeExceptionBase">A server side error occurred.</exception>
		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync(System.Threading.CancellationToken cancellationToken);
	}
}
