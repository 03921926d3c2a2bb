/*
 * Colormarker annotation; it adds nothing to the fields inherited from AnnotationDto.
 */
namespace Zalvavia.docuBridge.API.v6
{
	public class ColormarkerDto : AnnotationDto
	{
	}
}
