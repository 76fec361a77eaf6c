/*
 * The length of a dosage course in days, parsed from and written as count/period text. The code
 * reads period 7 as days, 52 as weeks and 12 as 28-day months. TotalDays notifies on change, and
 * equality and hashing use the day count alone.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fensatix.Core;

public class DosageDuration : IDosageDuration, IEquatable<DosageDuration>, INotifyPropertyChanged
{
    private int totalDays;
    public int TotalDays
    {
        get => totalDays;
        set => SetProperty(value, ref totalDays);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public DosageDuration(int totalDays)
    {
        this.totalDays = totalDays;
    }

    public static DosageDuration FromStandardNotation(string standardNotation)
    {
        // Text without '/' yields a zero-day duration rather than null. A null string throws.
        if( standardNotation.Contains('/', StringComparison.OrdinalIgnoreCase) )
        {
            string[] values = standardNotation.Split('/');
            // Only the first two parts are read, so "3/7/1" parses like "3/7". A non-numeric part
            // returns null.
            if( !int.TryParse(values[0], out int count) )
                return null;
            if( !int.TryParse(values[1], out int duration) )
                return null;
            // "2/52" gives 14 days, "1/12" gives 28 days, and an unlisted period such as "5/30"
            // gives null.
            return duration switch
            {
                7 => new(count),
                52 => new(count * 7),
                12 => new DosageDuration(count * 28),
                _ => null,
            };
        }

        return new DosageDuration(0);
    }

    protected bool SetProperty<T>(T value, ref T storage, [CallerMemberName] String propertyName = "")
    {
        if( Object.Equals(storage, value) )
        {
            return false;
        }

        storage = value;
        NotifyPropertyChanged(propertyName);
        return true;
    }
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    public bool Equals(DosageDuration other)
    {
        return other != null && other.totalDays == totalDays;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DosageDuration);
    }

    public override int GetHashCode()
    {
        return totalDays.GetHashCode();
    }

    /// <summary>
    /// Up to 7 days print as days, for example 5 → "5/7". Then 8 to 27 days print as truncated
    /// weeks, for example 10 → "1/52". From 28 days up they print as 28-day months, for example 60
    /// → "2/12". The remainder is lost, so 10 days prints "1/52", which parses back as 7.
    /// </summary>
    public override string ToString()
    {
        if( totalDays <= 7 )
        {
            return $"{totalDays}/7";
        }
        else
        {
            if( totalDays < (4 * 7) )
            {
                return $"{totalDays / 7}/52";
            }
            else
            {
                return $"{totalDays / (4 * 7)}/12";
            }
        }
    }
}
