/*
 * Request for the children of a document picked up by drag and drop: the drag-drop info, the
 * parent document and which renditions to select. It has no data contract attributes, and the
 * parameterless constructor leaves all three at their defaults.
 */
namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    public class GetChildDocumentsRequestDTO
    {
        public GetChildDocumentsRequestDTO()
        {
        }
        public GetChildDocumentsRequestDTO(CMSDragDropInfoDTO dragDropInfo, CMSDocumentDTO parentDocument, RenditionSelectionDTO renditionSelection)
        {
            DragDropInfo = dragDropInfo;
            ParentDocument = parentDocument;
            RenditionSelection = renditionSelection;
        }

        public CMSDragDropInfoDTO DragDropInfo { get; set; }

        public CMSDocumentDTO ParentDocument { get; set; }

        public RenditionSelectionDTO RenditionSelection { get; set; }
    }
}
