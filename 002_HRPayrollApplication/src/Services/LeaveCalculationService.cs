using HRPayroll.Domain.Enums;
using HRPayroll.Shared.Helpers;

namespace HRPayroll.Application.Services;

public class LeaveCalculationService : ILeaveCalculationService
{
    /// <summary>
    /// Example: 3 years gives 10 days; 7 or more years hits the 14-day cap.
    /// </summary>
    public decimal CalculateAnnualLeaveEntitlement(int yearsOfService)
    {
        if (yearsOfService < 0) return 0m;

        // Year 1: 7 days, each additional year +1, cap at 14
        var entitlement = Math.Min(7 + yearsOfService, 14);
        return entitlement;
    }

    /// <summary>
    /// Months 0 to 2 give nothing; 6 and above all give 14.
    /// </summary>
    public decimal CalculateMedicalLeaveEntitlement(int monthsOfService)
    {
        if (monthsOfService < 3) return 0m;

        return monthsOfService switch
        {
            3 => 5m,
            4 => 8m,
            5 => 11m,
            _ => 14m // 6 months or more
        };
    }

    /// <summary>
    /// Pro-rating applies only in the joining year. Example: 14 days with 5 months of service gives
    /// 14 * 5 / 12 = 5.83, rounded to 5.8.
    /// </summary>
    public decimal CalculateProRatedLeave(decimal fullEntitlement, DateTime dateJoined, int year)
    {
        // If joined before this year, full entitlement
        if (dateJoined.Year < year)
            return fullEntitlement;

        // If joined after this year, 0
        if (dateJoined.Year > year)
            return 0m;

        // Joined during this year: pro-rate based on months
        var monthsOfService = AgeCalculator.GetMonthsOfServiceInYear(dateJoined, year);
        var proRated = fullEntitlement * monthsOfService / 12m;

        // Round to one decimal place
        return Math.Round(proRated, 1);
    }

    /// <summary>
    /// Annual leave is cast to int; its entitlement is always whole, so nothing is lost. Unlisted
    /// leave types give 0.
    /// </summary>
    public int GetStatutoryEntitlement(LeaveType leaveType, Nationality nationality, int yearsOfService)
    {
        return leaveType switch
        {
            LeaveType.AnnualLeave => (int)CalculateAnnualLeaveEntitlement(yearsOfService),
            LeaveType.SickLeave => 14,
            LeaveType.Hospitalization => 60,
            LeaveType.Maternity => nationality == Nationality.Citizen ? 112 : 56,
            LeaveType.Paternity => 28,
            LeaveType.Birthday => 6,
            LeaveType.Marriage => 70,
            _ => 0
        };
    }
}
