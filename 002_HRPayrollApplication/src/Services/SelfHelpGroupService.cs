/*
 * Maps a race to a self-help group and looks up that group's monthly contribution in a wage-band
 * table. DetermineGroup picks the group, and Calculate takes that group with the total monthly
 * wage and dispatches to one table per group.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Shared.Helpers;

namespace HRPayroll.Application.Services;

public class SelfHelpGroupService : ISelfHelpGroupService
{
    public SelfHelpGroup DetermineGroup(Race race)
    {
        // Races without a listed group map to None, which Calculate turns into a zero
        // contribution.
        return race switch
        {
            Race.Chinese => SelfHelpGroup.CDAC,
            Race.Indian => SelfHelpGroup.SINDA,
            Race.Malay => SelfHelpGroup.MBMF,
            Race.Eurasian => SelfHelpGroup.ECF,
            _ => SelfHelpGroup.None
        };
    }

    public decimal Calculate(SelfHelpGroup group, decimal totalMonthlyWage)
    {
        // None, or a zero or negative wage, returns 0 before any table is read.
        if (group == SelfHelpGroup.None || totalMonthlyWage <= 0)
            return 0m;

        return group switch
        {
            SelfHelpGroup.CDAC => CalculateCdac(totalMonthlyWage),
            SelfHelpGroup.SINDA => CalculateSinda(totalMonthlyWage),
            SelfHelpGroup.MBMF => CalculateMbmf(totalMonthlyWage),
            SelfHelpGroup.ECF => CalculateEcf(totalMonthlyWage),
            _ => 0m
        };
    }

    /// <summary>
    /// Bands are checked top down, so each upper bound is inclusive: a wage of exactly 1,000 pays
    /// 0.50, while 1,000.01 pays 1.00, and anything above 8,000 pays a flat 8.00.
    /// </summary>
    private static decimal CalculateCdac(decimal wage) => wage switch
    {
        <= 500m => 0m,
        <= 1000m => 0.50m,
        <= 1500m => 1.00m,
        <= 2000m => 1.50m,
        <= 2500m => 2.00m,
        <= 3000m => 2.50m,
        <= 3500m => 3.00m,
        <= 4000m => 3.50m,
        <= 4500m => 4.00m,
        <= 5000m => 4.50m,
        <= 5500m => 5.00m,
        <= 6000m => 5.50m,
        <= 6500m => 6.00m,
        <= 7000m => 6.50m,
        <= 7500m => 7.00m,
        <= 8000m => 7.50m,
        _ => 8.00m
    };

    /// <summary>
    /// Bands widen from 500 to 1,000 above 2,000: a wage of 2,500 falls in the band up to 3,000 and
    /// pays 7.00.
    /// </summary>
    private static decimal CalculateSinda(decimal wage) => wage switch
    {
        <= 500m => 0m,
        <= 1000m => 1.00m,
        <= 1500m => 3.00m,
        <= 2000m => 5.00m,
        <= 3000m => 7.00m,
        <= 4000m => 9.00m,
        <= 5000m => 10.00m,
        <= 6000m => 11.00m,
        <= 7000m => 12.00m,
        <= 8000m => 13.00m,
        _ => 14.00m
    };

    /// <summary>
    /// Unlike the other tables, nothing is owed on wages up to 1,000 rather than 500.
    /// </summary>
    private static decimal CalculateMbmf(decimal wage) => wage switch
    {
        <= 1000m => 0m,
        <= 2000m => 3.00m,
        <= 3000m => 4.50m,
        <= 4000m => 6.50m,
        <= 5000m => 8.00m,
        <= 6000m => 10.00m,
        <= 7000m => 12.00m,
        <= 8000m => 14.00m,
        <= 9000m => 16.00m,
        <= 10000m => 18.00m,
        _ => 20.00m
    };

    /// <summary>
    /// Only five bands; any wage above 2,000 pays 2.00.
    /// </summary>
    private static decimal CalculateEcf(decimal wage) => wage switch
    {
        <= 500m => 0m,
        <= 1000m => 0.50m,
        <= 1500m => 1.00m,
        <= 2000m => 1.50m,
        _ => 2.00m
    };
}
