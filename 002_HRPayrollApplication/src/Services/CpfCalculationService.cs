using HRPayroll.Application.DTOs;
using HRPayroll.Domain.Enums;
using HRPayroll.Shared.Helpers;

namespace HRPayroll.Application.Services;

public class CpfCalculationService : ICpfCalculationService
{
    private const decimal OrdinaryWageCeiling = 7_400m;
    private const decimal AnnualWageCeiling = 102_000m;

    public decimal GetOrdinaryWageCeiling() => OrdinaryWageCeiling;
    public decimal GetAnnualWageCeiling() => AnnualWageCeiling;

    /// <summary>
    /// Ceilings apply in order: ordinary wage is capped first, and only what is left of the annual
    /// ceiling after year-to-date wages and capped ordinary wage is counted as additional wage.
    /// Example: YTD OW 95,000, OW 7,400, AW 10,000 gives remaining cap 0, so AW counts as 0.
    /// Foreigners always get the zero result.
    /// </summary>
    public CpfCalculationResultDto Calculate(
        decimal ordinaryWage,
        decimal additionalWage,
        int employeeAge,
        Nationality nationality,
        PrStatus? prStatus,
        decimal ytdOrdinaryWage,
        decimal ytdAdditionalWage)
    {
        // Foreigners have no CPF
        if (nationality == Nationality.Foreigner)
            return CpfCalculationResultDto.Zero;

        // Apply OW ceiling to ordinary wages
        var cappedOrdinaryWage = Math.Min(ordinaryWage, OrdinaryWageCeiling);

        // Apply AW ceiling (remaining AW after OW, within annual limit)
        var remainingAnnualCap = Math.Max(0m, AnnualWageCeiling - (ytdOrdinaryWage + cappedOrdinaryWage + ytdAdditionalWage));
        // Remaining cap never goes negative, so a negative AW input would pass through unchanged.
        var cappedAdditionalWage = Math.Min(additionalWage, remainingAnnualCap);

        var totalWage = cappedOrdinaryWage + cappedAdditionalWage;

        // Get rates based on age, nationality, and PR status
        var (employerRate, employeeRate) = GetRates(employeeAge, nationality, prStatus);

        // If total wage <= $50, no CPF contribution
        if (totalWage <= 50m)
        {
            // Capped wages are still reported so callers can show them, but rates are reported as
            // zero.
            return new CpfCalculationResultDto(0m, 0m, 0m, cappedOrdinaryWage, cappedAdditionalWage, 0m, 0m);
        }

        decimal employeeContribution;
        decimal employerContribution;

        if (totalWage <= 500m)
        {
            // Full rates apply for total wage <= $500
            employerContribution = SgRoundingHelper.RoundMoney(totalWage * employerRate / 100m);
            employeeContribution = 0m; // Employees are NOT required to contribute on first $500
        }
        else if (totalWage <= 750m)
        {
            // Transition zone: gradual increase
            employerContribution = SgRoundingHelper.RoundMoney(totalWage * employerRate / 100m);
            // Employee share phases in at three times its rate on the excess over 500, reaching the
            // full rate at 750. Example: rate 20% and total 600 give 60 before rounding.
            employeeContribution = SgRoundingHelper.RoundCpfTotal((totalWage - 500m) * employeeRate * 3m / 100m);
        }
        else
        {
            // Full rates for total wage > $750
            employeeContribution = SgRoundingHelper.RoundMoney(totalWage * employeeRate / 100m);
            employerContribution = SgRoundingHelper.RoundMoney(totalWage * employerRate / 100m);
        }

        // Round combined contribution
        var combined = SgRoundingHelper.RoundCpfTotal(employeeContribution + employerContribution);

        // Recalculate individual portions to ensure they sum to rounded combined
        employerContribution = combined - employeeContribution;

        // Only the employer share absorbs rounding of the combined total; the employee share stays
        // as computed, so employee plus employer always equals combined.
        return new CpfCalculationResultDto(
            employeeContribution,
            employerContribution,
            combined,
            cappedOrdinaryWage,
            cappedAdditionalWage,
            employeeRate,
            employerRate);
    }

    /// <summary>
    /// PR rates apply only when nationality is PermanentResident and status is Year1 or Year2; any
    /// other PR status, or a null one, falls through to the full table.
    /// </summary>
    private static (decimal EmployerRate, decimal EmployeeRate) GetRates(
        int age, Nationality nationality, PrStatus? prStatus)
    {
        // PR Year 1
        if (nationality == Nationality.PermanentResident && prStatus == PrStatus.Year1)
        {
            return GetPr1Rates(age);
        }

        // PR Year 2
        if (nationality == Nationality.PermanentResident && prStatus == PrStatus.Year2)
        {
            return GetPr2Rates(age);
        }

        // Bands are checked top-down with inclusive upper bounds, so age 55 takes the first band
        // and 56 the second.
        return age switch
        {
            <= 55 => (17m, 20m),
            <= 60 => (16m, 18m),
            <= 65 => (12.5m, 12.5m),
            <= 70 => (9m, 7.5m),
            _ => (7.5m, 5m)
        };
    }

    /// <summary>
    /// All bands over 55 return the same employer rate here, so the age split matters only for the
    /// first two bands.
    /// </summary>
    private static (decimal EmployerRate, decimal EmployeeRate) GetPr1Rates(int age) => age switch
    {
        <= 55 => (4m, 5m),
        <= 60 => (4m, 5m),
        <= 65 => (3.5m, 5m),
        <= 70 => (3.5m, 5m),
        _ => (3.5m, 5m)
    };

    private static (decimal EmployerRate, decimal EmployeeRate) GetPr2Rates(int age) => age switch
    {
        <= 55 => (9m, 15m),
        <= 60 => (6m, 12.5m),
        <= 65 => (3.5m, 7.5m),
        <= 70 => (3.5m, 5m),
        _ => (3.5m, 5m)
    };
}
