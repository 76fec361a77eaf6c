/*
 * Holds a symptom's name, extra text, creation time and integer patient, taker and visit IDs.
 */
using Fensatix.Core;

namespace Fensatix.Core;

public interface ISymptom
{
    public DateTime Created { get; set; }
    public int PatientID { get; set;}
    public int TakenBy { get; set; }
    public int VisitID { get; set; }
    public string Name { get; set; }
    public string AdditionalInfo { get; set; }
}
