/*
 * An imaging request for a patient: who asked for it, when, which investigation, its report and a
 * bindable list of attachments; further attachments are added asynchronously as a batch, with the
 * outcome returned as a FensatixResponse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Fensatix.Core
{
    public interface IImagingRequest : IBusinessObject
    {
        IPatient Patient { get; set; }

        IApplicationUser RequestedBy { get; set; }

        DateTime RequestDate { get; set; }

        IImaging Investigation { get; set; }

        BindingList<ImagingAttachment> Attachments { get; set; }

        IImagingReport Report { get; set; }

        Task<FensatixResponse> AddAttachments(IEnumerable<ImagingAttachment> attachments);
    }
}
