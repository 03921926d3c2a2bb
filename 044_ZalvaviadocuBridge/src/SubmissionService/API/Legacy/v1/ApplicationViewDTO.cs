/*
 * Describes one selectable application view by Id and Description, with IsDefault marking the
 * default view.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{

    public class ApplicationViewDTO
	{
        #region Properties -------------------------------------------------------------------
		public string Id { get; set; }
		public string Description { get; set; }
		public bool IsDefault { get; set; }
        #endregion
    }
}
