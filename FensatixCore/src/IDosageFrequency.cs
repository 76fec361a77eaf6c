/*
 * How often a dose is taken, counted in times per day.
 */
namespace Fensatix.Core
{
    public interface IDosageFrequency
    {
        int TimesPerDay { get; set; }
    }
}
