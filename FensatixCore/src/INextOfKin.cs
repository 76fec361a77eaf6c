/*
 * A next-of-kin person record with their relationship to the patient.
 */
namespace Fensatix.Core
{
    public interface INextOfKin : IBusinessObject, IPerson
    {
        string Relationship { get; set; }
    }
}
