/*
 * A business location that also records the weekdays the clinic runs and a cap on patients per
 * clinic day. Its name, administrator, creator and ID pass straight to BusinessLocation.
 */
using System.Collections.Generic;

namespace Fensatix.Core;

public class Clinic : BusinessLocation, IClinic
{
    private int                 maximumNumberOfPatientsPerClinicDay;
    private List<System.DayOfWeek> clinicDays = new();

    public Clinic(string locationName, IApplicationUser _administrator, int _createdBy, int locationID) : base(locationName, _administrator, _createdBy, locationID)
    {
    }

    public List<System.DayOfWeek> ClinicDays
    {
        get => clinicDays;
        // SetProperty compares list references. Adding or removing days in the existing list
        // raises nothing; only assigning a different list notifies.
        set => SetProperty(value, ref clinicDays);
    }

    public int MaximumNumberOfPatientsPerClinicDay
    {
        get => maximumNumberOfPatientsPerClinicDay;
        set => SetProperty(value, ref maximumNumberOfPatientsPerClinicDay);
    }
}
