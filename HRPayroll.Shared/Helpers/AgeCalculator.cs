namespace HRPayroll.Shared.Helpers;

public static class AgeCalculator
{
    /// <summary>
    /// The age used for the CPF rates of a wage month. A birthday counts from the month after the
    /// birthday month: born 15 May 1970, May 2025 gives 54 and June 2025 gives 55.
    /// </summary>
    public static int GetAgeForCpf(DateTime dateOfBirth, int year, int month)
    {
        var age = year - dateOfBirth.Year;
        if (month <= dateOfBirth.Month) age--;
        return Math.Max(age, 0);
    }

    /// <summary>
    /// Whole calendar months of service in a year, the joining month included: joined in August of
    /// that year gives 5, joined earlier gives 12, joined later gives 0.
    /// </summary>
    public static int GetMonthsOfServiceInYear(DateTime dateJoined, int year)
    {
        if (dateJoined.Year < year) return 12;
        if (dateJoined.Year > year) return 0;
        return 13 - dateJoined.Month;
    }
}
