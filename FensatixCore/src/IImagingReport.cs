/*
 * A stored imaging report linked to its request, with introduction, observations and conclusions.
 */
namespace Fensatix.Core
{
    public interface IImagingReport : IBusinessObject
    {
        IImagingRequest Request { get; set; }
        string Introduction { get; set; }
        string ImagingReportObservations { get; set; }
        string Conclusions { get; set; }
    }
}
