/*
 * Turns a monthly basic salary into an hourly rate and prices overtime hours from it. Calculate
 * first gets the rounded hourly rate, then rounds the multiplied rate and the total pay
 * separately, so rounding happens at each step.
 */
using HRPayroll.Shared.Helpers;

namespace HRPayroll.Application.Services;

public class OvertimeCalculationService : IOvertimeCalculationService
{
    private static readonly decimal WeeksPerYear = 52m;
    private static readonly decimal HoursPerWeek = 44m;
    private static readonly decimal MonthsPerYear = 12m;

    public decimal CalculateHourlyBasicRate(decimal monthlyBasicSalary)
    {
        if (monthlyBasicSalary <= 0) return 0m;

        // (12 * monthly basic) / (52 * 44)
        var hourlyRate = MonthsPerYear * monthlyBasicSalary / (WeeksPerYear * HoursPerWeek);
        return SgRoundingHelper.RoundMoney(hourlyRate);
    }

    public OvertimeResult Calculate(decimal monthlyBasicSalary, decimal overtimeHours, decimal multiplier = 1.5m)
    {
        // A zero or negative salary or hour count yields an all-zero result, never negative pay.
        if (monthlyBasicSalary <= 0 || overtimeHours <= 0)
            return new OvertimeResult(0m, 0m, 0m, 0m);

        var hourlyBasicRate = CalculateHourlyBasicRate(monthlyBasicSalary);
        // Example: salary 2,288 gives 12 × 2,288 / 2,288 = 12.00 per hour; multiplier 1.5 gives
        // 18.00, and 10 hours pay 180.00.
        var overtimeRate = SgRoundingHelper.RoundMoney(hourlyBasicRate * multiplier);
        var overtimePay = SgRoundingHelper.RoundMoney(overtimeRate * overtimeHours);

        return new OvertimeResult(
            HourlyBasicRate: hourlyBasicRate,
            OvertimeRate: overtimeRate,
            TotalOvertimeAmount: overtimePay,
            OvertimeHours: overtimeHours);
    }
}
