/*
 * Twelve literal kinds in full and Short pairs, so each Short form has an odd value, for example
 * Hours = 2 and HoursShort = 3.
 */
namespace DevExpress.Xpf.Editors {
    public enum TimeSpanStringLiteralType { 
        Days,
        DaysShort,
        Hours,
        HoursShort,
        Minutes,
        MinutesShort,
        Seconds,
        SecondsShort,
        Fractional,
        FractionalShort,
        Milliseconds,
        MillisecondsShort,
    }
}
