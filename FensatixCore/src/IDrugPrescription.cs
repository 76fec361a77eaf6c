/*
 * A dated drug prescription from a clinician, linked to a visit and its drug list.
 */
using System;
using System.ComponentModel;

namespace Fensatix.Core
{
    public interface IDrugPrescription
    {
        DateTime Date { get; set; }

        IClinician Prescriber { get; }

        IClinicVisit Visit { get; set; }

        BindingList<IPatientDrug> Drugs { get; set; }
    }
}
