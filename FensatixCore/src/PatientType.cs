/*
 * Patient kinds; OutPatient is 0 and thus the default value.
 */
namespace Fensatix.Core;

public enum PatientType
{
    OutPatient, InPatient
}
