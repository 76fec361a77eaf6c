/*
 * A named imaging report template whose conclusions and observation slots are held in bindable
 * lists.
 */
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface IImagingReportTemplate
    {
        string Name { get; set; }
        string Introduction { get; set; }
        BindingList<string> Conclusions { get; set; }
        BindingList<IImagingReportObservation> ImagingReportObservations { get; set; }
    }
}
