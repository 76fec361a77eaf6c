/*
 * The length of a dosage course, counted in whole days.
 */
namespace Fensatix.Core
{
    public interface IDosageDuration
    {
        int TotalDays { get; set; }
    }
}
