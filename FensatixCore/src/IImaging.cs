/*
 * A named imaging investigation with introduction, observations and conclusions text.
 */
namespace Fensatix.Core
{
    public interface IImaging : INamedBusinessObject, IBusinessObject
    {
        string Introduction { get; set; }
        string Conclusions { get; set; }
        string ImagingReportObservations { get; set; }
    }
}
