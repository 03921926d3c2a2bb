/*
 * Names one annotation by its Id and its Generation number. Both properties only store and return
 * their backing fields, so a new key starts with a null Id and generation 0.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AnnotationKeyDTO
    {
		#region Variablen --------------------------------------------------------------------
		private string _Id;
		private int _Generation;
		#endregion

		#region Constructors -----------------------------------------------------------------
		public AnnotationKeyDTO()
		{
		}
		#endregion

		#region Properties -------------------------------------------------------------------
		public string Id
		{
			get
			{
				return _Id;
			}
			set
			{
				_Id = value;
			}
		}
		public int Generation
		{
			get
			{
				return _Generation;
			}
			set
			{
				_Generation = value;
			}
		}
		#endregion
	}
}
