namespace Fensatix.Core;

/// <summary>
/// How often and how long a dose is taken, written "3 x 5/7": three times a day for five days.
/// The duration uses DosageDuration's notation.
/// </summary>
public class DosageSchedule : IDosageSchedule
{
    public DosageSchedule(IDosageFrequency frequency, IDosageDuration duration)
    {
        Frequency = frequency;
        Duration = duration;
    }

    public IDosageFrequency Frequency { get; set; }
    public IDosageDuration Duration { get; set; }

    public int GetTotalDoses()
    {
        return Frequency.TimesPerDay * Duration.TotalDays;
    }

    public static IDosageSchedule FromString(string text)
    {
        var parts = text.Split('x', 'X');
        return new DosageSchedule(new DosageFrequency { TimesPerDay = int.Parse(parts[0].Trim()) },
            DosageDuration.FromStandardNotation(parts[1].Trim()));
    }

    public override string ToString()
    {
        return $"{Frequency.TimesPerDay} x {Duration}";
    }

    private class DosageFrequency : IDosageFrequency
    {
        public int TimesPerDay { get; set; }
    }
}
