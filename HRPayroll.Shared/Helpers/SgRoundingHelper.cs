namespace HRPayroll.Shared.Helpers;

/// <summary>
/// Rounding rules for Singapore payroll amounts; midpoints round away from zero.
/// </summary>
public static class SgRoundingHelper
{
    /// <summary>
    /// To the cent: 15.734 gives 15.73, 0.005 gives 0.01.
    /// </summary>
    public static decimal RoundMoney(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The levy is payable to the cent: 3,000 x 0.25% gives 7.50.
    /// </summary>
    public static decimal RoundSdl(decimal amount) => RoundMoney(amount);

    /// <summary>
    /// A CPF total is payable to the nearest dollar: 1,357.50 gives 1,358 and 1,357.49 gives 1,357.
    /// </summary>
    public static decimal RoundCpfTotal(decimal amount) => Math.Round(amount, 0, MidpointRounding.AwayFromZero);
}
