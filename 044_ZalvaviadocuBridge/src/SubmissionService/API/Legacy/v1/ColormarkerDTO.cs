/*
 * Color marker annotation that adds no members to AnnotationDTO.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using System;

    [Serializable()]
    public class ColormarkerDTO : AnnotationDTO
    {
    }
}
