/*
 * One observation slot in an imaging report: a parameter name and token.
 */
namespace Fensatix.Core
{
    public interface IImagingReportObservation
    {
        string ParameterName { get; set; }
        string Token { get; set; }
    }
}
