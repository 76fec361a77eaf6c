/*
 * One vital-sign reading: its type, string value, comment, time taken, and patient, taker and
 * visit IDs.
 */
using Fensatix.Core;

namespace Fensatix.Core;

public interface IVitalSign
{
    DateTime DateTaken { get; set; }
    int PatientID { get; set; }
    int TakenBy { get; set; }
    int VisitID { get; set; }
    VitalSignType VitalSignType { get; set; }
    string Value { get; set; }
    string Comment { get; set; }
}
