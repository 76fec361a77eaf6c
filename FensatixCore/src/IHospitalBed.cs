/*
 * A named hospital bed and the admitted patient occupying it.
 */
namespace Fensatix.Core
{
    public interface IHospitalBed : INamedBusinessObject
    {
        IAdmittedPatient Patient { get; set; }
    }
}
