/*
 * A dated imaging prescription tied to a visit; its prescriber is typed as the concrete
 * ApplicationUser.
 */
using System;
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface IImagingPrescription
    {
        DateTime Date { get; set; }

        ApplicationUser Prescriber { get; }

        IClinicVisit Visit { get; set; }

        BindingList<IPatientImaging> Imagings { get; set; }
    }
}
