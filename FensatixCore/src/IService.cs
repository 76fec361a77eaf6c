namespace Fensatix.Core;

/// <summary>
/// A saleable that is not stock, such as a consultation or a lab investigation.
/// </summary>
public interface IService : ISaleable
{
}
