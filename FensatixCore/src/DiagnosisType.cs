/*
 * Certainty levels of a diagnosis, from provisional through differential to definitive.
 */
namespace Fensatix.Core
{
    public enum DiagnosisType
    {
        Provisional = 0,
        Differential = 1,
        Definitive = 2
    }
}
