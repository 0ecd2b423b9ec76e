/*
 * Serves a fixed table of public holidays keyed by calendar year, each year an array of (name,
 * date) pairs in date order. GetHolidays is the only way in and returns the stored array itself,
 * typed as a read-only list, so covering a new year means adding its entry to the table here.
 */
namespace HRPayroll.Shared.Constants;

/// <summary>
/// Singapore's gazetted public holidays by year. A holiday on a Sunday gives the Monday after it
/// as well, listed as "(observed)". Years not listed give an empty list.
/// </summary>
public static class SgPublicHolidays
{
    /// <summary>
    /// Dates are built with no time part, so each falls at midnight; an observed Monday is its own
    /// entry, which is why 2026 holds 14 dates to 2025's 12.
    /// </summary>
    private static readonly Dictionary<int, (string Name, DateTime Date)[]> Holidays = new()
    {
        [2025] =
        [
            ("New Year's Day", new DateTime(2025, 1, 1)),
            ("Chinese New Year", new DateTime(2025, 1, 29)),
            ("Chinese New Year (Day 2)", new DateTime(2025, 1, 30)),
            ("Hari Raya Puasa", new DateTime(2025, 3, 31)),
            ("Good Friday", new DateTime(2025, 4, 18)),
            ("Labour Day", new DateTime(2025, 5, 1)),
            ("Polling Day", new DateTime(2025, 5, 3)),
            ("Vesak Day", new DateTime(2025, 5, 12)),
            ("Hari Raya Haji", new DateTime(2025, 6, 7)),
            ("National Day", new DateTime(2025, 8, 9)),
            ("Deepavali", new DateTime(2025, 10, 20)),
            ("Christmas Day", new DateTime(2025, 12, 25)),
        ],
        [2026] =
        [
            ("New Year's Day", new DateTime(2026, 1, 1)),
            ("Chinese New Year", new DateTime(2026, 2, 17)),
            ("Chinese New Year (Day 2)", new DateTime(2026, 2, 18)),
            ("Hari Raya Puasa", new DateTime(2026, 3, 21)),
            ("Good Friday", new DateTime(2026, 4, 3)),
            ("Labour Day", new DateTime(2026, 5, 1)),
            ("Hari Raya Haji", new DateTime(2026, 5, 27)),
            ("Vesak Day", new DateTime(2026, 5, 31)),
            ("Vesak Day (observed)", new DateTime(2026, 6, 1)),
            ("National Day", new DateTime(2026, 8, 9)),
            ("National Day (observed)", new DateTime(2026, 8, 10)),
            ("Deepavali", new DateTime(2026, 11, 8)),
            ("Deepavali (observed)", new DateTime(2026, 11, 9)),
            ("Christmas Day", new DateTime(2026, 12, 25)),
        ],
    };

    /// <summary>
    /// A year not in the table falls to the empty collection expression instead of throwing, so
    /// GetHolidays(2027) gives a list with a count of 0.
    /// </summary>
    public static IReadOnlyList<(string Name, DateTime Date)> GetHolidays(int year)
        => Holidays.TryGetValue(year, out var list) ? list : [];
}
