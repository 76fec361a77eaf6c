namespace Fensatix.Core;

/// <summary>
/// A file attached to an imaging request. Only the imaging request contract names it.
/// </summary>
public class ImagingAttachment
{
}
