/*
 * Pairs a dosage frequency with a duration and reports the total dose count.
 */
namespace Fensatix.Core
{
    public interface IDosageSchedule
    {
        IDosageFrequency Frequency { get; set; }

        IDosageDuration Duration { get; set; }

        int GetTotalDoses();
    }
}
