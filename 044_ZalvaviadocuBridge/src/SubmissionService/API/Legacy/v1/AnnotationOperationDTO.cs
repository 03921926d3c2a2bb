/*
 * Bundles an operation kind, the key of the annotation it acts on, and the annotation data into
 * one request item. All three properties only pass through their backing fields, so a fresh
 * instance has a null key, a null annotation and the default AnnotationOperationType value.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using System.Runtime.Serialization;
    using Newtonsoft.Json;

    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [KnownType(typeof(HyperlinkDTO))]
    [JsonInheritance("HyperlinkDTO", typeof(HyperlinkDTO))]
    public class AnnotationOperationDTO
    {
		#region Variablen --------------------------------------------------------------------
		private AnnotationOperationType _Operation;
		private AnnotationKeyDTO _AnnotationKey;
		private AnnotationDTO _Annotation; 
		#endregion

		#region Constructors -----------------------------------------------------------------
		public AnnotationOperationDTO()
		{
		} 
		#endregion

		#region Properties -------------------------------------------------------------------
		public AnnotationOperationType Operation
		{
			get
			{
				return _Operation;
			}
			set
			{
				_Operation = value;
			}
		}
		public AnnotationKeyDTO AnnotationKey
		{
			get
			{
				return _AnnotationKey;
			}
			set
			{
				_AnnotationKey = value;
			}
		}
		/// <summary>
		/// Typed as the base AnnotationDTO, whose own converter attributes let a subtype be chosen
		/// from JSON.
		/// </summary>
		public AnnotationDTO Annotation
		{
			get
			{
				return _Annotation;
			}
			set
			{
				_Annotation = value;
			}
		} 
		#endregion
	}
}
