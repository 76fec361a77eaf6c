/*
 * One imaging line on a prescription, with its report when available.
 */
namespace Fensatix.Core
{
    public interface IImaginPrescriptionLine
    {
        string Imaging { get; set; }
        IImagingReport Report { get; set; }
    }
}
