/*
 * One lab line on a request, with its result when available.
 */
namespace Fensatix.Core
{
    public interface ILabRequestLine
    {
        string LabTest { get; set; }
        ILabResult Result { get; set; }
    }
}
