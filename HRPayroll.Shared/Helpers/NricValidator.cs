namespace HRPayroll.Shared.Helpers;

public static class NricValidator
{
    /// <summary>
    /// Keeps the first character and the last four, as printed on payslips: S1234567A gives
    /// S****567A. Values of five characters or fewer are returned unchanged.
    /// </summary>
    public static string Mask(string nric)
    {
        if (string.IsNullOrEmpty(nric) || nric.Length <= 5) return nric ?? "";
        return nric[0] + new string('*', nric.Length - 5) + nric[^4..];
    }
}
