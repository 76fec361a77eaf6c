/*
 * Hospital departments a clinician can belong to; 0 means none was specified.
 */
namespace Fensatix.Core
{
    public enum Department
    {
        NotSpecified = 0,
        Medicine = 1,
        Surgery = 2,
        Pharmacy = 3,
        Nursing = 4,
        Laboratory = 5,
        Radiology = 6,
        Records = 7,
        Admin = 8
    }
}
